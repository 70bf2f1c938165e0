using System;

namespace BelraLix;

public sealed partial class TextProcessor
{
    /// <summary>
    /// Where a block sits across the width: its own alignment, else the alignment of the line its first
    /// code point would start; a block wider than the box sits at the left.
    /// </summary>
    private float BlockLeft(int b, in TextProcessSettings settings)
    {
        ref LayoutBlock block = ref buffers.layoutBlocks.data[b];
        float available = settings.width > 0f && !float.IsInfinity(settings.width) ? settings.width : block.width;
        HorizontalAlignment alignment = block.alignment ?? AlignmentAt(block.cpStart, settings.alignment);
        if (alignment == HorizontalAlignment.Start) alignment = block.rtl ? HorizontalAlignment.Right : HorizontalAlignment.Left;
        else if (alignment == HorizontalAlignment.End) alignment = block.rtl ? HorizontalAlignment.Left : HorizontalAlignment.Right;
        float room = Math.Max(0f, available - block.width);
        return alignment == HorizontalAlignment.Center ? room * 0.5f : alignment == HorizontalAlignment.Right ? room : 0f;
    }

    /// <summary>
    /// The block's owner places its frames once their lines are laid out (a table stacks its rows); each
    /// frame's lines and glyphs move to its box. Returns the y below the block.
    /// </summary>
    private float PlaceFrames(int b, float top, float bottom)
    {
        ref LayoutBlock block = ref buffers.layoutBlocks.data[b];
        if (block.owner == null) return bottom;
        block.owner.PlaceFrames(buffers, b);
        for (int f = block.frameStart; f < block.frameStart + block.frameCount; f++)
        {
            ref LayoutFrame frame = ref buffers.layoutFrames[f];
            float dy = top + frame.boxY - frame.top;
            frame.top += dy;
            frame.y += dy;
            for (int l = frame.lineStart; l < frame.lineStart + frame.lineCount; l++)
            {
                ref TextLine line = ref buffers.lines[l];
                line.top += dy;
                line.bottom += dy;
                line.baseline += dy;
                for (int g = line.glyphStart; g < line.glyphStart + line.glyphCount; g++)
                    buffers.positionedGlyphs.data[g].baseline += dy;
            }
        }
        return top + block.height;
    }

    /// <summary>
    /// How much narrower a line starting at the code point is, as its list level indents it
    /// (<see cref="ListModifier"/>), and how far right it moves: all of it left to right, none right to left.
    /// </summary>
    private float LineIndent(int codepoint, float fontSize, out float shift)
    {
        PooledArrayAttribute<byte> levels = buffers.GetAttributeData<PooledArrayAttribute<byte>>(ListModifier.Key);
        float indent = levels != null && codepoint < levels.Count ? levels[codepoint] * ListModifier.IndentEm * fontSize : 0f;
        bool rtl = buffers.paragraphs.count > 0 && (buffers.paragraphs.data[ParagraphAt(codepoint)].baseLevel & 1) != 0;
        shift = rtl ? 0f : indent;
        return indent;
    }
}

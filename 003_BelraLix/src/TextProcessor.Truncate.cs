using System;
using System.Collections.Generic;

namespace BelraLix
{
    public sealed partial class TextProcessor
    {
        // A line reaching past the box by no more than this still fits it.
        private const float TruncateEpsilon = 0.5f;

        /// <summary>
        /// Cuts the laid-out lines to a box of width by height (layout space, from its top-left): a line
        /// reaching past the width is cut before the first glyph that would overlap room of
        /// reserve at the box's right edge; lines below the height are hidden, and the last line
        /// shown, when text follows it, is cut at its end, or where its glyphs leave no room for
        /// reserve. The glyphs past a cut turn invisible. Lines run left to right here.
        /// </summary>
        internal void Truncate(float width, float height, float reserve, List<EllipsisModifier.Cut> cuts)
        {
            cuts.Clear();
            int lineCount = buffers.lines.count;
            if (lineCount == 0) return;
            PositionedGlyph[] glyphs = buffers.positionedGlyphs.data;

            int lastLine = 0;
            while (lastLine + 1 < lineCount && buffers.lines[lastLine + 1].bottom <= height + TruncateEpsilon) lastLine++;

            for (int l = 0; l < lineCount; l++)
            {
                TextLine line = buffers.lines[l];
                int first = line.glyphStart, end = line.glyphStart + line.glyphCount;
                if (l > lastLine)
                {
                    for (int g = first; g < end; g++) glyphs[g].invisible = true;
                    continue;
                }
                float lineEnd = line.left + line.width - line.trailingWhitespace;
                bool overflows = lineEnd > width + TruncateEpsilon;
                bool textFollows = l == lastLine && lastLine + 1 < lineCount;
                if (!overflows && !textFollows) continue;

                float limit = Math.Min(width, lineEnd + reserve) - reserve;
                float x = line.left;
                int cut = end;
                for (int g = first; g < end; g++)
                {
                    if (glyphs[g].left + glyphs[g].advance > limit + TruncateEpsilon)
                    {
                        cut = g;
                        break;
                    }
                    if (!IsWhiteSpace(glyphs[g].cluster)) x = glyphs[g].left + glyphs[g].advance;
                }
                int cluster = cut < end ? glyphs[cut].cluster : line.range.End;
                for (int g = cut; g < end; g++) glyphs[g].invisible = true;
                cuts.Add(new EllipsisModifier.Cut { line = l, cluster = cluster, x = x, glyph = cut > first ? cut - 1 : -1 });
            }
        }

        private bool IsWhiteSpace(int cluster) =>
            (uint)cluster < (uint)buffers.codepoints.count && char.IsWhiteSpace((char)Math.Min(buffers.codepoints.data[cluster], 0xFFFF));
    }
}

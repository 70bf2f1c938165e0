using UnityEngine;

namespace BelraLix
{
    public partial class UniTextBase
    {
        /// <summary>
        /// Whether a line's trailing whitespace takes room in it: never, the layout hangs it past
        /// the line's width (see <see cref="TextLine.trailingWhitespace"/>).
        /// </summary>
        public bool MeasureTrailingWhitespace => false;

        /// <summary>
        /// The caret position (a shown code point index) nearest the local point, by the last
        /// layout: the line under the point, then the glyph whose half the point falls in.
        /// </summary>
        public int GetCaretAtLocalPoint(Vector2 localPoint)
        {
            UniTextBuffers buffers = Buffers;
            if (!buffers.HasLineGeometry) return 0;
            float textX = localPoint.x - MeshGenerator.offsetX;
            float textY = MeshGenerator.offsetY - localPoint.y;
            int lineIndex = SelectionHitTest.FindLineAt(textX, textY, buffers);
            ref TextLine line = ref buffers.lines[lineIndex];
            int caret = SelectionHitTest.LineCaretEnd(line, buffers);
            float nearest = float.PositiveInfinity;
            for (int g = line.glyphStart; g < line.glyphStart + line.glyphCount; g++)
            {
                ref PositionedGlyph glyph = ref buffers.positionedGlyphs[g];
                float middle = glyph.left + glyph.advance * 0.5f;
                // A point left of the glyph's middle puts the caret before it; the nearest such
                // glyph wins, so a point past every middle keeps the line's end.
                if (textX < middle && middle - textX < nearest)
                {
                    nearest = middle - textX;
                    caret = glyph.cluster;
                }
            }
            return caret;
        }
    }
}

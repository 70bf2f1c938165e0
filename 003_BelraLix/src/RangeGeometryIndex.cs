using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace BelraLix
{
    /// <summary>
    /// Where a text's code point ranges lie: per line, the pen span of the range's glyphs and the
    /// line's baseline, in layout space. Shared by the decorations of one text while they retain it.
    /// </summary>
    internal sealed class RangeGeometryIndex
    {
        private static readonly ConditionalWeakTable<UniTextBase, RangeGeometryIndex> registry = new ConditionalWeakTable<UniTextBase, RangeGeometryIndex>();

        private readonly UniTextBase text;
        private int retained;
        private int expandingSpaces;

        private RangeGeometryIndex(UniTextBase text) => this.text = text;

        public static RangeGeometryIndex For(UniTextBase text) => registry.GetValue(text ?? throw new ArgumentNullException(nameof(text)), static t => new RangeGeometryIndex(t));

        /// <summary>Whether a user asked hit tests to count the spaces between selected words as selected.</summary>
        public bool ExpandsSelectionSpaces => expandingSpaces > 0;

        public void Retain(bool expandSelectionSpacesForHitTests)
        {
            retained++;
            if (expandSelectionSpacesForHitTests) expandingSpaces++;
        }

        public void Release(bool expandSelectionSpacesForHitTests)
        {
            if (retained == 0) throw new InvalidOperationException("The range geometry index is not retained.");
            retained--;
            if (expandSelectionSpacesForHitTests) expandingSpaces--;
        }

        /// <summary>For each line the code points start..end show on: the leftmost and rightmost pen of their glyphs and the baseline.</summary>
        public void Segments(int start, int end, List<(float left, float right, float baseline)> into)
        {
            UniTextBuffers buffers = text.Buffers;
            int line = -1;
            float left = 0f, right = 0f, baseline = 0f;
            for (int g = 0; g < buffers.positionedGlyphs.count; g++)
            {
                ref PositionedGlyph glyph = ref buffers.positionedGlyphs.data[g];
                if (glyph.cluster < start || glyph.cluster >= end) continue;
                if (glyph.line != line)
                {
                    if (line >= 0) into.Add((left, right, baseline));
                    line = glyph.line;
                    left = float.MaxValue;
                    right = float.MinValue;
                    baseline = glyph.baseline;
                }
                left = Math.Min(left, glyph.left);
                right = Math.Max(right, glyph.left + glyph.advance);
            }
            if (line >= 0) into.Add((left, right, baseline));
        }
    }
}

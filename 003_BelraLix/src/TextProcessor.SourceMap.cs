using System;
using System.Collections.Generic;

namespace BelraLix
{
    // Which code point of the source (the text with its markup) each shown code point comes from, and back, so that
    // positions in the source (a field's selection and edits) and in the layout (hit tests, glyph clusters) meet.
    public sealed partial class TextProcessor
    {
        private int[] sourceOfShown = { 0 };
        private int[] shownOfSource = { 0 };

        /// <summary>The source code point a shown position stands at: past the markup before it, so a caret at the
        /// start of a styled word stands inside its markup; before the markup shown text was inserted for (a cell's break),
        /// so a caret at a cell's line end stays in the cell. The shown count gives the source count.</summary>
        public int SourceCodepointOf(int shown) => sourceOfShown[Math.Clamp(shown, 0, sourceOfShown.Length - 1)];

        /// <summary>The shown position a source code point stands at; markup stands at the shown text after it, or at the text inserted for it where that stands before it.</summary>
        public int ShownCodepointOf(int source) => shownOfSource[Math.Clamp(source, 0, shownOfSource.Length - 1)];

        // charAt: the shown char of every source char (a cut char, the shown char after its cut), cpAt: the shown code
        // point of every shown char, standsBefore: the replacements that stand before their markup, which stands at them
        // (the markup's source chars start..end, the replacement's first shown char), in source order.
        private void MapSource(ReadOnlySpan<char> source, int[] charAt, int[] cpAt, List<(int start, int end, int shown)> standsBefore)
        {
            int shownCount = buffers.codepoints.count;
            // Sized for one code point a char, and cut to the count once the source is read.
            shownOfSource = new int[source.Length + 1];
            sourceOfShown = new int[shownCount + 1];
            Array.Fill(sourceOfShown, -1);
            int cp = 0, next = 0;
            for (int i = 0; i < source.Length; cp++)
            {
                while (next < standsBefore.Count && standsBefore[next].end <= i) next++;
                bool replaced = next < standsBefore.Count && standsBefore[next].start <= i;
                int shown = cpAt[replaced ? standsBefore[next].shown : charAt[i]];
                shownOfSource[cp] = shown;
                // The last source code point to reach a shown one is the shown character itself, after any markup; a
                // replacement that stands before its markup stands at the markup's first code point.
                if (!replaced || standsBefore[next].start == i) sourceOfShown[shown] = cp;
                UnicodeData.DecodeAt(source, i, out int length);
                i += length;
            }
            shownOfSource[cp] = shownCount;
            Array.Resize(ref shownOfSource, cp + 1);
            sourceOfShown[shownCount] = cp;
            // Shown text no source code point reached (a list item's label, the rest of a replacement) stands where the text after it does.
            for (int s = shownCount - 1; s >= 0; s--)
                if (sourceOfShown[s] < 0) sourceOfShown[s] = sourceOfShown[s + 1];
        }
    }
}

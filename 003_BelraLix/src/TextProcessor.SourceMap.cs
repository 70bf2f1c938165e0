using System;

namespace BelraLix
{
    // Which code point of the source (the text with its markup) each shown code point comes from, and back, so that
    // positions in the source (a field's selection and edits) and in the layout (hit tests, glyph clusters) meet.
    public sealed partial class TextProcessor
    {
        private int[] sourceOfShown = { 0 };
        private int[] shownOfSource = { 0 };

        /// <summary>The source code point a shown position stands at: past the markup before it, so a caret at the
        /// start of a styled word stands inside its markup. The shown count gives the source count.</summary>
        public int SourceCodepointOf(int shown) => sourceOfShown[Math.Clamp(shown, 0, sourceOfShown.Length - 1)];

        /// <summary>The shown position a source code point stands at; markup stands at the shown text after it.</summary>
        public int ShownCodepointOf(int source) => shownOfSource[Math.Clamp(source, 0, shownOfSource.Length - 1)];

        // charAt: the shown char of every source char (a cut char, the shown char after its cut), cpAt: the shown code
        // point of every shown char.
        private void MapSource(ReadOnlySpan<char> source, int[] charAt, int[] cpAt)
        {
            int shownCount = buffers.codepoints.count;
            // Sized for one code point a char, and cut to the count once the source is read.
            shownOfSource = new int[source.Length + 1];
            sourceOfShown = new int[shownCount + 1];
            Array.Fill(sourceOfShown, -1);
            int cp = 0;
            for (int i = 0; i < source.Length; cp++)
            {
                int shown = cpAt[charAt[i]];
                shownOfSource[cp] = shown;
                // The last source code point to reach a shown one is the shown character itself, after any markup.
                sourceOfShown[shown] = cp;
                UnicodeData.DecodeAt(source, i, out int length);
                i += length;
            }
            shownOfSource[cp] = shownCount;
            Array.Resize(ref shownOfSource, cp + 1);
            sourceOfShown[shownCount] = cp;
            // Shown text no source code point reached (a replacement inserted for markup) stands where the text after it does.
            for (int s = shownCount - 1; s >= 0; s--)
                if (sourceOfShown[s] < 0) sourceOfShown[s] = sourceOfShown[s + 1];
        }
    }
}

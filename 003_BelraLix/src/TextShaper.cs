using System;
using HB;

namespace BelraLix
{
    /// <summary>
    /// Shapes a paragraph: splits its code points into runs of one font, bidi level, script and
    /// language, picking each code point's font through the provider's fallback (a mark, joiner
    /// or variation selector stays with the font of what it follows; an emoji cluster takes the
    /// emoji font whole), and shapes every run with HarfBuzz with the whole paragraph as context.
    /// </summary>
    internal static class TextShaper
    {
        /// <summary>
        /// requestedFonts and languages hold one entry per code point or are empty (font 0, no
        /// language); levels and scripts hold one per code point. Runs come in logical order,
        /// each run's glyphs in visual order.
        /// </summary>
        public static ShapePayload Shape(UniTextFontProvider provider, ReadOnlySpan<int> codepoints,
            ReadOnlySpan<byte> levels, ReadOnlySpan<UnicodeScript> scripts, ReadOnlySpan<int> requestedFonts,
            ReadOnlySpan<byte> languages, int weight, bool italic, int featureSet, hb_variation_t[] variations)
            => Shape(provider, codepoints, levels, scripts, requestedFonts, languages, default, default, default, default, weight, italic, featureSet, variations);

        /// <summary>
        /// As above, with a weight (0 for the default), an italic request and a feature setting per
        /// code point where those spans are not empty, and the grapheme cluster starts (one slot
        /// a code point and one past the last; empty: every code point starts one).
        /// </summary>
        public static ShapePayload Shape(UniTextFontProvider provider, ReadOnlySpan<int> codepoints,
            ReadOnlySpan<byte> levels, ReadOnlySpan<UnicodeScript> scripts, ReadOnlySpan<int> requestedFonts,
            ReadOnlySpan<byte> languages, ReadOnlySpan<short> weights, ReadOnlySpan<bool> italics, ReadOnlySpan<int> featureSets,
            ReadOnlySpan<bool> graphemes, int weight, bool italic, int featureSet, hb_variation_t[] variations)
        {
            var payload = new ShapePayload { runs = ArrayPool<ShapedRun>.Rent(Math.Max(1, codepoints.Length)) };
            int runStart = 0, runFont = 0, clusterEnd = 0;
            bool emoji = false;
            for (int i = 0; i <= codepoints.Length; i++)
            {
                int font = -1;
                if (i < codepoints.Length && i >= clusterEnd)
                {
                    // An emoji cluster goes whole to the emoji font, where the system has one.
                    clusterEnd = i + 1;
                    while (clusterEnd < codepoints.Length && !graphemes.IsEmpty && !graphemes[clusterEnd]) clusterEnd++;
                    emoji = EmojiSequenceClassifier.IsEmojiCluster(codepoints.Slice(i, clusterEnd - i));
                    font = emoji ? provider.ResolveEmojiFont(codepoints.Slice(i, clusterEnd - i)) : -1;
                    emoji &= font >= 0;
                }
                else if (emoji && i < codepoints.Length) font = runFont;
                if (font < 0 && i < codepoints.Length)
                    font = FontOf(provider, codepoints, i, requestedFonts, Weight(weights, i, weight), Italic(italics, i, italic), runFont);
                if (i > runStart && (i == codepoints.Length || font != runFont || levels[i] != levels[runStart]
                    || scripts[i] != scripts[runStart] || Language(languages, i) != Language(languages, runStart)
                    || Features(featureSets, i, featureSet) != Features(featureSets, runStart, featureSet)))
                {
                    int glyphStart = payload.glyphCount;
                    payload.glyphCount = provider.GetFont(runFont).Runtime.Shape(codepoints, runStart, i - runStart,
                        (levels[runStart] & 1) != 0, LanguageRegistry.Get(Language(languages, runStart)),
                        FontFeatureRegistry.Get(Features(featureSets, runStart, featureSet)), variations,
                        runFont, provider.GetScale(runFont), ref payload.glyphs, payload.glyphCount);
                    payload.runs[payload.runCount++] = new ShapedRun
                    {
                        range = new TextRange(runStart, i - runStart),
                        fontId = runFont,
                        level = levels[runStart],
                        script = scripts[runStart],
                        glyphStart = glyphStart,
                        glyphCount = payload.glyphCount - glyphStart,
                    };
                    runStart = i;
                }
                runFont = font;
            }
            return payload;
        }

        private static int FontOf(UniTextFontProvider provider, ReadOnlySpan<int> codepoints, int index,
            ReadOnlySpan<int> requestedFonts, int weight, bool italic, int previous)
        {
            int codepoint = codepoints[index];
            if (index > 0 && Follows(codepoint)) return previous;
            return provider.ResolveFont(codepoint, requestedFonts.IsEmpty ? 0 : requestedFonts[index], weight, italic);
        }

        // Marks, ZWJ/ZWNJ and variation selectors belong to the glyph cluster before them.
        private static bool Follows(int codepoint)
        {
            if (codepoint == 0x200C || codepoint == 0x200D || (codepoint >= 0xFE00 && codepoint <= 0xFE0F)
                || (codepoint >= 0xE0100 && codepoint <= 0xE01EF)) return true;
            GeneralCategory category = UnicodeData.Provider.GetGeneralCategory(codepoint);
            return category == GeneralCategory.Mn || category == GeneralCategory.Mc || category == GeneralCategory.Me;
        }

        private static byte Language(ReadOnlySpan<byte> languages, int index) => languages.IsEmpty ? (byte)0 : languages[index];

        private static int Weight(ReadOnlySpan<short> weights, int index, int fallback) => weights.IsEmpty || weights[index] == 0 ? fallback : weights[index];

        private static bool Italic(ReadOnlySpan<bool> italics, int index, bool fallback) => italics.IsEmpty ? fallback : italics[index] || fallback;

        private static int Features(ReadOnlySpan<int> featureSets, int index, int fallback) => featureSets.IsEmpty || featureSets[index] == 0 ? fallback : featureSets[index];
    }
}

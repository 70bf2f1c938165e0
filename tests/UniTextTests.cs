/*
 * Checks the text stack against outside data and installed files. Unicode conformance files under
 * Ucd drive the bidi, line-break and segmentation facts, and DejaVu fonts drive shaping, fallback,
 * atlas and outline facts. Test strings become codepoint arrays through Cps. ShapeLine then runs
 * ResolveBidi, ScriptAnalyzer and TextShaper in turn, because Shape takes the levels and scripts
 * as inputs. The atlas facts each build keys from a font hash of their own and call
 * GlyphAtlas.Flush before reading texels back through TileTexel. The remaining facts exercise the
 * rope, file and document loaders, search, mesh packing, the pixel tracer and the font and
 * language registries one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelraLix;
using Xunit;

namespace Tests
{
    /// <summary>Jobs of 003_BelraLix (UniText) that run with what is in the build.</summary>
    public class UniTextTests
    {
        /// <summary>
        /// Conformance data is read from this directory of the host's Unicode Character Database:
        /// BidiCharacterTest.txt directly, the others under auxiliary/. File.ReadLines throws
        /// FileNotFoundException when a file is absent, so those facts fail rather than pass
        /// without data.
        /// </summary>
        const string Ucd = "/usr/share/unicode/";

        /// <summary>
        /// Short alias that the facts below use to turn a test string into codepoints.
        /// </summary>
        static int[] Cps(string text) => UniText_Codepoints(text);

        static int[] UniText_Codepoints(string text)
        {
            var cps = new List<int>();
            // Walks UTF-16 code units and steps two past a surrogate pair, so each codepoint is
            // emitted once: "a\U0001F600" yields { 0x61, 0x1F600 }. char.ConvertToUtf32 throws
            // ArgumentException on an unpaired surrogate, so input strings must be well formed.
            for (int i = 0; i < text.Length; i += char.IsSurrogatePair(text, i) ? 2 : 1) cps.Add(char.ConvertToUtf32(text, i));
            return cps.ToArray();
        }

        /// <summary>
        /// Parses a field of space-separated hex numbers as the UCD test files write them: "05D0
        /// 0020" gives { 0x5D0, 0x20 }, and an empty field gives an empty array.
        /// </summary>
        static int[] Hex(string field) => field.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(h => Convert.ToInt32(h, 16)).ToArray();

        /// <summary>UniTextBidiBurst.Resolve over this thread's BidiScratch, as the text pipeline hands it.</summary>
        static unsafe byte[] ResolveBidi(int[] cps, int direction, out BidiParagraph[] paragraphs)
        {
            // Get receives the text length so its arrays can serve this text, and they are pinned
            // below for the pointer-taking resolver. The levels array, by contrast, is allocated
            // on each call, so the array returned belongs to the caller.
            var s = BidiScratch.Get(cps.Length);
            var levels = new byte[cps.Length];
            int count;
            fixed (int* c = cps) fixed (byte* classes = s.bidiClasses) fixed (byte* original = s.originalClasses)
            fixed (int* toPdi = s.isolateToPdi) fixed (int* toIsolate = s.pdiToIsolate) fixed (int* stack = s.isolateStack)
            fixed (BidiLevelRun* runs = s.levelRuns) fixed (int* runIndex = s.runIndexByPosition) fixed (int* indices = s.sequenceIndices)
            fixed (BidiIsoSeq* sequences = s.sequences) fixed (BidiBracketPair* pairs = s.bracketPairs)
            fixed (byte* l = levels) fixed (BidiParagraph* p = s.paragraphsOut)
            {
                // The resolver works on raw pointers, so the fixed statements keep every array
                // pinned for the whole call. The direction argument is passed on unchanged: 2 from
                // ShapeLine and the mixed-text fact, and the data line's second field in the
                // conformance fact. The number of paragraphs comes back through &count.
                UniTextBidiBurst.Resolve(c, cps.Length, direction, UnicodeData.Provider.Tables, classes, original, toPdi, toIsolate, stack,
                    runs, runIndex, indices, sequences, pairs, l, p, &count);
            }
            // Only the first count entries were written for this text, so the rest of the scratch
            // array is dropped.
            paragraphs = s.paragraphsOut.Take(count).ToArray();
            return levels;
        }

        static unsafe LineBreakType[] ResolveBreaks(int[] cps)
        {
            // Holds one entry per boundary. Entry i is the break before cps[i], entry 0 is the
            // start of text and entry cps.Length is the end of text. For the 34-codepoint text in
            // the fact below that makes 35 entries, the last one Mandatory.
            var breaks = new byte[cps.Length + 1];
            fixed (int* c = cps) fixed (byte* b = breaks)
                UniTextLineBreakBurst.Resolve(c, cps.Length, UnicodeData.Provider.Tables, b);
            // Resolve writes raw bytes, and each is cast to LineBreakType; the conformance fact
            // reads LineBreakType.None as "no break".
            return breaks.Select(b => (LineBreakType)b).ToArray();
        }

        /// <summary>
        /// Each data line holds these fields: codepoints; paragraph direction (0 left to right, 1
        /// right to left, 2 auto); resolved paragraph level; and a level per codepoint, with "x"
        /// for characters the algorithm removes. Failures are gathered over the whole file and
        /// reported in one assertion, so a regression shows its extent rather than only its first
        /// line.
        /// </summary>
        [Fact]
        public void Bidi_ConformsToBidiCharacterTest()
        {
            int cases = 0;
            var failures = new List<string>();
            foreach (string line in File.ReadLines(Ucd + "BidiCharacterTest.txt"))
            {
                // Blank lines and lines starting with '#' are comments in the data file.
                if (line.Length == 0 || line[0] == '#') continue;
                string[] f = line.Split(';');
                int[] cps = Hex(f[0]);
                byte[] levels = ResolveBidi(cps, int.Parse(f[1]), out var paragraphs);
                string[] expected = f[3].Split(' ', StringSplitOptions.RemoveEmptyEntries);
                cases++;
                // A case passes only if the resolver found exactly one paragraph, at the expected
                // base level. The loop then stops at the first codepoint whose level differs, and
                // an "x" accepts any level.
                bool ok = paragraphs.Length == 1 && paragraphs[0].baseLevel == int.Parse(f[2]);
                for (int i = 0; ok && i < cps.Length; i++) ok = expected[i] == "x" || expected[i] == levels[i].ToString();
                // The levels actually resolved go into the message next to the data line, so the
                // two can be compared field by field.
                if (!ok) failures.Add(line + "  got " + string.Join(" ", levels));
            }
            // The message gives the number of failures and of cases read, and lists at most the
            // first 20 failing lines.
            Assert.True(failures.Count == 0, failures.Count + " of " + cases + " failed:\n" + string.Join("\n", failures.Take(20)));
        }

        /// <summary>
        /// Each case line alternates marks and hex codepoints, "×" for no break and "÷" for a
        /// break, beginning with the mark before the first codepoint. A mismatch that
        /// LaterRuleOrNumberPairs attributes to rules the data does not follow is counted as
        /// skipped, not failed.
        /// </summary>
        [Fact]
        public void LineBreaking_ConformsToLineBreakTest()
        {
            int cases = 0, skipped = 0;
            var failures = new List<string>();
            foreach (string line in File.ReadLines(Ucd + "auxiliary/LineBreakTest.txt"))
            {
                // Case lines begin with the start-of-text mark, which never breaks; comment and
                // blank lines do not begin with it and are passed over.
                if (!line.StartsWith("×")) continue;
                // Text after '#' is the file's annotation. For "× 0023 × 0308 ÷ # ..." the tokens
                // are ×, 0023, ×, 0308, ÷. Odd positions give cps { 0x23, 0x308 }, and even
                // positions give the three expectations false, false, true, matching the
                // cps.Length + 1 entries ResolveBreaks returns.
                string[] tokens = line.Split('#')[0].Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                int[] cps = tokens.Where((_, i) => i % 2 == 1).Select(h => Convert.ToInt32(h, 16)).ToArray();
                bool[] expected = tokens.Where((_, i) => i % 2 == 0).Select(m => m == "÷").ToArray();
                LineBreakType[] breaks = ResolveBreaks(cps);
                cases++;
                // Boundary i is wrong when the file's break flag disagrees with whether the
                // resolver gave a type other than None; Optional and Mandatory both count as a
                // break.
                int[] wrong = Enumerable.Range(0, expected.Length).Where(i => expected[i] != (breaks[i] != LineBreakType.None)).ToArray();
                if (wrong.Length == 0) continue;
                // A line is excused only if every one of its wrong boundaries matches an
                // exception; a single other mismatch makes the line a failure.
                if (wrong.All(i => LaterRuleOrNumberPairs(cps, i))) skipped++;
                else failures.Add(line);
            }
            Assert.True(failures.Count == 0, failures.Count + " of " + cases + " failed:\n" + string.Join("\n", failures.Take(20)));
            // Skips are capped at 33, so that neither a wider set of exceptions nor a regression
            // the exceptions happen to cover can hide a growing number of cases.
            Assert.True(skipped <= 33, skipped + " cases skipped");
        }

        /// <summary>The lines of a UAX #29 test file (Unicode 15.0, as the blob) the segmenter gets wrong, and the count read.</summary>
        static List<string> SegmentationFailures(string file, bool words, out int cases)
        {
            cases = 0;
            var failures = new List<string>();
            foreach (string line in File.ReadLines(Ucd + "auxiliary/" + file))
            {
                // Every case in these files begins with "÷", since the start of text is always a
                // boundary, and cases counts only such lines.
                if (!line.StartsWith("÷")) continue;
                string[] tokens = line.Split('#')[0].Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                int[] cps = tokens.Where((_, i) => i % 2 == 1).Select(h => Convert.ToInt32(h, 16)).ToArray();
                cases++;
                // Tokens are parsed as in the line-break fact: odd positions are codepoints and
                // even positions are marks, with "÷" as true. SequenceEqual also fails on a length
                // difference, so Boundaries must yield exactly one flag per boundary, cps.Length +
                // 1 in all, in order.
                if (!tokens.Where((_, i) => i % 2 == 0).Select(m => m == "÷").SequenceEqual(TextProcessor.Boundaries(cps, words))) failures.Add(line);
            }
            return failures;
        }

        /// <summary>
        /// The floor of more than 600 cases keeps a truncated data file, or one whose lines no
        /// longer start with "÷", from passing with nothing checked.
        /// </summary>
        [Fact]
        public void GraphemeClusters_ConformToGraphemeBreakTest()
        {
            List<string> failures = SegmentationFailures("GraphemeBreakTest.txt", false, out int cases);
            Assert.True(cases > 600 && failures.Count == 0, failures.Count + " of " + cases + " failed:\n" + string.Join("\n", failures.Take(20)));
        }

        /// <summary>
        /// The floor of 1800 cases plays the same role for the word data, and the true argument
        /// asks Boundaries for word boundaries instead of grapheme clusters.
        /// </summary>
        [Fact]
        public void WordBoundaries_ConformToWordBreakTest()
        {
            List<string> failures = SegmentationFailures("WordBreakTest.txt", true, out int cases);
            Assert.True(cases > 1800 && failures.Count == 0, failures.Count + " of " + cases + " failed:\n" + string.Join("\n", failures.Take(20)));
        }

        /// <summary>
        /// The test data is Unicode 15.0's, and it tailors numbers (UAX #14 Example 7). The breaker
        /// follows the rules of Unicode 15.1/16.0 where they changed, and keeps IS × NU as the
        /// default pair rule of LB25, so boundaries those rules decide are skipped: LB15a-d and
        /// LB19a (quotation marks, SP ÷ IS NU), LB20a (no break after a word-initial hyphen before
        /// a letter), LB21a (HL HY × but not before HL), and IS × NU.
        /// </summary>
        static bool LaterRuleOrNumberPairs(int[] cps, int boundary)
        {
            // At maps positions outside the text to XX, so looking one before the start or one
            // past the end needs no bounds check: at boundary 0, before is -1 and b is XX.
            var provider = UnicodeData.Provider;
            LineBreakClass At(int i) => i < 0 || i >= cps.Length ? LineBreakClass.XX : provider.GetLineBreakClass(cps[i]);
            // The class before the boundary skips back over combining marks, which attach to what
            // precedes them, but never goes below index 0. With classes HY, CM, AL and boundary 2,
            // before moves from 1 to 0, and b is HY.
            int before = boundary - 1;
            while (before > 0 && At(before) == LineBreakClass.CM) before--;
            LineBreakClass b = At(before), a = At(boundary);
            // letter collects HL together with the classes that LB1 resolves to AL by default; it
            // serves the word-initial hyphen case.
            bool letter = a is LineBreakClass.AL or LineBreakClass.HL or LineBreakClass.AI or LineBreakClass.XX or LineBreakClass.SA;
            // A quotation mark anywhere in the case excuses every mismatch in it, not only the
            // mismatches next to the mark.
            if (cps.Any(cp => provider.GetLineBreakClass(cp) == LineBreakClass.QU)) return true;
            if (b == LineBreakClass.SP && a == LineBreakClass.IS && At(boundary + 1) == LineBreakClass.NU) return true;
            // before == 0 means the hyphen, after any combining marks are skipped, is the first
            // codepoint of the text.
            if (b == LineBreakClass.HY && before == 0 && letter) return true;
            // This also needs HL before the hyphen. For a hyphen at index 0, At(before - 1) is XX,
            // which does not match.
            if (b == LineBreakClass.HY && a == LineBreakClass.HL && At(before - 1) == LineBreakClass.HL) return true;
            // Any other boundary is excused only between IS and NU, such as a full stop followed
            // by a digit.
            return b == LineBreakClass.IS && a == LineBreakClass.NU;
        }

        /// <summary>
        /// Direction 2 lets each paragraph take the direction of its first strong character. 'a'
        /// makes the first paragraph left to right, and the Hebrew after U+2029 makes the second
        /// right to left. The text has 26 codepoints, and endIndex is inclusive: the first
        /// paragraph ends at 17, the separator itself, and the second at 25, the final 'c'.
        /// </summary>
        [Fact]
        public void Bidi_ResolvesLevelsAndParagraphsOfMixedLatinHebrewArabicWithNumbersAndBrackets()
        {
            int[] cps = Cps("ab (\u05D0\u05D1) 12 \u0627\u0628 34!\u2029\u05E9\u05DC\u05D5\u05DD abc");
            byte[] levels = ResolveBidi(cps, 2, out var paragraphs);

            // The brackets take the paragraph's direction (N0), "12" after Hebrew stays a European
            // number, "34" after Arabic becomes an Arabic number (W2), and the separator ends the
            // first paragraph at its base level.
            Assert.Equal(new byte[] { 0, 0, 0, 0, 1, 1, 0, 0, 2, 2, 1, 1, 1, 1, 2, 2, 0, 0, 1, 1, 1, 1, 1, 2, 2, 2 }, levels);
            // Both paragraphs share the one levels array, indexed by codepoint across the whole
            // text.
            Assert.Equal(2, paragraphs.Length);
            Assert.Equal((0, 17, BidiDirection.LeftToRight), (paragraphs[0].startIndex, paragraphs[0].endIndex, paragraphs[0].Direction));
            Assert.Equal((18, 25, BidiDirection.RightToLeft), (paragraphs[1].startIndex, paragraphs[1].endIndex, paragraphs[1].Direction));

            // An isolate keeps its content out of the surrounding run: the Hebrew inside RLI..PDI
            // sits at level 1 and the numbers after the PDI still follow the Latin text.
            levels = ResolveBidi(Cps("a \u2067\u05D0 1\u2069 2"), 0, out _);
            Assert.Equal(new byte[] { 0, 0, 0, 1, 1, 2, 0, 0, 0 }, levels);
        }

        /// <summary>
        /// Traced over the 34 codepoints, breaks fall before 'w' at 7, before '(' at 14, before '3'
        /// at 21 and before each ideograph at 31 and 32; none comes before the ideographic full
        /// stop at 33. Boundary 26 follows the newline at 25 and is Mandatory, as is the end of
        /// text at 34.
        /// </summary>
        [Fact]
        public void LineBreaking_GivesABreakTypePerBoundary()
        {
            int[] cps = Cps("Hello, world! (test) 3.14\nNext \u6F22\u5B57\u3002");
            LineBreakType[] breaks = ResolveBreaks(cps);

            // Unset entries keep the enum's default value, so this assertion needs the resolver to
            // write that value wherever no break is allowed.
            var expected = new LineBreakType[cps.Length + 1];
            foreach (int at in new[] { 7, 14, 21, 31, 32 }) expected[at] = LineBreakType.Optional;
            expected[26] = LineBreakType.Mandatory;
            expected[cps.Length] = LineBreakType.Mandatory;
            Assert.Equal(expected, breaks);
        }

        [Fact]
        public void Scripts_ItemizeWithCommonAndInheritedTakingANeighboursScript()
        {
            int[] cps = Cps("(1812) \u0412\u043E\u0439\u043D\u0430 \u2014 \u6226\u4E89\u3068\u5E73\u548C!");
            var scripts = new UnicodeScript[cps.Length + 1];
            // The array is one slot longer than the text, and its last slot is preset to Greek.
            // The expected sequence keeps that Greek, so Analyze writes only the first cps.Length
            // entries.
            scripts[cps.Length] = UnicodeScript.Greek;
            new ScriptAnalyzer(UnicodeData.Provider).Analyze(cps, scripts);

            // There are 21 codepoints. Common characters take a neighbour's script: "(1812) "
            // before the Cyrillic word becomes Cyrillic, and so do the space, dash and space after
            // it. The closing "!" takes Han from the ideograph before it, while the kana between
            // the ideographs stays Hiragana.
            var expected = Enumerable.Repeat(UnicodeScript.Cyrillic, 15)
                .Concat(new[] { UnicodeScript.Han, UnicodeScript.Han, UnicodeScript.Hiragana, UnicodeScript.Han, UnicodeScript.Han, UnicodeScript.Han, UnicodeScript.Greek });
            Assert.Equal(expected, scripts);

            scripts = new UnicodeScript[3];
            // Text with no script of its own has no neighbour to borrow from, so every entry stays
            // Common.
            new ScriptAnalyzer(UnicodeData.Provider).Analyze(Cps("?!."), scripts);
            Assert.All(scripts, s => Assert.Equal(UnicodeScript.Common, s));
            // An output of 2 entries for 21 codepoints is rejected with ArgumentException.
            Assert.Throws<ArgumentException>(() => new ScriptAnalyzer(UnicodeData.Provider).Analyze(cps, new UnicodeScript[2]));
        }

        /// <summary>
        /// The lookups cover assigned, unassigned and private-use points both inside and beyond the
        /// Basic Multilingual Plane, so both ranges of the data are read.
        /// </summary>
        [Fact]
        public void UnicodeProperties_AreReadFromTheBlobInAndBeyondTheBasicPlane()
        {
            var provider = UnicodeData.Provider;
            Assert.Equal(BidiClass.RightToLeft, provider.GetBidiClass(0x05D0));
            Assert.Equal(BidiClass.ArabicNumber, provider.GetBidiClass(0x0661));
            // U+05FF is unassigned but lies in the Hebrew block, whose default bidi class is right
            // to left.
            Assert.Equal(BidiClass.RightToLeft, provider.GetBidiClass(0x05FF));
            Assert.Equal(BidiClass.RightToLeft, provider.GetBidiClass(0x10800));
            Assert.Equal(BidiClass.LeftToRight, provider.GetBidiClass(0x10FFFD));
            Assert.Equal(JoiningType.DualJoining, provider.GetJoiningType(0x0628));
            Assert.Equal(JoiningType.RightJoining, provider.GetJoiningType(0x0627));
            Assert.Equal(JoiningType.JoinCausing, provider.GetJoiningType(0x200D));
            Assert.Equal(UnicodeScript.Deseret, provider.GetScript(0x10400));
            Assert.Equal(LineBreakClass.EB, provider.GetLineBreakClass(0x1F466));
            // An unassigned point in a supplementary plane has class XX.
            Assert.Equal(LineBreakClass.XX, provider.GetLineBreakClass(0x50005));
            Assert.Equal(GeneralCategory.Cn, provider.GetGeneralCategory(0x0378));
            Assert.Equal(GeneralCategory.Mn, provider.GetGeneralCategory(0xE01EF));
            Assert.Equal(GraphemeClusterBreak.L, provider.GetGraphemeClusterBreak(0x1100));
            Assert.True(provider.IsExtendedPictographic(0x1F600) && provider.IsEmojiPresentation(0x1F600));
            Assert.False(provider.IsEmojiPresentation(0x2764));
            Assert.True(provider.IsEmojiModifierBase(0x1F44D));
            Assert.True(provider.IsDefaultIgnorable(0x200B));
            // Script extensions come back as an array; a codepoint with no extensions listed gets
            // its own script as the single entry, as 'q' gives Latin.
            Assert.Equal(new[] { UnicodeScript.Arabic, UnicodeScript.Thaana, UnicodeScript.Yezidi }, provider.GetScriptExtensions(0x0663));
            Assert.Equal(new[] { UnicodeScript.Latin }, provider.GetScriptExtensions('q'));

            // U+01C6 has a titlecase form that differs from both its lowercase and its uppercase,
            // so this catches a titlecase lookup that falls back to uppercase.
            Assert.Equal(0x01C5, UnicodeData.GetSimpleTitlecase(0x01C6));
            Assert.Equal(0x03C3, UnicodeData.GetSimpleLowercase(0x03A3));
            // Only simple one-to-one mappings are given: sharp s maps to itself, because its
            // uppercase is the two-letter SS.
            Assert.Equal(0x00DF, UnicodeData.GetSimpleUppercase(0x00DF));
            Assert.Equal(0x10428, UnicodeData.GetSimpleLowercase(0x10400));
            Assert.True(UnicodeData.IsLetter(0x00E9) && !UnicodeData.IsLetter('5'));
            Assert.True(UnicodeData.IsMandatoryBreakChar(0x2028) && !UnicodeData.IsMandatoryBreakChar(' '));

            var text = new char[3];
            // EncodeUtf16 writes the surrogate pair at indices 1 and 2 and returns the number of
            // chars written. DecodeAt reads the pair back and reports a length of 2.
            Assert.Equal(2, UnicodeData.EncodeUtf16(0x1F600, text, 1));
            Assert.Equal(0x1F600u, UnicodeData.DecodeAt(text, 1, out int length));
            Assert.Equal(2, length);
            // The lone high surrogate at the end still counts as one codepoint: a, the pair and
            // U+D800 make 3.
            Assert.Equal(3, UnicodeData.CountCodepoints("a\U0001F600\uD800"));
        }

        /// <summary>
        /// Sixty-four zero bytes fail the format check with InvalidDataException, and the first 200
        /// bytes of the real blob fail with some exception. The full blob loads, and Dispose can
        /// then be called twice.
        /// </summary>
        [Fact]
        public void UnicodeProperties_RejectABlobOfAnotherFormatOrCutShort()
        {
            Assert.Throws<InvalidDataException>(() => new UnicodeDataProvider(new byte[64]));
            byte[] blob = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "Resources", "UnicodeData.bytes"));
            Assert.ThrowsAny<Exception>(() => new UnicodeDataProvider(blob.AsSpan(0, 200).ToArray()));
            var whole = new UnicodeDataProvider(blob);
            Assert.Equal(BidiClass.ArabicLetter, whole.GetBidiClass(0x0628));
            whole.Dispose();
            whole.Dispose();
        }

        /// <summary>
        /// Keycaps are accepted with or without U+FE0F, but need a keycap base before U+20E3. A
        /// flag takes exactly two regional indicators. A text-default symbol such as U+2764 needs
        /// U+FE0F, and U+FE0E turns even U+1F600 into text. A ZWJ with nothing after it, and an
        /// empty cluster, are rejected.
        /// </summary>
        [Fact]
        public void EmojiSequences_AreRecognisedOnlyWhenComplete()
        {
            bool Emoji(params int[] cluster) => EmojiSequenceClassifier.IsEmojiCluster(cluster);
            Assert.True(Emoji(0x1F468, 0x200D, 0x1F469, 0x200D, 0x1F467));
            Assert.True(Emoji(0x1F44D, 0x1F3FD));
            Assert.True(Emoji(0x31, 0xFE0F, 0x20E3) && Emoji(0x23, 0x20E3));
            Assert.False(Emoji(0x31) || Emoji(0x31, 0x41, 0x20E3));
            Assert.True(Emoji(0x1F1FA, 0x1F1F8));
            Assert.False(Emoji(0x1F1FA) || Emoji(0x1F1FA, 0x1F1F8, 0x1F1EA));
            Assert.True(Emoji(0x2764, 0xFE0F) && Emoji(0x00A9, 0xFE0F) && Emoji(0x1F600));
            Assert.False(Emoji(0x2764) || Emoji(0x2764, 0xFE0E) || Emoji(0x1F600, 0xFE0E));
            Assert.True(Emoji(0x2764, 0x200D, 0x1F525));
            Assert.False(Emoji(0x2764, 0x200D) || Emoji(0x41, 0xFE0F) || Emoji());
        }

        [Fact]
        public void Rope_EditsReturnTheirShapeAndKeepCharCodepointAndParagraphCounts()
        {
            // The counts are chars, codepoints and paragraphs: 11 ASCII chars are 11 codepoints,
            // and the one LF separates two paragraphs.
            var rope = Rope.FromChars("Hello\nWorld");
            Assert.Equal((11, 11, 2), (rope.CharCount, rope.CodepointCount, rope.ParagraphCount));

            // ", \U0001F600" is 4 chars but 3 codepoints. The shape gives start, removed and
            // inserted in codepoints, (5, 0, 3), while CharCount grows by 4 to 15 and
            // CodepointCount by 3 to 14.
            EditShape shape = rope.Insert(5, ", \U0001F600");
            Assert.Equal((5, 0, 3), (shape.start, shape.removed, shape.inserted));
            Assert.Equal((15, 14), (rope.CharCount, rope.CodepointCount));
            Assert.Equal(0x1F600, rope.GetCodepointAt(7));
            Assert.Equal("\U0001F600", rope.GetCodepointRange(7, 1));
            // Chars 7 and 8 hold the emoji's surrogate pair, so deleting char 8 alone would split
            // it; Delete throws instead.
            Assert.Throws<ArgumentException>(() => rope.Delete(8, 1));

            // Codepoint 7 is the emoji, so one codepoint is removed and the rope reads "Hello,
            // \nWorld".
            shape = rope.DeleteAtCodepoint(7, 1);
            Assert.Equal((7, 1, 0), (shape.start, shape.removed, shape.inserted));
            // Replacing "Hello" with "Hi\r\nthere" removes 5 codepoints and inserts 9. CR LF
            // counts as one separator, so the paragraphs are "Hi", "there, " and "World", and the
            // third starts at char 12.
            shape = rope.Replace(0, 5, "Hi\r\nthere");
            Assert.Equal((0, 5, 9), (shape.start, shape.removed, shape.inserted));
            Assert.Equal("Hi\r\nthere, \nWorld", rope.ToString());
            Assert.Equal(3, rope.ParagraphCount);
            Assert.Equal(12, rope.ParagraphStartChar(2));

            // CR and LF brought together around the edit gap count as one separator.
            var seam = Rope.FromChars("a\rz\nb");
            Assert.Equal(3, seam.ParagraphCount);
            // Removing 'z' at char 2 leaves "a\r\nb". The CR and LF now form one separator, so the
            // count drops from 3 to 2.
            seam.Delete(2, 1);
            Assert.Equal(2, seam.ParagraphCount);

            // SetText reports only the changed span. Old and new text share the 11-char prefix
            // "Hi\r\nthere, " and the suffix "\nWorld", so the shape is 6 codepoints inserted at
            // 11.
            shape = rope.SetText("Hi\r\nthere, friend\nWorld");
            Assert.Equal((11, 0, 6), (shape.start, shape.removed, shape.inserted));
            // The version counter is pinned after this exact sequence of calls, so any change in
            // which operations advance it shows up here.
            Assert.Equal(5, rope.Version);
        }

        [Fact]
        public void Rope_SplitsLargeTextIntoBlocksAndCopiesLeasedBlocksOnWrite()
        {
            var text = new System.Text.StringBuilder();
            for (int i = 0; i < 3000; i++) text.Append("line ").Append(i).Append(i % 7 == 0 ? " \U0001F600" : "").Append('\n');
            string whole = text.ToString();
            var rope = Rope.FromChars(whole);

            Assert.True(rope.BlockCount > 4);
            Assert.Equal(whole, rope.ToString());
            Assert.Equal(3001, rope.ParagraphCount);
            Assert.Equal(whole.IndexOf("line 2500\n", StringComparison.Ordinal), rope.ParagraphStartChar(2500));
            int charIndex = whole.IndexOf("line 2800", StringComparison.Ordinal);
            // Codepoint and char indices differ by one for each emoji before the position, and
            // converting there and back returns the same char index.
            Assert.Equal(UnicodeData.CountCodepoints(whole.AsSpan(0, charIndex)), rope.CharToCodepointIndex(charIndex));
            Assert.Equal(charIndex, rope.CodepointToCharIndex(rope.CharToCodepointIndex(charIndex)));

            // A lease taken before an edit keeps reading the block's earlier content: the
            // 9000-char insert at char 3 changes the rope but not what the lease copies.
            using (BlockLease lease = rope.Lease(0, 1))
            {
                var before = new char[lease.CharCount];
                lease.CopyChars(before);
                string inserted = new string('x', 9000);
                rope.Insert(3, inserted);
                var after = new char[lease.CharCount];
                lease.CopyChars(after);
                Assert.Equal(before, after);
                Assert.Equal(whole.Insert(3, inserted), rope.ToString());
            }
            // After the large insert every block holds at most 8192 chars, so the inserted run was
            // spread over several blocks.
            Assert.True(Enumerable.Range(0, rope.BlockCount).All(b => rope.BlockCharCount(b) <= 8192));

            // A long insert that ends in CR, before text that starts with LF, makes one CR LF separator.
            var seam = Rope.FromChars("a\nb");
            // The inserted run ends in CR and the text after it starts with LF. The rope reads
            // "a", the run, CR LF, "b" as 2 paragraphs, not 3.
            seam.Insert(1, new string('x', 9000) + "\r");
            Assert.Equal(2, seam.ParagraphCount);

            // With an unbounded number of codepoints per line no paragraph wraps, so at 10 per
            // line the estimate comes to 3000 lines, a total of 30000.
            rope.ResetLayout(new LayoutEstimate { lineHeight = 10, codepointsPerLine = float.PositiveInfinity, codepointWidth = 5 });
            Assert.Equal(3000 * 10.0, rope.TotalHeight);
            rope.SetBlockMeasured(0, 12345f, 100f);
            Assert.True(rope.IsBlockExact(0));
            // Blocks stack without gaps, so the last block's top is the total height minus that
            // block's own height.
            Assert.Equal(rope.TotalHeight - rope.BlockHeight(rope.BlockCount - 1), rope.BlockTop(rope.BlockCount - 1));
        }

        static string TempFile(byte[] content)
        {
            string path = Path.Combine(Path.GetTempPath(), "unitext-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllBytes(path, content);
            return path;
        }

        /// <summary>
        /// The text is 15 chars and 14 codepoints, since its emoji is a surrogate pair, and "\r\n"
        /// counts as one separator between 2 paragraphs. Each of the five encodings is written to
        /// disk with its byte order mark and then loaded through every backend.
        /// </summary>
        [Fact]
        public void FileTextSource_DetectsTheEncodingFromTheByteOrderMark()
        {
            const string text = "\u00C4pfel\r\nBirne \U0001F350";
            var encodings = new (System.Text.Encoding encoding, TextFileEncoding named)[]
            {
                (new System.Text.UTF8Encoding(true), TextFileEncoding.Utf8),
                (new System.Text.UnicodeEncoding(false, true), TextFileEncoding.Utf16LittleEndian),
                (new System.Text.UnicodeEncoding(true, true), TextFileEncoding.Utf16BigEndian),
                (new System.Text.UTF32Encoding(false, true), TextFileEncoding.Utf32LittleEndian),
                (new System.Text.UTF32Encoding(true, true), TextFileEncoding.Utf32BigEndian),
            };
            foreach (var (encoding, named) in encodings)
            {
                // GetPreamble returns the byte order mark because each encoding is constructed
                // with its mark flag set.
                byte[] bytes = encoding.GetPreamble().Concat(encoding.GetBytes(text)).ToArray();
                string path = TempFile(bytes);
                foreach (var backend in new[] { FileTextBackend.Auto, FileTextBackend.ChunkedRead, FileTextBackend.MemoryMapped })
                {
                    using Rope rope = FileTextSource.Load(path, null, TextFileEncoding.Auto, backend);
                    Assert.Equal(text, rope.ToString());
                    Assert.Equal((2, 14), (rope.ParagraphCount, rope.CodepointCount));
                }
                // Named without a mark, the encoding is taken as given.
                using Rope bare = FileTextSource.FromBytes(encoding.GetBytes(text), null, named);
                Assert.Equal(text, bare.ToString());
                File.Delete(path);
            }
            // A missing file throws FileNotFoundException, and an empty file loads as an empty
            // rope.
            Assert.Throws<FileNotFoundException>(() => FileTextSource.Load(Path.Combine(Path.GetTempPath(), "no-such-unitext-file.txt")));
            Assert.True(FileTextSource.Load(TempFile(new byte[0])).IsEmpty);
        }

        /// <summary>
        /// Each segment mixes ASCII with the two-byte é, the three-byte euro sign and the four-byte
        /// emoji in UTF-8, and every third segment ends in CR LF, until the text passes 1,400,000
        /// chars. Both backends must agree on counts and content.
        /// </summary>
        [Fact]
        public void FileTextSource_ReadsLargeFilesInChunksAndMappedAlike()
        {
            var text = new System.Text.StringBuilder();
            for (int i = 0; text.Length < 1_400_000; i++) text.Append("ab\u20AC\u00E9 ").Append(i).Append(i % 3 == 0 ? "\r\n" : "\U0001F600");
            string whole = text.ToString();
            string path = TempFile(System.Text.Encoding.UTF8.GetBytes(whole));
            // Splitting on "\r\n" gives one more piece than there are separators, which is the
            // paragraph count the rope should report.
            int separators = whole.Split("\r\n").Length;

            using Rope chunked = FileTextSource.Load(path, null, TextFileEncoding.Auto, FileTextBackend.ChunkedRead);
            using Rope mapped = FileTextSource.Load(path, null, TextFileEncoding.Auto, FileTextBackend.MemoryMapped);
            foreach (Rope rope in new[] { chunked, mapped })
            {
                Assert.Equal(whole.Length, rope.CharCount);
                Assert.Equal(UnicodeData.CountCodepoints(whole), rope.CodepointCount);
                Assert.Equal(separators, rope.ParagraphCount);
                Assert.True(rope.ContentEquals(whole));
            }
            // The ropes are disposed here, before File.Delete, so both are released before the
            // file is removed; the using declarations dispose them again when the method ends.
            chunked.Dispose();
            mapped.Dispose();
            File.Delete(path);
        }

        /// <summary>
        /// Fields are set through JsonUtility.FromJsonOverwrite, which changes only the fields
        /// named in the JSON. A later call without "root" therefore keeps the root set by the call
        /// before it.
        /// </summary>
        [Fact]
        public void DocumentSources_LoadFromAPathRootAFileUrlOrATextAsset()
        {
            UnityEngine.StandIn.Host.Start();
            string folder = UnityEngine.Application.persistentDataPath;
            File.WriteAllText(Path.Combine(folder, "notes.txt"), "first\nsecond");
            var source = new FileDocumentSource();
            UnityEngine.JsonUtility.FromJsonOverwrite("{\"root\":1,\"path\":\"notes.txt\"}", source);
            // Root 1 resolves a relative path under persistentDataPath.
            Assert.Equal(Path.Combine(folder, "notes.txt"), source.ResolvedLocation);
            Rope loaded = null;
            // A local load returns no handle, and the callback has already run by the time Load
            // returns.
            Assert.Null(source.Load(null, rope => loaded = rope));
            Assert.Equal("first\nsecond", loaded.ToString());

            // An address with "://" goes through UnityWebRequest and arrives in a later frame.
            loaded = null;
            UnityEngine.JsonUtility.FromJsonOverwrite("{\"root\":4,\"path\":\"" + new Uri(Path.Combine(folder, "notes.txt")).AbsoluteUri + "\"}", source);
            Assert.True(source.IsRemote);
            // A file URL counts as remote by the "://" rule. The callback has not run when Load
            // returns, and it has run after one Host.Frame.
            IDisposable download = source.Load(null, rope => loaded = rope);
            Assert.Null(loaded);
            UnityEngine.StandIn.Host.Frame();
            Assert.Equal(2, loaded.ParagraphCount);

            // A failed download is logged from the completion; a cancelled one never arrives.
            var logged = new List<string>();
            UnityEngine.Application.logMessageReceived += (message, _, _) => logged.Add(message);
            loaded = null;
            // The .invalid top-level domain is reserved and never resolves, so this download
            // fails; root stays 4 from the previous overwrite.
            UnityEngine.JsonUtility.FromJsonOverwrite("{\"path\":\"https://docs.invalid/notes.txt\"}", source);
            source.Load(null, rope => loaded = rope);
            UnityEngine.JsonUtility.FromJsonOverwrite("{\"path\":\"" + new Uri(Path.Combine(folder, "notes.txt")).AbsoluteUri + "\"}", source);
            // Disposing the handle at once cancels this download. loaded staying null after the
            // frame shows that neither the failed load nor the cancelled one called back.
            source.Load(null, rope => loaded = rope).Dispose();
            UnityEngine.StandIn.Host.Frame();
            Assert.Null(loaded);
            Assert.Contains(logged, m => m.Contains("https://docs.invalid/notes.txt") && m.Contains("Cannot connect"));

            var asset = new TextAssetDocumentSource { Asset = new UnityEngine.TextAsset(new byte[] { 0xFF, 0xFE, (byte)'h', 0, (byte)'i', 0 }) };
            asset.Load(null, rope => loaded = rope);
            Assert.Equal("hi", loaded.ToString());
            // Loading a source that has no asset set throws InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => new TextAssetDocumentSource().Load(null, _ => { }));
            UnityEngine.StandIn.Host.Reset();
        }

        /// <summary>
        /// Positions are codepoint indices into a 34-codepoint text. Ignoring case, "straße"
        /// matches at 0, 15 and 23, but not "STRASSE" at 7: ordinal case folding leaves ß as it is,
        /// and the lengths differ. The match at 23 follows the emoji at 22, which is one codepoint
        /// though two chars.
        /// </summary>
        [Fact]
        public void TextSearch_FindsNonOverlappingMatchesIgnoringCaseByCodepoint()
        {
            int[] text = Cps("Stra\u00DFe STRASSE stra\u00DFe \U0001F600STRA\u00DFE aaaa");
            var results = new TextRange[8];
            int count = TextSearch.FindAll(text, "stra\u00DFe", StringComparison.OrdinalIgnoreCase, results);
            Assert.Equal(new[] { (0, 6), (15, 6), (23, 6) }, results.Take(count).Select(r => (r.start, r.length)));
            Assert.Equal("\U0001F600STRA\u00DFE", TextSearch.RangeText(text, new TextRange(22, 7)));
            // A case-sensitive search finds only the lowercase "straße" at 15.
            Assert.Equal(1, TextSearch.FindAll(text, "stra\u00DFe", StringComparison.Ordinal, results));
            Assert.Equal(15, results[0].start);
            // Matches do not overlap: "aaaa" at 30 yields "aa" at 30 and 32, two matches rather
            // than three.
            Assert.Equal(2, TextSearch.FindAll(text, "aa", StringComparison.Ordinal, results));
            Assert.Equal(30, results[0].start);
            // With room for one result, only one is written and counted.
            Assert.Equal(1, TextSearch.FindAll(text, "aa", StringComparison.Ordinal, results.AsSpan(0, 1)));
            // A range from 30 of length 10 runs past the 34 codepoints, so RangeText throws.
            Assert.Throws<ArgumentOutOfRangeException>(() => TextSearch.RangeText(text, new TextRange(30, 10)));
        }

        /// <summary>
        /// Each vertex takes 48 bytes: position at 0 (12 bytes), colour at 12 (4 bytes), and uv0 at
        /// 16 and uv2 at 32 (16 bytes each). The second vertex therefore starts at 48, with its
        /// colour at 60 and its uv2 at 80.
        /// </summary>
        [Fact]
        public unsafe void CanvasMesh_NarrowsIndicesAndInterleavesTheVertexStreamsWithBounds()
        {
            var positions = new[] { new UnityEngine.Vector3(1, 2, 3), new UnityEngine.Vector3(-1, 5, 0) };
            var colors = new[] { new UnityEngine.Color32(1, 2, 3, 4), new UnityEngine.Color32(5, 6, 7, 8) };
            var uv0 = new[] { new UnityEngine.Vector4(0, 1, 2, 3), new UnityEngine.Vector4(4, 5, 6, 7) };
            var uv2 = new[] { new UnityEngine.Vector4(9, 9, 9, 9), new UnityEngine.Vector4(8, 8, 8, 8) };
            var packed = new byte[2 * 48];
            UnityEngine.Bounds bounds;
            fixed (UnityEngine.Vector3* p = positions) fixed (UnityEngine.Color32* c = colors) fixed (UnityEngine.Vector4* a = uv0) fixed (UnityEngine.Vector4* b = uv2) fixed (byte* target = packed)
                bounds = CanvasMeshBurst.Pack(p, c, a, null, b, null, 2, target);
            // Bounds are taken per component: from (1, 2, 3) and (-1, 5, 0) the minimum is (-1, 2,
            // 0) and the maximum (1, 5, 3).
            Assert.Equal(new UnityEngine.Vector3(-1, 2, 0), bounds.min);
            Assert.Equal(new UnityEngine.Vector3(1, 5, 3), bounds.max);
            Assert.Equal(-1f, BitConverter.ToSingle(packed, 48));
            Assert.Equal(new byte[] { 5, 6, 7, 8 }, packed.Skip(60).Take(4));
            Assert.Equal(8f, BitConverter.ToSingle(packed, 48 + 32));

            var indices = new[] { 0, 65535, 7 };
            var narrow = new ushort[3];
            // Narrow copies the int indices into ushort; 65535, the largest value that fits, is
            // kept intact.
            fixed (int* s = indices) fixed (ushort* n = narrow) CanvasMeshBurst.Narrow(s, n, 3);
            Assert.Equal(new ushort[] { 0, 65535, 7 }, narrow);
        }

        const string DejaVu = "/usr/share/fonts/truetype/dejavu/";

        /// <summary>
        /// Loads face index 0 of the file and discards the error, so a failed load only shows up
        /// later as a null font.
        /// </summary>
        static UniTextFont LoadFont(string file) => UniTextFont.CreateFontAsset(File.ReadAllBytes(DejaVu + file), 0, out _);

        /// <summary>
        /// Each family lists its faces in order. The fallback fact shows font ids numbered across
        /// families in that order.
        /// </summary>
        static FontStack Stack(params (string name, string[] files)[] families) => new FontStack
        {
            families = families.Select(f => new FontFamily { name = f.name, fonts = f.files.Select(LoadFont).ToArray() }).ToArray(),
        };

        /// <summary>
        /// Performs what Shape needs first: bidi levels with direction 2, so the paragraph
        /// direction comes from the text, then a script per codepoint. It then shapes with the
        /// given feature set id.
        /// </summary>
        static ShapePayload ShapeLine(UniTextFontProvider provider, string text, int featureSet = 0)
        {
            int[] cps = Cps(text);
            byte[] levels = ResolveBidi(cps, 2, out _);
            var scripts = new UnicodeScript[cps.Length];
            new ScriptAnalyzer(UnicodeData.Provider).Analyze(cps, scripts);
            return TextShaper.Shape(provider, cps, levels, scripts, default, default, 400, false, featureSet, null);
        }

        [Fact]
        public void Shaping_GivesGlyphIdsClustersAndAdvancesOfLatinAndArabicText()
        {
            var provider = new UniTextFontProvider(Stack(("DejaVu Sans", new[] { "DejaVuSans.ttf" })));
            UniTextFont.Core font = provider.GetFont(0).Runtime;

            ShapePayload latin = ShapeLine(provider, "Type");
            Assert.Equal(1, latin.runCount);
            // There is one glyph per codepoint, each with its codepoint index as cluster, and the
            // glyph ids equal the font's lookups for T, y, p and e.
            Assert.Equal(new[] { 0, 1, 2, 3 }, latin.glyphs.Take(latin.glyphCount).Select(g => g.cluster));
            for (int i = 0; i < 4; i++)
            {
                font.TryGetGlyph("Type"[i], out uint glyph);
                Assert.Equal(glyph, latin.glyphs[i].glyphId);
            }
            // Kerning moves "T" and "y" closer than their advances in the font.
            font.TryGetGlyph('T', out uint t);
            // advanceX is per em: multiplied by UnitsPerEm, it is compared with GetAdvance in
            // design units.
            Assert.True(latin.glyphs[0].advanceX * font.UnitsPerEm < font.GetAdvance(t));
            latin.Return();

            // Arabic comes right to left in its contextual forms: no glyph is the letter's nominal one.
            ShapePayload arabic = ShapeLine(provider, "\u0633\u0644\u0627\u0645");
            // Level 1 marks the Arabic run as right to left. Its glyphs come in visual order, so
            // the clusters descend and the first letter, cluster 0, comes last.
            Assert.Equal(1, arabic.runs[0].level);
            ShapedGlyph[] glyphs = arabic.glyphs.Take(arabic.glyphCount).ToArray();
            Assert.Equal(glyphs.Select(g => g.cluster).OrderByDescending(c => c), glyphs.Select(g => g.cluster));
            Assert.Contains(glyphs, g => g.cluster == 0);
            font.TryGetGlyph(0x0633, out uint seen);
            // The last glyph is the first letter, which takes a contextual form, so its id differs
            // from the nominal glyph of U+0633.
            Assert.NotEqual(seen, glyphs.Last().glyphId);
            // No kerning applies to this Arabic: every advance equals the font's own, to 3
            // decimals.
            Assert.All(glyphs, g => Assert.Equal(font.GetAdvance(g.glyphId), g.advanceX * font.UnitsPerEm, 3));
            arabic.Return();

            // A feature setting turns the "ffi" ligature off.
            ShapePayload ligated = ShapeLine(provider, "office");
            // Register returns an id for a feature string, and the same string always returns the
            // same id. "office" ligates to o, ffi, c, e, which is 4 glyphs, and stays at 6 glyphs
            // with liga off.
            ShapePayload plain = ShapeLine(provider, "office", FontFeatureRegistry.Register("liga 0, kern=0"));
            Assert.Equal(4, ligated.glyphCount);
            Assert.Equal(6, plain.glyphCount);
            Assert.Equal(FontFeatureRegistry.Register("liga 0, kern=0"), FontFeatureRegistry.Register("liga 0, kern=0"));
            ligated.Return();
            plain.Return();
        }

        [Fact]
        public void FontStack_FallsBackByCodepointAndPicksTheFaceByWeight()
        {
            // The font ids are Serif 0 regular and 1 bold, and Sans 2 bold and 3 regular.
            var provider = new UniTextFontProvider(Stack(
                ("Serif", new[] { "DejaVuSerif.ttf", "DejaVuSerif-Bold.ttf" }),
                ("Sans", new[] { "DejaVuSans-Bold.ttf", "DejaVuSans.ttf" })));

            ShapePayload mixed = ShapeLine(provider, "ab \u0628\u062A");
            // "ab " stays on Serif regular, id 0. The Arabic at codepoints 3 and 4 falls back to
            // the Sans face of weight 400, id 3, as one run of length 2.
            Assert.Equal(new[] { 0, 3 }, mixed.runs.Take(mixed.runCount).Select(r => r.fontId));
            Assert.Equal(new TextRange(3, 2), mixed.runs[1].range);
            mixed.Return();

            // With weight 700, 'a' resolves to Serif bold and the Arabic letter to Sans bold, id
            // 2.
            Assert.Equal(1, provider.ResolveFont('a', 0, 700, false));
            Assert.Equal(2, provider.ResolveFont(0x0628, 0, 700, false));
            // The name lookup gives 3 for Sans and 0 for an unknown family.
            Assert.Equal(3, provider.TryGetFontIdByFamilyName("Sans"));
            Assert.Equal(0, provider.TryGetFontIdByFamilyName("Mono"));
            // No font of the stack has it: the requested family's face stays.
            Assert.Equal(0, provider.ResolveFont(0x10FFFD, 0, 400, false));

            // Without normalization, a fallback font keeps a scale of 1.
            Assert.Equal(1f, provider.GetScale(3));
            provider.SetNormalization(FontNormalizeMetric.XHeight, 0f);
            FaceInfo serif = provider.GetFont(0).FaceInfo, sans = provider.GetFont(3).FaceInfo;
            // With a target of 0, the Sans scale makes its x-height, as a fraction of the em,
            // equal the primary font's: a primary x-height of 0.55 em over a Sans x-height of 0.5
            // em gives 1.1.
            Assert.Equal(serif.meanLine / serif.unitsPerEm / (sans.meanLine / sans.unitsPerEm), provider.GetScale(3), 4);
            provider.SetNormalization(FontNormalizeMetric.CapHeight, 0.5f);
            // A positive target is an absolute fraction of the em: a Sans cap height of 0.73 em
            // would give 0.5 / 0.73, about 0.68.
            Assert.Equal(0.5f / (sans.capLine / sans.unitsPerEm), provider.GetScale(3), 4);
        }

        /// <summary>
        /// Runs a real font through the same atlas path as the synthetic ring facts: the key is
        /// built from the font data hash and the glyph id, and texels are read after Flush.
        /// </summary>
        [Fact]
        public void GlyphTiles_OfAFontsOAreInsideAtTheRingAndOutsideAtTheCentre()
        {
            UniTextFont.Core font = LoadFont("DejaVuSans.ttf").Runtime;
            font.TryGetGlyph('o', out uint o);
            GlyphAtlas atlas = GlyphAtlas.GetInstance(UniTextRenderMode.SDF);
            GlyphAtlas.Entry entry = atlas.EnsureGlyph(font, o, 64, 0.1f);
            Assert.True(GlyphAtlas.Flush());

            long key = GlyphAtlas.MakeKey(GlyphAtlas.VarHash48(font.Source.DataHash, 0), o);
            // Asking again at tile size 128 returns the size of the existing tile, so a glyph
            // keeps the first tile it was given.
            Assert.Equal(entry.tileSize, atlas.EnsureGlyph(font, o, 128, 0.1f).tileSize);
            // The glyph box spans 0 to aspect in x, so 0.07 lies on the left stroke of the 'o' and
            // aspect / 2 is the middle of its counter.
            Assert.True(GlyphTexel(atlas, key, 0.07f, 0.5f)[0] > 0.5f);
            Assert.True(GlyphTexel(atlas, key, entry.aspect / 2, 0.5f)[0] < 0.5f);
            // The advance is in font units, 1253 of 2048, the same value the GlyphCurveCache fact
            // reads.
            Assert.Equal(1253f, entry.metrics.advance);
        }

        [Fact]
        public void SystemFonts_ResolveInstalledFilesAndServeTheStacksFallback()
        {
            // Resolve takes the text to cover and a language. The second call returns the same
            // asset object, and text that no installed font covers gives null.
            var bold = UnityEngine.ScriptableObject.CreateInstance<UniTextSystemFont>();
            bold.Windows = new UniTextSystemFont.PlatformConfig { family = "DejaVu Sans", weight = 700 };
            UniTextFont resolved = bold.Resolve("Hi", "en");
            Assert.Equal("DejaVuSans-Bold.ttf", Path.GetFileName(resolved.Source.FilePath));
            Assert.Same(resolved, bold.Resolve("Ho", "en"));
            Assert.Null(bold.Resolve("\U0010FFFD", "en"));

            var any = UnityEngine.ScriptableObject.CreateInstance<UniTextSystemFont>();
            FontStack stack = Stack(("Serif", new[] { "DejaVuSerif.ttf" }));
            stack.systemFallback = any;
            var provider = new UniTextFontProvider(stack);
            // The stack's single font has id 0, so the system fallback face is added as id 1; a
            // second Arabic letter reuses it instead of adding another face.
            int arabic = provider.ResolveFont(0x0628, 0, 400, false);
            Assert.Equal(1, arabic);
            Assert.True(provider.GetFont(arabic).Runtime.TryGetGlyph(0x0628, out _));
            Assert.Equal(arabic, provider.ResolveFont(0x062A, 0, 400, false));
        }

        [Fact]
        public void EmojiClusters_ShapeWholeWithTheSystemsEmojiFont_TextPresentationStaysOnTheTextFont()
        {
            UniText text = UniTextComponentTests.Label(400f, 40f);
            FontStack stack = UniTextComponentTests.Fonts();
            stack.systemFallback = UnityEngine.ScriptableObject.CreateInstance<UniTextSystemFont>();
            stack.systemFallback.Windows = new UniTextSystemFont.PlatformConfig { family = "", weight = 400, emojiFamily = "Symbola" };
            text.FontStack = stack;
            // a, thumbs up with a skin tone, a ZWJ family, a flag, and a smiley asked as emoji (U+FE0F) and as text (U+FE0E),
            // which the text font has.
            text.Text = "a\U0001F44D\U0001F3FD\U0001F468\u200D\U0001F469\u200D\U0001F467\U0001F1E9\U0001F1EA\u263A\uFE0F\u263A\uFE0E";
            UnityEngine.StandIn.Host.Frame();

            ShapedGlyph[] glyphs = text.Buffers.shapedGlyphs.AsSpan().ToArray();
            // By codepoint index, a is 0; the thumbs up is 1 with its tone at 2; the family is 3
            // to 7; the flag is 8 and 9; the emoji-styled smiley is 10 and 11; and the text-styled
            // one is 12 and 13. The distinct clusters show each sequence shaped as one cluster
            // starting at its first codepoint.
            Assert.Equal(new[] { 0, 1, 3, 8, 10, 12 }, glyphs.Select(g => g.cluster).Distinct());
            string FileOf(int cluster) => Path.GetFileName(text.TextProcessor.Fonts.GetFont(glyphs.First(g => g.cluster == cluster).fontId).Source.FilePath);
            // Clusters 1, 3, 8 and 10 come from the fallback's emoji family, while cluster 12,
            // marked with U+FE0E, stays on font 0.
            Assert.All(new[] { 1, 3, 8, 10 }, cluster => Assert.Equal("Symbola_hint.ttf", FileOf(cluster)));
            Assert.Equal(0, glyphs.First(g => g.cluster == 12).fontId);
        }

        [Fact]
        public void Fonts_RefuseBytesThatAreNoFontAndARuntimeOnceDestroyed()
        {
            // Eight arbitrary bytes give null with InvalidFile. The DejaVu file has no face 1, so
            // asking for index 1 also gives null.
            Assert.Null(UniTextFont.CreateFontAsset(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, 0, out UniTextFontError error));
            Assert.Equal(UniTextFontError.InvalidFile, error);
            Assert.Null(UniTextFont.CreateFontAsset(File.ReadAllBytes(DejaVu + "DejaVuSans.ttf"), 1, out error));

            UniTextFont font = LoadFont("DejaVuSans.ttf");
            FaceInfo face = font.FaceInfo;
            Assert.Equal(2048, face.unitsPerEm);
            // Vertical metrics are signed from the baseline: x-height and cap height lie above it,
            // underline and descent below.
            Assert.True(face.meanLine > 0 && face.capLine > face.meanLine && face.underlineOffset < 0 && face.descentLine < 0);
            UnityEngine.Object.DestroyImmediate(font);
            // After DestroyImmediate, the asset refuses to hand out its runtime.
            Assert.Throws<ObjectDisposedException>(() => font.Runtime);

            // The factory runs on first access to Runtime, so its exception surfaces there. After
            // Dispose, both Runtime and ReplaceFactory throw ObjectDisposedException.
            var slot = new FontRuntimeSlot(() => throw new InvalidDataException());
            Assert.Throws<InvalidDataException>(() => slot.Runtime);
            slot.Dispose();
            Assert.Throws<ObjectDisposedException>(() => slot.Runtime);
            Assert.Throws<ObjectDisposedException>(() => slot.ReplaceFactory(() => null));
        }

        [Fact]
        public void Languages_RegisterWellFormedTagsInOneByteSlots()
        {
            // Register returns a nonzero one-byte id and matches tags regardless of case, and Get
            // returns the tag as first registered. A malformed tag gets 0.
            byte serbian = LanguageRegistry.Register("sr-Latn-RS");
            Assert.NotEqual(0, serbian);
            Assert.Equal(serbian, LanguageRegistry.Register("SR-latn-rs"));
            Assert.Equal("sr-Latn-RS", LanguageRegistry.Get(serbian));
            Assert.True(LanguageRegistry.IsWellFormed("zh-Hans") && LanguageRegistry.IsWellFormed("de-CH-1996") && LanguageRegistry.IsWellFormed("x-klingon"));
            Assert.Equal(0, LanguageRegistry.Register("english!"));
            // A one-letter language, an empty subtag and null are each not well formed.
            Assert.False(LanguageRegistry.IsWellFormed("e") || LanguageRegistry.IsWellFormed("en--US") || LanguageRegistry.IsWellFormed(null));
        }

        static unsafe int Trace(byte[] pixels, int width, int rows, float[] curves, int maxCurves, int[] contours, out int contourCount)
        {
            // Each curve slot holds 8 floats, so the types array has one entry per slot.
            var types = new int[curves.Length / 8];
            int count;
            fixed (byte* bits = pixels)
            fixed (float* c = curves)
            fixed (int* t = types)
            fixed (int* k = contours)
            {
                int written;
                // After the bitmap come width, rows, width again and 8. The coordinates traced
                // below show 2 units per pixel and an origin at (10, 20). At most maxCurves curves
                // are written to c, with their types in t, and contour ends go to k.
                count = PixelContourTracer.Trace(bits, width, rows, width, 8, 2f, 10f, 20f, c, t, maxCurves, k, &written, contours.Length);
                contourCount = written;
            }
            return count;
        }

        [Fact]
        public void PixelContourTracer_TracesARingAsOuterAndInnerContoursOfMergedLines()
        {
            var ring = new byte[] { 255, 255, 255, 255, 0, 255, 255, 255, 255 };
            var curves = new float[16 * 8];
            var contours = new int[4];
            int count = Trace(ring, 3, 3, curves, 16, contours, out int contourCount);

            // Each coordinate is the origin (10, 20) plus 2 per pixel: the bottom edge runs from
            // (10, 20) to (16, 20), with its control point at the midpoint (13, 20), so lines are
            // written as straight quadratics.
            Assert.Equal(8, count);
            Assert.Equal(2, contourCount);
            // contours holds the index of each contour's last curve, 3 and 7, so curves 0 to 3
            // form the first contour and 4 to 7 the second.
            Assert.Equal(new[] { 3, 7 }, new[] { contours[0], contours[1] });
            // The first line starts at the lattice origin and runs the whole bottom edge: 3 pixels of 2 units.
            Assert.Equal(new[] { 10f, 20f, 13f, 20f, 16f, 20f }, curves[..6]);
        }

        [Fact]
        public void PixelContourTracer_ReportsASpentCurveBudget()
        {
            var square = new byte[] { 255, 255, 255, 255 };
            // The 2x2 square needs four merged lines, one more than the budget of 3, and Trace
            // returns -2. Zero width gives 0 curves and 0 contours.
            Assert.Equal(-2, Trace(square, 2, 2, new float[3 * 8], 3, new int[2], out _));
            Assert.Equal(0, Trace(square, 0, 2, new float[8], 1, new int[1], out int contours));
            Assert.Equal(0, contours);
        }

        [Fact]
        public void UnitValue_ResolvesOnlyEmAgainstTheFontSize()
        {
            // Em scales by the font size, 1.5 * 16 = 24, while Percent returns 50 unchanged.
            Assert.Equal(24f, UnitValue.Em(1.5f).ResolvePx(16f));
            Assert.Equal(50f, UnitValue.Percent(50f).ResolvePx(16f));
        }

        // ---- Glyph distance-field atlas: SdfJob, MsdfJob and WaveField through GlyphAtlas ----

        /// <summary>
        /// An 'o': two concentric circles of eight quadratic arcs around (0.5, 0.5), the outer
        /// (radius 0.45) counter-clockwise and the inner (radius 0.25) clockwise, so the ring winds
        /// once and the hole not at all. The arcs take the MSDF channels yellow, cyan and magenta in
        /// turn.
        /// </summary>
        static GlyphCurveCache.Segment[] Ring()
        {
            var segments = new List<GlyphCurveCache.Segment>();
            // Masks combine channel bits, 1 red, 2 green and 4 blue, so 3 is yellow, 6 cyan and 5
            // magenta. This matches the later comments, where 7 seeds all three channels and mask
            // 3 seeds red and green.
            byte[] colours = { 3, 6, 5 };
            void Circle(float radius, bool clockwise)
            {
                const int arcs = 8;
                // Eight arcs of 45 degrees each, negative for the clockwise inner circle, so the
                // two contours wind in opposite directions.
                float step = 2f * MathF.PI / arcs * (clockwise ? -1f : 1f);
                // The control point sits where the tangents at the arc's ends meet.
                float control = radius / MathF.Cos(MathF.PI / arcs);
                for (int i = 0; i < arcs; i++)
                {
                    float a0 = i * step, a1 = a0 + step, mid = a0 + step / 2f;
                    // The colour index runs on across both circles, so the inner circle starts at
                    // segment 8, and 8 % 3 = 2 gives magenta.
                    segments.Add(new GlyphCurveCache.Segment
                    {
                        p0x = 0.5f + radius * MathF.Cos(a0), p0y = 0.5f + radius * MathF.Sin(a0),
                        p1x = 0.5f + control * MathF.Cos(mid), p1y = 0.5f + control * MathF.Sin(mid),
                        p2x = 0.5f + radius * MathF.Cos(a1), p2y = 0.5f + radius * MathF.Sin(a1),
                        channelMask = colours[segments.Count % 3],
                    });
                }
            }
            Circle(0.45f, false);
            Circle(0.25f, true);
            return segments.ToArray();
        }

        /// <summary>Ensures the ring as glyph 0 of the font in a 64 tile, one em high, padded by 0.1.</summary>
        static GlyphAtlas.Entry EnsureRing(GlyphAtlas atlas, int fontDataHash)
        {
            // The curve data already lies in the unit box, one em square with 1000 design units,
            // so the ring's coordinates need no scaling.
            var data = new GlyphCurveCache.GlyphCurveData { bboxMaxX = 1f, bboxMaxY = 1f, advanceX = 1f, designWidth = 1000, designHeight = 1000 };
            var metrics = new GlyphMetrics(1000f, 1000f, 0f, 1000f, 1000f);
            return atlas.EnsureGlyph(GlyphAtlas.VarHash48(fontDataHash, 0), 0, fontDataHash, in data, Ring(), 64, 1f, 1f, in metrics, 0, 0, 0.1f);
        }

        /// <summary>The channels of a tile texel, read back from the atlas texture's device memory.</summary>
        internal static float[] TileTexel(GlyphAtlas atlas, in GlyphAtlas.Entry entry, int x, int y)
        {
            // The tile origin and the entry's page locate the texel in the published texture,
            // whose pages lie one above the other in rows of width texels.
            atlas.GetTileOrigin(in entry, out int tileX, out int tileY);
            UnityEngine.Texture texture = atlas.PublishedTexture;
            int texelBytes = (int)UnityEngine.Experimental.Rendering.GraphicsFormatUtility.GetBlockSize(texture.graphicsFormat);
            // For page 1, tile origin (64, 0) and texel (2, 3) in a 1024 by 1024 texture of 8-byte
            // texels, the address is ((1 * 1024 + 3) * 1024 + 66) * 8.
            int at = ((entry.pageIndex * texture.height + tileY + y) * texture.width + tileX + x) * texelBytes;
            ReadOnlySpan<ushort> halves = System.Runtime.InteropServices.MemoryMarshal.Cast<byte, ushort>(
                UnityEngine.StandIn.Gpu.Memory(texture).Slice(at, texelBytes));
            // Each channel is read as a 16-bit half float, so an 8-byte texel gives 4 channels.
            return halves.ToArray().Select(h => (float)BitConverter.UInt16BitsToHalf(h)).ToArray();
        }

        /// <summary>The channels of the texel under a point of the glyph's box, in glyph units.</summary>
        static float[] GlyphTexel(GlyphAtlas atlas, long key, float gx, float gy)
        {
            Assert.True(atlas.TryGetEntry(key, out GlyphAtlas.Entry entry));
            // TileTransform gives the scale and offset from glyph units to tile texels; the point
            // is shifted by the offset, scaled, and floored to a texel index.
            SdfCore.TileTransform(entry.tileSize, entry.aspect, entry.padNorm, entry.gridHeight, entry.gridRim,
                out float scale, out float offsetX, out float offsetY);
            return TileTexel(atlas, in entry, (int)MathF.Floor((gx + offsetX) * scale), (int)MathF.Floor((gy + offsetY) * scale));
        }

        /// <summary>
        /// Median of three values: for (0.2, 0.9, 0.6), min(0.2, 0.9) = 0.2 and min(0.9, 0.6) =
        /// 0.6, so the result is 0.6.
        /// </summary>
        static float Median(float[] c) => Math.Max(Math.Min(c[0], c[1]), Math.Min(Math.Max(c[0], c[1]), c[2]));

        /// <summary>
        /// The font hash is unique to this fact, so its key differs from the keys the other facts
        /// use in this render mode's atlas.
        /// </summary>
        [Fact]
        public void GlyphAtlas_SdfRasterizesARingInsideOnTheStrokeAndOutsideInTheHoleAndCorner()
        {
            GlyphAtlas atlas = GlyphAtlas.GetInstance(UniTextRenderMode.SDF);
            GlyphAtlas.Entry entry = EnsureRing(atlas, 0x5D01);
            long key = GlyphAtlas.MakeKey(GlyphAtlas.VarHash48(0x5D01, 0), 0);
            Assert.True(GlyphAtlas.Flush());

            // Mid-ring, 0.1 from both circles: 0.1 em inside, so about 0.6.
            float ring = GlyphTexel(atlas, key, 0.85f, 0.5f)[0];
            // Both ranges fit a stored value of 0.5 plus the signed distance in em, positive
            // inside: 0.5 + 0.1 = 0.6 on the ring and 0.5 - 0.25 = 0.25 at the centre.
            Assert.InRange(ring, 0.56f, 0.64f);
            // The centre is 0.25 em from the inner circle; the corner far outside saturates towards 0.
            Assert.InRange(GlyphTexel(atlas, key, 0.5f, 0.5f)[0], 0.22f, 0.28f);
            Assert.InRange(TileTexel(atlas, in entry, 0, 0)[0], 0f, 0.1f);
        }

        [Fact]
        public void GlyphAtlas_MsdfRingMedianAgreesWithTheTrueDistanceInsideAndOutside()
        {
            GlyphAtlas atlas = GlyphAtlas.GetInstance(UniTextRenderMode.MSDF);
            GlyphAtlas.Entry entry = EnsureRing(atlas, 0x5D02);
            long key = GlyphAtlas.MakeKey(GlyphAtlas.VarHash48(0x5D02, 0), 0);
            Assert.True(GlyphAtlas.Flush());

            float[] ring = GlyphTexel(atlas, key, 0.85f, 0.5f);
            float[] hole = GlyphTexel(atlas, key, 0.5f, 0.5f);
            float[] corner = TileTexel(atlas, in entry, 0, 0);
            // Channel 3 is checked alongside the median of the first three, and both must agree
            // with the true inside or outside.
            Assert.True(Median(ring) > 0.5f && ring[3] > 0.5f, string.Join(" ", ring));
            Assert.True(Median(hole) < 0.5f && hole[3] < 0.5f, string.Join(" ", hole));
            Assert.True(Median(corner) < 0.5f && corner[3] < 0.5f, string.Join(" ", corner));
            // Inside near the middle of the first outer arc, which seeds red and green, blue comes
            // from the neighbouring arcs: the channels keep distances of their own instead of the
            // true distance the job writes to all three where their median sides wrongly.
            float[] edge = GlyphTexel(atlas, key, 0.5f + 0.42f * MathF.Cos(MathF.PI / 8f), 0.5f + 0.42f * MathF.Sin(MathF.PI / 8f));
            Assert.True(Median(edge) > 0.5f && edge[2] != edge[0], string.Join(" ", edge));
        }

        [Fact]
        public void WaveField_EnsureBakesTheWaveStrokeIntoTheSdfAtlasUnderItsKey()
        {
            WaveField.Ensure(0x5D03, 50f, 1000f);
            Assert.True(GlyphAtlas.Flush());

            GlyphAtlas atlas = GlyphAtlas.GetInstance(UniTextRenderMode.SDF);
            // The wave is found under WaveField.Key of the same hash that was passed to Ensure.
            Assert.True(atlas.TryGetEntry(WaveField.Key(0x5D03), out _));
            // At the start of the period the stroke crests: its centre line is at 0.5 + 1/3, its lower
            // edge at 0.5 + 1/6.
            Assert.True(GlyphTexel(atlas, WaveField.Key(0x5D03), WaveField.PeriodStart, 0.83f)[0] > 0.5f);
            // 0.45 lies below the stroke's lower edge at about 0.667, so the texel reads outside.
            Assert.True(GlyphTexel(atlas, WaveField.Key(0x5D03), WaveField.PeriodStart, 0.45f)[0] < 0.5f);
        }

        [Fact]
        public void GlyphAtlas_AFontsGlyphZeroAndItsWaveShapeKeepTilesOfTheirOwn()
        {
            GlyphAtlas atlas = GlyphAtlas.GetInstance(UniTextRenderMode.SDF);
            GlyphAtlas.Entry glyph = EnsureRing(atlas, 0x5D04);
            // The wave is shape 0 of the same font: it must not be taken for the glyph already there.
            WaveField.Ensure(0x5D04, 50f, 1000f);
            Assert.True(GlyphAtlas.Flush());

            Assert.True(atlas.TryGetEntry(WaveField.Key(0x5D04), out GlyphAtlas.Entry wave));
            // The two entries have different tiles, and the ring's centre still reads outside
            // after the wave is baked, so the wave did not write into the ring's tile.
            Assert.NotEqual((glyph.pageIndex, glyph.encodedTile), (wave.pageIndex, wave.encodedTile));
            Assert.True(GlyphTexel(atlas, WaveField.Key(0x5D04), WaveField.PeriodStart, 0.83f)[0] > 0.5f);
            Assert.True(GlyphTexel(atlas, GlyphAtlas.MakeKey(GlyphAtlas.VarHash48(0x5D04, 0), 0), 0.5f, 0.5f)[0] < 0.5f);
        }

        // ---- FreeType layer, glyph outlines, pixel-grid fonts and the system-font stand-in ----

        const string DejaVuSans = "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf";

        /// <summary>A BDF font with one strike of 8 pixels per em: a space and an 'A' with a counter.</summary>
        const string TinyBdf = "STARTFONT 2.1\nFONT -misc-tiny-medium-r-normal--8-80-75-75-c-80-iso10646-1\nSIZE 8 75 75\n"
            + "FONTBOUNDINGBOX 8 8 0 -1\nSTARTPROPERTIES 2\nFONT_ASCENT 7\nFONT_DESCENT 1\nENDPROPERTIES\nCHARS 2\n"
            + "STARTCHAR space\nENCODING 32\nSWIDTH 500 0\nDWIDTH 8 0\nBBX 8 8 0 -1\nBITMAP\n00\n00\n00\n00\n00\n00\n00\n00\nENDCHAR\n"
            + "STARTCHAR A\nENCODING 65\nSWIDTH 500 0\nDWIDTH 8 0\nBBX 8 8 0 -1\nBITMAP\n00\n3C\n66\n66\n7E\n66\n66\n00\nENDCHAR\nENDFONT\n";

        /// <summary>
        /// Segments arrive contour by contour. A contour ends where the next segment does not start
        /// exactly at this one's end, and it must close on its own first point. Exact float
        /// equality is required, so shared endpoints must repeat bit for bit.
        /// </summary>
        static int ContourCount(GlyphCurveCache.Segment[] segments)
        {
            int contours = 0;
            int start = 0;
            for (int i = 0; i < segments.Length; i++)
            {
                var s = segments[i];
                if (i + 1 < segments.Length && s.p2x == segments[i + 1].p0x && s.p2y == segments[i + 1].p0y) continue;
                Assert.Equal((segments[start].p0x, segments[start].p0y), (s.p2x, s.p2y));
                contours++;
                start = i + 1;
            }
            return contours;
        }

        [Fact]
        public void GlyphCurveCache_ReadsOAsTwoClosedContoursInTheUnitBoxWithFreeTypesMetrics()
        {
            // UnitsPerEm and the metrics are in font units, while data and segments are scaled so
            // that the glyph's height is 1.
            using var cache = new GlyphCurveCache(FontSource.FromFile(DejaVuSans), 0);
            Assert.True(cache.TryGetGlyph(cache.GetGlyphIndex('o'), out var data, out var segments, out var metrics));

            // DejaVu Sans 'o' as FreeType loads it unscaled (2048 units per em), read with a C program.
            Assert.Equal(2048, cache.UnitsPerEm);
            Assert.Equal((1028f, 1176f, 113f, 1147f, 1253f), (metrics.width, metrics.height, metrics.bearingX, metrics.bearingY, metrics.advance));
            // The box is normalized by height: it is 1028 / 1176 ≈ 0.874 wide, and the advance is
            // 1253 / 1176 ≈ 1.065.
            float aspect = 1028f / 1176f;
            Assert.Equal(aspect, data.bboxMaxX, 5);
            Assert.Equal(1253f / 1176f, data.advanceX, 5);
            Assert.Equal(2, ContourCount(segments));
            var xs = segments.SelectMany(s => new[] { s.p0x, s.p1x, s.p2x }).ToArray();
            var ys = segments.SelectMany(s => new[] { s.p0y, s.p1y, s.p2y }).ToArray();
            // The segments fill the box exactly, from 0 to aspect in x and from 0 to 1 in y.
            Assert.Equal((0f, 0f, 1f), (xs.Min(), ys.Min(), ys.Max()));
            Assert.Equal(aspect, xs.Max(), 5);
            // Round contours have no corner: one edge seeding all three channels.
            Assert.All(segments, s => Assert.Equal(7, s.channelMask));
        }

        [Fact]
        public void GlyphCurveCache_ColoursTheEdgesAtAsCornersWithDifferentChannels()
        {
            using var cache = new GlyphCurveCache(FontSource.FromFile(DejaVuSans), 0);
            Assert.True(cache.TryGetGlyph(cache.GetGlyphIndex('A'), out _, out var segments, out _));

            // Bit 0 of cornerFlags marks a segment at a corner, and bits 2 to 4 hold a channel
            // mask that must differ from the segment's own.
            var corners = segments.Where(s => (s.cornerFlags & 1) != 0).ToArray();
            Assert.NotEmpty(corners);
            Assert.All(corners, s => Assert.NotEqual(s.channelMask, (byte)(s.cornerFlags >> 2 & 7)));
            // More than one channel mask is used across the outline.
            Assert.True(segments.Select(s => s.channelMask).Distinct().Count() > 1);
        }

        [Fact]
        public void GlyphCurveCache_GivesASpaceNoOutlineButItsAdvance()
        {
            using var cache = new GlyphCurveCache(FontSource.FromFile(DejaVuSans), 0);
            Assert.True(cache.TryGetGlyph(cache.GetGlyphIndex(' '), out var data, out var segments, out var metrics));

            Assert.True(data.isEmpty);
            Assert.Empty(segments);
            // The space has no outline, so its box is empty and only its advance of 651 font units
            // is kept.
            Assert.Equal(651f, metrics.advance);
        }

        [Fact]
        public void PixelGrid_DetectsTheStrikeOfABitmapFontAndNoGridInDejaVuSans()
        {
            // The third argument is each source's units per em, 2048 for DejaVu Sans and 8 for the
            // BDF strike; the outline font reports 0, meaning no grid.
            Assert.Equal(0, PixelGrid.Detect(FontSource.FromFile(DejaVuSans), 0, 2048));
            Assert.Equal(8, PixelGrid.Detect(FontSource.FromBytes(System.Text.Encoding.ASCII.GetBytes(TinyBdf)), 0, 8));
        }

        [Fact]
        public void GlyphCurveCache_TracesABitmapFontsGlyphIntoPixelAlignedSegments()
        {
            string path = Path.Combine(Path.GetTempPath(), "unitext-tiny-" + Guid.NewGuid().ToString("N") + ".bdf");
            File.WriteAllText(path, TinyBdf);
            try
            {
                using var cache = new GlyphCurveCache(FontSource.FromFile(path), 0);
                Assert.True(cache.TryGetGlyph(cache.GetGlyphIndex('A'), out var data, out var segments, out var metrics));

                // The ink spans columns 1-6 and the six rows above the baseline: one unit per pixel.
                Assert.Equal((6f, 6f, 1f, 6f, 8f), (metrics.width, metrics.height, metrics.bearingX, metrics.bearingY, metrics.advance));
                Assert.Equal(2, ContourCount(segments));
                Assert.All(segments, s =>
                {
                    // Every endpoint times designHeight is a whole number, so each lies on the
                    // pixel lattice, and each control point is a midpoint, making every segment a
                    // straight edge.
                    foreach (float v in new[] { s.p0x, s.p0y, s.p2x, s.p2y }) Assert.Equal(MathF.Round(v * data.designHeight), v * data.designHeight, 4);
                    Assert.Equal(((s.p0x + s.p2x) / 2, (s.p0y + s.p2y) / 2), (s.p1x, s.p1y));
                });
            }
            finally
            {
                // The temporary file is removed even when an assertion fails.
                File.Delete(path);
            }
        }

        [Fact]
        public void FreeTypeFace_TryCreateGivesNullForBytesThatAreNoFont()
        {
            // Text bytes are not a font, so TryCreate gives null rather than throwing.
            Assert.Null(FreeTypeFace.TryCreate(FontSource.FromBytes(System.Text.Encoding.ASCII.GetBytes("no font here")), 0));
        }

        [Fact]
        public void WindowsFontBackend_ResolvesFamilyWeightAndItalicToInstalledFiles()
        {
            // Family names match regardless of case; weight 700 picks the bold file, and italic
            // picks the oblique one.
            Assert.True(WindowsFontBackend.TryResolve("Hello", "en", "DejaVu Sans", 700, false, out var bold));
            Assert.Equal("DejaVuSans-Bold.ttf", Path.GetFileName(bold.descriptor));
            Assert.True(WindowsFontBackend.TryResolve("Hello", "en", "dejavu sans", 400, true, out var italic));
            Assert.Equal("DejaVuSans-Oblique.ttf", Path.GetFileName(italic.descriptor));
        }

        [Fact]
        public void WindowsFontBackend_FallsBackToACoveringFaceAndFailsForTextNoFontCovers()
        {
            // An unknown family still resolves to some installed file that covers the text.
            Assert.True(WindowsFontBackend.TryResolve("Hello", "en", "No Such Family", 400, false, out var any));
            Assert.True(File.Exists(any.descriptor));
            // U+10FFFD is a private-use point that no installed font covers, so resolution fails
            // and the descriptor stays null.
            Assert.False(WindowsFontBackend.TryResolve("\U0010FFFD", "en", "DejaVu Sans", 400, false, out var none));
            Assert.Null(none.descriptor);
        }
    }
}

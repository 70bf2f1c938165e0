using System;

namespace BelraLix
{
    // The analysis of the shown code points, one paragraph (up to and with a bidi paragraph separator) at a time: bidi
    // levels, scripts, line break opportunities, grapheme cluster and word boundaries. A paragraph the pass before had
    // too (the same code points in the same direction) takes its analysis from the cache.
    public sealed partial class TextProcessor
    {
        private readonly ParagraphCache<AnalysisPayload> analyses = new ParagraphCache<AnalysisPayload>();

        private void Analyze(int[] cps, int count, int direction)
        {
            var provider = UnicodeData.Provider;
            analyses.BeginPass(buffers.paragraphs.Capacity);
            for (int start = 0, end = 1; end <= count; end++)
            {
                if (end < count && provider.GetBidiClass(cps[end - 1]) != BidiClass.ParagraphSeparator) continue;
                int length = end - start;
                ulong hash = ParagraphHash(cps.AsSpan(start, length), direction);
                AnalysisPayload analysis = analyses.Peek(hash, length) ? analyses.Reuse(hash) : AnalyzeParagraph(cps, start, length, direction, hash);
                Array.Copy(analysis.levels, 0, buffers.levels.data, start, length);
                Array.Copy(analysis.scripts, 0, buffers.scripts.data, start, length);
                Array.Copy(analysis.breaks, 0, buffers.breaks.data, start, length + 1);
                Array.Copy(analysis.graphemes, 0, buffers.graphemes.data, start, length + 1);
                Array.Copy(analysis.words, 0, buffers.words.data, start, length + 1);
                if (start > 0)
                {
                    // A paragraph ends in a mandatory break and a boundary, but CR LF stays together (GB3, WB3, LB5).
                    bool crlf = cps[start - 1] == '\r' && cps[start] == '\n';
                    buffers.breaks.data[start] = crlf ? LineBreakType.None : LineBreakType.Mandatory;
                    buffers.graphemes.data[start] = buffers.words.data[start] = !crlf;
                }
                PooledBuffer.Add(ref buffers.paragraphs, new BidiParagraph(start, end - 1, analysis.baseLevel));
                start = end;
            }
            analyses.EndPass();
        }

        private unsafe AnalysisPayload AnalyzeParagraph(int[] cps, int start, int length, int direction, ulong hash)
        {
            var analysis = new AnalysisPayload
            {
                levels = ArrayPool<byte>.Rent(length), scripts = ArrayPool<UnicodeScript>.Rent(length),
                breaks = ArrayPool<LineBreakType>.Rent(length + 1), graphemes = ArrayPool<bool>.Rent(length + 1), words = ArrayPool<bool>.Rent(length + 1),
            };
            UnicodeTables* tables = UnicodeData.Provider.Tables;
            BidiScratch s = BidiScratch.Get(length);
            int paragraphCount;
            fixed (int* c = &cps[start]) fixed (byte* classes = s.bidiClasses) fixed (byte* original = s.originalClasses)
            fixed (int* toPdi = s.isolateToPdi) fixed (int* toIsolate = s.pdiToIsolate) fixed (int* stack = s.isolateStack)
            fixed (BidiLevelRun* levelRuns = s.levelRuns) fixed (int* runIndex = s.runIndexByPosition) fixed (int* indices = s.sequenceIndices)
            fixed (BidiIsoSeq* sequences = s.sequences) fixed (BidiBracketPair* pairs = s.bracketPairs)
            fixed (byte* levels = analysis.levels) fixed (BidiParagraph* paragraphs = s.paragraphsOut)
            fixed (LineBreakType* breaks = analysis.breaks) fixed (bool* graphemes = analysis.graphemes) fixed (bool* words = analysis.words)
            {
                UniTextBidiBurst.Resolve(c, length, direction, tables, classes, original, toPdi, toIsolate, stack,
                    levelRuns, runIndex, indices, sequences, pairs, levels, paragraphs, &paragraphCount);
                UniTextLineBreakBurst.Resolve(c, length, tables, (byte*)breaks);
                UniTextGraphemeBurst.Resolve(c, length, tables, graphemes);
                UniTextWordBurst.Resolve(c, length, tables, words);
            }
            analysis.baseLevel = s.paragraphsOut[0].baseLevel;
            new ScriptAnalyzer(UnicodeData.Provider).Analyze(cps.AsSpan(start, length), analysis.scripts);
            analyses.Add(hash, length, analysis);
            return analysis;
        }

        /// <summary>
        /// The grapheme cluster (or word) boundaries of code points no pass analysed, such as a field's source: slot i
        /// is true where one is before i, the first and the last slot always.
        /// </summary>
        internal static unsafe bool[] Boundaries(int[] cps, bool words)
        {
            var boundaries = new bool[cps.Length + 1];
            fixed (int* c = cps) fixed (bool* b = boundaries)
            {
                if (words) UniTextWordBurst.Resolve(c, cps.Length, UnicodeData.Provider.Tables, b);
                else UniTextGraphemeBurst.Resolve(c, cps.Length, UnicodeData.Provider.Tables, b);
            }
            return boundaries;
        }

        // FNV-1a over the code points and the direction.
        private static ulong ParagraphHash(ReadOnlySpan<int> cps, int direction)
        {
            ulong hash = 14695981039346656037UL ^ (uint)direction;
            foreach (int cp in cps) hash = (hash ^ (uint)cp) * 1099511628211UL;
            return hash;
        }
    }
}

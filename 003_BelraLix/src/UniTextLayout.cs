/*
 * Caches per-paragraph results across layout passes, keyed by hash and checked by code-point
 * count. entries holds the last finished pass, and nextEntries collects the one in progress. Each
 * pass must run BeginPass, then Peek plus Reuse or Add per paragraph, then EndPass. EndPass
 * returns the pooled payloads that were not reused and swaps the two buffers.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace BelraLix
{
    internal sealed class ParagraphCache<T> where T : struct, IParagraphPayload
    {
        /// <summary>
        /// Maps a hash to its slot in entries and is rebuilt by BeginPass; with duplicate hashes,
        /// TryAdd keeps the first slot.
        /// </summary>
        private readonly Dictionary<ulong, int> index = new();
        private PooledBuffer<Entry> entries;
        private PooledBuffer<Entry> nextEntries;

        public void BeginPass(int paragraphCount)
        {
            // Owned entries left over from a pass that never reached EndPass are released here.
            // Aliases are skipped because entries still owns their payload.
            for (int i = 0; i < nextEntries.count; i++)
                if (!nextEntries.data[i].alias)
                    nextEntries.data[i].payload.Return();
            nextEntries.count = 0;
            index.Clear();
            for (int i = 0; i < entries.count; i++)
            {
                entries.data[i].reused = false;
                index.TryAdd(entries.data[i].hash, i);
            }
            PooledBuffer.EnsureCapacity(ref nextEntries, paragraphCount);
        }

        public bool Peek(ulong hash, int cpCount)
        {
            // A matching hash with a different count is treated as a miss.
            return index.TryGetValue(hash, out int i) && entries.data[i].cpCount == cpCount;
        }

        public T Reuse(ulong hash)
        {
            // Throws if the hash is absent, so call Peek first. Only the first reuse in a pass
            // copies the entry forward.
            ref Entry entry = ref entries.data[index[hash]];
            if (!entry.reused)
            {
                entry.reused = true;
                PooledBuffer.Add(ref nextEntries, new Entry
                {
                    hash = hash,
                    cpCount = entry.cpCount,
                    alias = true,
                    payload = entry.payload
                });
            }
            return entry.payload;
        }

        public void Add(ulong hash, int cpCount, T payload)
        {
            PooledBuffer.Add(ref nextEntries, new Entry { hash = hash, cpCount = cpCount, payload = payload });
        }

        public void EndPass()
        {
            for (int i = 0; i < entries.count; i++)
                if (!entries.data[i].reused)
                    entries.data[i].payload.Return();
            (entries, nextEntries) = (nextEntries, entries);
            nextEntries.count = 0;
            index.Clear();
        }

        public void Clear()
        {
            for (int i = 0; i < entries.count; i++)
                entries.data[i].payload.Return();
            for (int i = 0; i < nextEntries.count; i++)
                if (!nextEntries.data[i].alias)
                    nextEntries.data[i].payload.Return();
            PooledBuffer.Return(ref entries);
            PooledBuffer.Return(ref nextEntries);
            index.Clear();
        }

        private struct Entry
        {
            public ulong hash;
            public int cpCount;
            public bool reused;
            /// <summary>
            /// This is true only for copies made by Reuse, which share their payload with entries.
            /// </summary>
            public bool alias;
            public T payload;
        }
    }

    internal struct ShapePayload : IParagraphPayload
    {
        public ShapedRun[] runs;
        public int runCount;
        public ShapedGlyph[] glyphs;
        public int glyphCount;

        public void Localize(int cpStart)
        {
            // Makes offsets relative to the paragraph; with cpStart 120, cluster 125 becomes 5.
            for (int i = 0; i < glyphCount; i++)
                glyphs[i].cluster -= cpStart;
            for (int i = 0; i < runCount; i++)
                runs[i].range = new TextRange(runs[i].range.start - cpStart, runs[i].range.length);
        }

        public void Return()
        {
            if (runs != null) ArrayPool<ShapedRun>.Return(runs);
            if (glyphs != null) ArrayPool<ShapedGlyph>.Return(glyphs);
        }
    }

    internal struct AnalysisPayload : IParagraphPayload
    {
        public byte baseLevel;
        public byte[] levels;
        public UnicodeScript[] scripts;
        public LineBreakType[] breaks;
        public bool[] graphemes;
        public bool[] words;

        public void Return()
        {
            if (levels != null) ArrayPool<byte>.Return(levels);
            if (scripts != null) ArrayPool<UnicodeScript>.Return(scripts);
            if (breaks != null) ArrayPool<LineBreakType>.Return(breaks);
            if (graphemes != null) ArrayPool<bool>.Return(graphemes);
            if (words != null) ArrayPool<bool>.Return(words);
        }
    }
}

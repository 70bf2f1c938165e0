using System;
using System.Collections.Generic;

namespace BelraLix
{
    /// <summary>
    /// Everything a text's pass produces and its modifiers read: the shown code points with their
    /// bidi paragraphs, levels, scripts, break opportunities and grapheme and word boundaries, the shaped runs and glyphs, the
    /// laid-out blocks, frames and lines, the positioned glyphs, and the values the modifiers keep
    /// per code point under their attribute keys.
    /// </summary>
    public sealed partial class UniTextBuffers : IDisposable
    {
        public PooledBuffer<int> codepoints;
        internal PooledBuffer<BidiParagraph> paragraphs;
        public PooledBuffer<byte> levels;
        internal PooledBuffer<UnicodeScript> scripts;
        internal PooledBuffer<LineBreakType> breaks;
        /// <summary>Per code point and past the last, whether a grapheme cluster (a word) starts there.</summary>
        internal PooledBuffer<bool> graphemes;
        internal PooledBuffer<bool> words;
        internal PooledBuffer<ShapedRun> runs;
        internal PooledBuffer<ShapedGlyph> shapedGlyphs;
        /// <summary>The font feature setting (<see cref="FontFeatureRegistry"/>) per code point, 0 for none.</summary>
        public PooledBuffer<int> fontFeatures;
        public NativeBuffer<TextLine> lines;
        public NativeBuffer<LayoutFrame> layoutFrames;
        public PooledBuffer<LayoutBlock> layoutBlocks;
        public PooledBuffer<PositionedGlyph> positionedGlyphs;
        /// <summary>Per code point, why it is hidden (<see cref="HiddenClusterBits"/>), 0 when shown.</summary>
        public NativeBuffer<byte> hiddenClusters;
        /// <summary>The base font size the text was last laid out at, in pixels.</summary>
        public float shapingFontSize;

        private readonly Dictionary<string, object> attributeData = new Dictionary<string, object>(StringComparer.Ordinal);
        private readonly List<Action<int>> resets = new List<Action<int>>();
        private readonly Dictionary<string, AttributeChannel> channels = new Dictionary<string, AttributeChannel>(StringComparer.Ordinal);

        public bool HasLineGeometry => lines.count > 0;

        /// <summary>The values kept under the key, or null when no modifier made them.</summary>
        public T GetAttributeData<T>(string key) where T : class =>
            attributeData.TryGetValue(key, out object data) ? data as T : null;

        /// <summary>The values kept under the key, made on first use; per-code-point arrays are reset every pass.</summary>
        public T GetOrCreateAttributeData<T>(string key) where T : class, new()
        {
            if (attributeData.TryGetValue(key, out object data)) return (T)data;
            var created = new T();
            attributeData.Add(key, created);
            if (created is IResettableAttribute resettable) resets.Add(resettable.Reset);
            return created;
        }

        /// <summary>The channel shared under the key, made by create for its first user; null when create makes none.</summary>
        internal AttributeChannel JoinChannel(UniText owner, string key, Func<AttributeChannel> create)
        {
            if (!channels.TryGetValue(key, out AttributeChannel channel))
            {
                channel = create();
                if (channel == null) return null;
                channels.Add(key, channel);
            }
            channel.Join(owner, key);
            return channel;
        }

        internal void LeaveChannel(string key)
        {
            if (channels.TryGetValue(key, out AttributeChannel channel) && channel.Leave()) channels.Remove(key);
        }

        /// <summary>Starts a pass over count code points: every per-code-point value back to default, every channel told.</summary>
        internal void BeginCycle(int count)
        {
            foreach (Action<int> reset in resets) reset(count);
            PooledBuffer.EnsureCapacity(ref fontFeatures, count);
            fontFeatures.count = count;
            fontFeatures.data.AsSpan(0, count).Clear();
            foreach (AttributeChannel channel in channels.Values) channel.BeginCycle();
        }

        /// <summary>The font feature setting over the range; a later setting replaces an earlier one.</summary>
        public void AddFontFeatures(TextRange range, int featureSet)
        {
            int end = Math.Min(range.End, fontFeatures.count);
            for (int i = Math.Max(0, range.start); i < end; i++) fontFeatures.data[i] = featureSet;
        }

        /// <summary>The first line that starts at or after the code point, the line count when none does.</summary>
        public int FirstLineAtOrAfter(int codepoint)
        {
            int low = 0, high = lines.count;
            while (low < high)
            {
                int middle = (low + high) >> 1;
                if (lines[middle].range.start < codepoint) low = middle + 1;
                else high = middle;
            }
            return low;
        }

        public void Dispose()
        {
            PooledBuffer.Return(ref codepoints);
            PooledBuffer.Return(ref paragraphs);
            PooledBuffer.Return(ref levels);
            PooledBuffer.Return(ref scripts);
            PooledBuffer.Return(ref breaks);
            PooledBuffer.Return(ref graphemes);
            PooledBuffer.Return(ref words);
            PooledBuffer.Return(ref runs);
            PooledBuffer.Return(ref shapedGlyphs);
            PooledBuffer.Return(ref fontFeatures);
            PooledBuffer.Return(ref layoutBlocks);
            PooledBuffer.Return(ref positionedGlyphs);
            lines.Dispose();
            layoutFrames.Dispose();
            hiddenClusters.Dispose();
        }
    }

    /// <summary>Per-code-point values a text resets to default at the start of every pass.</summary>
    internal interface IResettableAttribute
    {
        void Reset(int count);
    }
}

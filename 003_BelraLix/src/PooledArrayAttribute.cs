using System;

namespace BelraLix
{
    /// <summary>
    /// A value per shown code point (or a list the modifiers append to), in a pooled buffer the
    /// text sizes to its code points at the start of every pass, all values default.
    /// </summary>
    public sealed class PooledArrayAttribute<T> : IResettableAttribute
    {
        public PooledBuffer<T> buffer;

        public int Count => buffer.count;

        public ref T this[int index] => ref buffer[index];

        public void Add(T value) => PooledBuffer.Add(ref buffer, value);

        /// <summary>Sets the value over the range, clipped to the buffer.</summary>
        public void FillRange(TextRange range, T value)
        {
            int start = Math.Max(0, range.start), end = Math.Min(buffer.count, range.End);
            if (end > start) buffer.data.AsSpan(start, end - start).Fill(value);
        }

        /// <summary>Every value back to default; the count stays.</summary>
        public void ClearAll()
        {
            if (buffer.data != null) Array.Clear(buffer.data, 0, buffer.count);
        }

        /// <summary>One default value per code point.</summary>
        void IResettableAttribute.Reset(int count)
        {
            PooledBuffer.EnsureCapacity(ref buffer, count);
            buffer.count = count;
            buffer.data.AsSpan(0, count).Clear();
        }

        internal void Return() => PooledBuffer.Return(ref buffer);
    }
}

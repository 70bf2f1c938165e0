using Unity.Burst;
using UnityEngine;
using System.Runtime.CompilerServices;

namespace BelraLix
{
    /// <summary>
    /// Minimal pooled list with direct backing-array access.
    /// </summary>
    public sealed class PooledList<T>
    {
        public PooledBuffer<T> buffer;

        public PooledList() {}

        public PooledList(int capacity)
        {
            // Capacity 0 leaves data null; otherwise it rounds up, e.g. 10 becomes 16.
            buffer.Rent<T>(capacity);
        }

        public int Count
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => buffer.count;
        }

        public int Capacity
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => buffer.Capacity;
        }

        /// <summary>
        /// Indexes the whole array, not just Count.
        /// </summary>
        public ref T this[int i]
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => ref buffer.data[i];
        }
    }
}

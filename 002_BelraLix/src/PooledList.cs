using Unity.Burst;
using UnityEngine;
using System.Runtime.CompilerServices;
using System;
using System.Collections.Generic;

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

    /// <summary>
    /// Runtime methods attached to <see cref="PooledList{T}"/>.
    /// </summary>
    public static class PooledList
    {
        /// <summary>
        /// Appends an item to the list.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Add<T>(this PooledList<T> list, T item) =>
            PooledBuffer.Add(ref list.buffer, item);

        /// <summary>
        /// Clears all elements, making the list empty without changing its capacity.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Clear<T>(this PooledList<T> list) =>
            PooledBuffer.Clear(ref list.buffer);

        /// <summary>
        /// Makes the list empty without changing its capacity or element references.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void FakeClear<T>(this PooledList<T> list) =>
            list.buffer.count = 0;

        /// <summary>
        /// Clears all elements and makes the list empty, keeping its capacity.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ClearAll<T>(this PooledList<T> list) =>
            PooledBuffer.ClearAll(ref list.buffer);

        /// <summary>
        /// Releases the list and returns it to <see cref="ArrayPool"/>.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Return<T>(this PooledList<T> list) =>
            PooledBuffer.Return(ref list.buffer);

        /// <summary>
        /// Ensures total capacity rather than the distance from the current count.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void EnsureCapacity<T>(this PooledList<T> list, int required) =>
            PooledBuffer.EnsureCapacity(ref list.buffer, required);

        /// <summary>
        /// Ensures that at least the required number of elements exist.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void EnsureCount<T>(this PooledList<T> list, int required) =>
            PooledBuffer.EnsureCount(ref list.buffer, required);

        /// <summary>
        /// Removes a contiguous range and preserves the order of the remaining elements.
        /// </summary>
        public static void RemoveRange<T>(this PooledList<T> list, int index, int removeCount) =>
            PooledBuffer.RemoveRange(ref list.buffer, index, removeCount);

        /// <summary>
        /// Removes an element and preserves the order of the remaining elements.
        /// </summary>
        public static void RemoveAt<T>(this PooledList<T> list, int index) =>
            PooledBuffer.RemoveAt(ref list.buffer, index);

        /// <summary>
        /// Inserts an element and preserves the order of the existing elements.
        /// </summary>
        public static void Insert<T>(this PooledList<T> list, int index, T item) =>
            PooledBuffer.Insert(ref list.buffer, index, item);

        /// <summary>
        /// Sorts elements with the supplied comparison.
        /// </summary>
        public static void Sort<T>(this PooledList<T> list, Comparison<T> comparison) =>
            PooledBuffer.Sort(ref list.buffer, comparison);

        /// <summary>
        /// Sorts a contiguous range with the supplied comparer.
        /// </summary>
        public static void Sort<T>(
            this PooledList<T> list,
            int index,
            int length,
            IComparer<T> comparer)
        {
            // Index, length and comparer are passed through unchanged.
            PooledBuffer.Sort(ref list.buffer, index, length, comparer);
        }

        /// <summary>
        /// Returns the first index whose element is ==, falling back to Equals.
        /// </summary>
        public static int IndexOf<T>(this PooledList<T> list, T item)
        {
            // The array can be longer than count and may keep stale references past it (FakeClear
            // leaves them), so only the first count slots are searched.
            var data = list.buffer.data;

            // Count is read once, so the list must not change while it is being searched.
            for (int i = 0, count = list.buffer.count; i < count; i++)
                if (ValueEquality<T>.Same(data[i], item))
                    return i;

            // An empty list (count 0) also returns -1.
            return -1;
        }

        /// <summary>
        /// Returns true when the item is present.
        /// </summary>
        public static bool Contains<T>(this PooledList<T> list, T item) =>
            IndexOf(list, item) >= 0;

        /// <summary>
        /// Removes the first matching item and preserves the order of the remaining elements.
        /// </summary>
        public static bool Remove<T>(this PooledList<T> list, T item)
        {
            // Only the first match is removed; later duplicates stay in the list.
            int index = IndexOf(list, item);

            if (index < 0)
                return false;

            // Later elements shift down one slot to keep their order, so the cost grows with the
            // number of elements after index.
            PooledBuffer.RemoveAt(ref list.buffer, index);
            return true;
        }

        /// <summary>
        /// Copies the active elements into a new array.
        /// </summary>
        public static T[] ToArray<T>(this PooledList<T> list) =>
            PooledBuffer.AsSpan(in list.buffer).ToArray();

        /// <summary>
        /// Returns a non-allocating enumerator over the active elements.
        /// </summary>
        public static Span<T>.Enumerator GetEnumerator<T>(this PooledList<T> list) =>
            PooledBuffer.AsSpan(in list.buffer).GetEnumerator();
    }
}

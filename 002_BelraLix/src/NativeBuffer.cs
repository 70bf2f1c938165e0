/*
 * Extension methods that give NativeBuffer<T> list-like behaviour over memory from NativeArena.
 * count is the number of live elements and capacity the allocated length. Growth goes through
 * GrowTo, which allocates a power-of-two capacity of at least 16, copies the live elements and
 * releases the old block. Spans and NativeArray views point straight into that storage, so they
 * stop being valid once the buffer grows or is disposed.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;

namespace BelraLix
{
    public static class NativeBuffer
    {
        /// <summary>
        /// Defining this symbol, or building in the editor, keeps the index and count checks below;
        /// otherwise calls to them are removed.
        /// </summary>
        const string ChecksDefine = "DEVELOPMENT_BUILD";

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static unsafe Span<T> AsSpan<T>(this in NativeBuffer<T> buffer) where T : unmanaged =>
            new Span<T>(buffer.data, buffer.count);
        /// <summary>
        /// Covers the whole capacity, and elements past count hold whatever was last left there.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static unsafe Span<T> Storage<T>(this in NativeBuffer<T> buffer) where T : unmanaged =>
            new Span<T>(buffer.data, buffer.capacity);
        /// <summary>
        /// Resets the struct to default, so a second Dispose sees null data and does nothing.
        /// </summary>
        public static unsafe void Dispose<T>(this ref NativeBuffer<T> buffer) where T : unmanaged
        {
            if (buffer.data != null)
                NativeArena.Release(buffer.data);
            buffer = default;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Clear<T>(this ref NativeBuffer<T> buffer) where T : unmanaged => buffer.count = 0;
        public static unsafe void ClearAll<T>(this ref NativeBuffer<T> buffer) where T : unmanaged
        {
            if (buffer.capacity > 0)
                UnsafeUtility.MemClear(buffer.data, (long)buffer.capacity * sizeof(T));
            buffer.count = 0;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void EnsureCapacity<T>(this ref NativeBuffer<T> buffer, int required) where T : unmanaged
        {
            if (required < 0) PooledBuffer.ThrowNegative(nameof(required), required);
            if (buffer.capacity < required) GrowTo(ref buffer, required);
        }
        /// <summary>
        /// Reallocates only an already allocated buffer to a larger capacity. count is set to keep
        /// during GrowTo so only the first keep elements are copied, then restored; elements from
        /// keep up to count are not copied.
        /// </summary>
        public static unsafe void Grow<T>(this ref NativeBuffer<T> buffer, int capacity, int keep)
            where T : unmanaged
        {
            if (buffer.data == null || capacity <= buffer.capacity) return;
            int count = buffer.count;
            buffer.count = keep;
            GrowTo(ref buffer, capacity);
            buffer.count = count;
        }
        public static unsafe void GrowCleared<T>(this ref NativeBuffer<T> buffer, int capacity,
            int keep) where T : unmanaged
        {
            buffer.Grow(capacity, keep);
            // Zeroes everything from keep to the new capacity; an unallocated buffer stays
            // untouched because Grow did nothing.
            if (buffer.data != null && buffer.capacity > keep)
                UnsafeUtility.MemClear(buffer.data + keep,
                    (long)(buffer.capacity - keep) * sizeof(T));
        }
        /// <summary>
        /// Allocates and zeroes storage only for a buffer that has none yet, returns true when it
        /// did, and leaves count unchanged.
        /// </summary>
        public static unsafe bool EnsureCleared<T>(this ref NativeBuffer<T> buffer,
            int capacity) where T : unmanaged
        {
            if (buffer.data != null || capacity <= 0) return false;
            GrowTo(ref buffer, capacity);
            UnsafeUtility.MemClear(buffer.data, (long)buffer.capacity * sizeof(T));
            return true;
        }
        /// <summary>
        /// Raises count to required but never lowers it; the new elements are not initialized.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void EnsureCount<T>(this ref NativeBuffer<T> buffer, int required)
            where T : unmanaged
        {
            buffer.EnsureCapacity(required);
            if (buffer.count < required) buffer.count = required;
        }
        /// <summary>
        /// Sets count exactly; elements exposed by growing are not initialized.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void SetCount<T>(this ref NativeBuffer<T> buffer, int value) where T : unmanaged
        {
            buffer.EnsureCapacity(value);
            buffer.count = value;
        }
        /// <summary>
        /// Writes value into each of the count live elements, not the spare capacity.
        /// </summary>
        public static unsafe void Fill<T>(this ref NativeBuffer<T> buffer, T value) where T : unmanaged
        {
            if (buffer.count > 0)
                UnsafeUtility.MemCpyReplicate(buffer.data, &value, sizeof(T), buffer.count);
        }
        public static unsafe void CopyFrom<T>(this ref NativeBuffer<T> buffer,
            in NativeBuffer<T> source) where T : unmanaged
        {
            buffer.SetCount(source.count);
            if (buffer.count > 0)
                UnsafeUtility.MemCpy(buffer.data, source.data,
                    (long)buffer.count * sizeof(T));
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static unsafe void Add<T>(this ref NativeBuffer<T> buffer, in T item)
            where T : unmanaged
        {
            if (buffer.count < buffer.capacity)
                buffer.data[buffer.count++] = item;
            else
                AddGrowing(ref buffer, item);
        }
        public static unsafe void AddRange<T>(this ref NativeBuffer<T> buffer,
            ReadOnlySpan<T> items) where T : unmanaged
        {
            // checked turns an overflowing total into an OverflowException. When growing, GrowTo
            // copies items straight into the new block, which saves a second copy.
            int required = checked(buffer.count + items.Length);

            if (buffer.capacity < required)
                GrowTo(ref buffer, required, items);
            else
            {
                items.CopyTo(new Span<T>(buffer.data + buffer.count, items.Length));
                buffer.count = required;
            }
        }
        public static unsafe void RemoveAt<T>(this ref NativeBuffer<T> buffer, int index)
            where T : unmanaged
        {
            // The unsigned compare rejects negative and too-large indexes together, and these are
            // ignored rather than thrown.
            if ((uint)index >= (uint)buffer.count)
                return;

            int last = --buffer.count;

            // Shifts later elements down by one to keep order; removing the last element needs no
            // move.
            if (index < last)
                UnsafeUtility.MemMove(buffer.data + index,
                    buffer.data + index + 1,
                    (long)(last - index) * sizeof(T));
        }
        public static unsafe void Insert<T>(this ref NativeBuffer<T> buffer, int index,
            in T item) where T : unmanaged
        {
            int count = buffer.count;
            if ((uint)index > (uint)count)
                throw new ArgumentOutOfRangeException(nameof(index));
            // Copied first because item may refer into this buffer's storage, which GrowTo
            // releases.
            T value = item;
            if (buffer.capacity < count + 1) GrowTo(ref buffer, checked(count + 1));
            if (index < count)
                UnsafeUtility.MemMove(buffer.data + index + 1, buffer.data + index,
                    (long)(count - index) * sizeof(T));
            buffer.data[index] = value;
            buffer.count = count + 1;
        }
        public static unsafe NativeArray<T> AsNativeArray<T>(this ref NativeBuffer<T> buffer)
            where T : unmanaged
        {
            // Allocates the minimum 16-element storage so the view never wraps a null pointer.
            if (buffer.data == null) GrowTo(ref buffer, 1);
            return View(buffer.data, buffer.count);
        }
        /// <summary>
        /// Allocator.None means the NativeArray does not own the memory, so it must not outlive the
        /// buffer's current storage.
        /// </summary>
        public static unsafe NativeArray<T> View<T>(T* data, int length)
            where T : unmanaged =>
            NativeArrayUnsafeUtility.ConvertExistingDataToNativeArray<T>(data,
                length, Allocator.None);
        /// <summary>
        /// Only drops the view; the memory still belongs to the buffer.
        /// </summary>
        public static void ReleaseNativeArray<T>(ref NativeArray<T> view)
            where T : unmanaged => view = default;
        /// <summary>
        /// The slow path is kept out of line so the inlined fast path of Add stays small.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static unsafe void AddGrowing<T>(ref NativeBuffer<T> buffer, T item)
            where T : unmanaged
        {
            GrowTo(ref buffer, checked(buffer.count + 1));
            buffer.data[buffer.count++] = item;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        static unsafe void GrowTo<T>(ref NativeBuffer<T> buffer, int required,
            ReadOnlySpan<T> appended = default) where T : unmanaged
        {
            int count = buffer.count;
            // Doubles from 16 until it fits, so required 17 gives 32 and 100 gives 128; 32 ints
            // are 128 bytes, one arena block of shift 7.
            long capacity = 16;
            while (capacity < required)
                capacity <<= 1;
            capacity = Math.Min(capacity, int.MaxValue);
            T* data = (T*)NativeArena.Allocate(capacity * sizeof(T));

            if (count > 0)
                UnsafeUtility.MemCpy(data, buffer.data, (long)count * sizeof(T));
            // appended is empty for plain growth; AddRange passes its items so they land after the
            // copied elements.
            appended.CopyTo(new Span<T>(data + count, appended.Length));

            if (buffer.data != null)
                NativeArena.Release(buffer.data);

            buffer.data = data;
            buffer.capacity = (int)capacity;
            buffer.count = count + appended.Length;
        }
        [Conditional("UNITY_EDITOR"), Conditional(ChecksDefine)]
        internal static void CheckIndex(int index, int capacity)
        {
            if ((uint)index >= (uint)capacity)
                throw new IndexOutOfRangeException(
                    $"Index {index} is outside the native buffer's capacity {capacity}.");
        }
        /// <summary>
        /// Unlike CheckIndex, this allows a count equal to capacity.
        /// </summary>
        [Conditional("UNITY_EDITOR"), Conditional(ChecksDefine)]
        static void CheckCount(int count, int capacity)
        {
            if ((uint)count > (uint)capacity)
                throw new InvalidOperationException(
                    $"Count {count} is outside the native buffer's capacity {capacity}.");
        }
    }
}

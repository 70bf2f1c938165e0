using Unity.Collections.LowLevel.Unsafe;
using System;
using System.Runtime.CompilerServices;

namespace BelraLix
{
    /// <summary>
    /// Resizable array storage backed by <see cref="ArrayPool{T}"/>. A plain storage struct whose lifetime is
    /// owned by its holder; arrays are rented on growth and returned to the pool when replaced.
    /// </summary>

    public struct PooledBuffer<T>
    {
        /// <summary>
        /// Copies of this struct share one array, so returning from more than one copy puts the
        /// same array in the pool twice. Null data is the empty state.
        /// </summary>
        public T[] data;
        /// <summary>
        /// Number of populated elements. Capacity is the rented length, rounded up to a pool bucket
        /// size.
        /// </summary>
        public int count;

        public int Capacity
        {
            [MethodImpl (MethodImplOptions.AggressiveInlining)]
            get => data?.Length ?? 0;
        }

        public ref T this[int i]
        {
            [MethodImpl (MethodImplOptions.AggressiveInlining)]
            get => ref data[i];
        }
    }

    public static class PooledBuffer
    {
        /// <summary>Exposes the populated prefix as a span. The buffer remains the sole owner of the array.</summary>
        [MethodImpl (MethodImplOptions.AggressiveInlining)]
        public static Span<T> AsSpan<T>(this in PooledBuffer<T> buffer) =>
            new(buffer.data, 0, buffer.count);

        /// <summary>
        /// Replaces storage with a pooled array of at least <paramref name="capacity"/> elements and resets the count.
        /// Null is the empty representation; existing storage is returned to the pool.
        /// </summary>
        public static void Rent<T>(this ref PooledBuffer<T> buffer, int capacity)
        {
            if (capacity < 0) ThrowNegative(nameof(capacity), capacity);

            // Capacity 0 leaves data null. A rented array may be longer than requested (5 gives
            // 8), and value-type arrays may hold earlier contents.
            var rented = capacity > 0 ? ArrayPool<T>.Rent(capacity) : null;
            var previous = buffer.data;
            buffer.data = rented;
            buffer.count = 0;
            // The old array is returned only after data points at the new one.
            if (previous is { Length: > 0 }) ArrayPool<T>.Return(previous);
        }

        /// <summary>
        /// Returns owned storage to the pool and drops the reference to it. Safe to call repeatedly.
        /// </summary>
        [MethodImpl (MethodImplOptions.AggressiveInlining)]
        public static void Return<T>(this ref PooledBuffer<T> buffer)
        {
            var data = buffer.data;
            if (data is { Length: > 0 })
            {
                ArrayPool<T>.Return(data);
                buffer.data = null;
            }
            // count is reset even when there was no storage.
            buffer.count = 0;
        }

        /// <summary>
        /// Preserves the first <paramref name="count"/> elements while growing or shrinking storage. The old array
        /// is returned to the pool; any larger tail is uninitialized until the caller writes to it.
        /// </summary>
        public static void Grow<T>(this ref PooledBuffer<T> buffer, int newCapacity, int count)
        {
            if (newCapacity < 0) ThrowNegative(nameof(newCapacity), newCapacity);
            if (count < 0) ThrowNegative(nameof(count), count);

            var old = buffer.data;
            // Grow never allocates for a buffer without storage; data stays null.
            if (old == null) return;
            // Preserve the logical prefix even across an intentional capacity shrink.
            if (count < buffer.count || count > old.Length || count > newCapacity)
                throw new ArgumentOutOfRangeException(nameof(count), count, null);

            // count only sets how many elements are copied, and buffer.count is left as it was.
            // Example: Grow(6, 3) on a 16-slot array rents 8 and copies 3.
            var rented = newCapacity > 0 ? ArrayPool<T>.Rent(newCapacity) : null;
            if (count > 0) Array.Copy(old, rented, count);
            buffer.data = rented;
            // The old array is read before it is returned, because returning clears it for
            // reference-holding types.
            ArrayPool<T>.Return(old);
        }

        /// <summary>Like <see cref="Grow{T}"/>, but clears the previously unused tail for lookup/scratch users.</summary>
        public static void GrowCleared<T>(this ref PooledBuffer<T> buffer, int newCapacity, int count)
        {
            buffer.Grow(newCapacity, count);
            // Clears up to the rented length, which can exceed newCapacity.
            if (buffer.data != null) Array.Clear(buffer.data, count, buffer.data.Length - count);
        }

        /// <summary>Allocates and clears only the first use of a lazily-created lookup buffer.</summary>
        public static bool EnsureCleared<T>(this ref PooledBuffer<T> buffer, int capacity)
        {
            if (capacity < 0) ThrowNegative(nameof(capacity), capacity);
            // Existing storage is left as it is and never cleared again.
            if (buffer.data != null || capacity == 0) return false;

            buffer.Rent(capacity);
            // Cleared in full because a pooled value-type array can hold a previous user's data.
            Array.Clear(buffer.data, 0, buffer.data.Length);
            return true;
        }

        /// <summary>O(1) logical clear for buffers whose stale slots are always unreachable or fully overwritten.</summary>
        [MethodImpl (MethodImplOptions.AggressiveInlining)]
        public static void FakeClear<T>(this ref PooledBuffer<T> buffer) => buffer.count = 0;

        /// <summary>Zeroes the populated element range and resets the logical count.</summary>
        [MethodImpl (MethodImplOptions.AggressiveInlining)]
        public static void Clear<T>(this ref PooledBuffer<T> buffer)
        {
            if (buffer.count > 0)
            {
                // Elements past count are left as they are.
                Array.Clear(buffer.data, 0, buffer.count);
                buffer.count = 0;
            }
        }

        /// <summary>Clears every allocated slot, including historical retaining capacity (for lookup tables).</summary>
        [MethodImpl (MethodImplOptions.AggressiveInlining)]
        public static void ClearAll<T>(this ref PooledBuffer<T> buffer)
        {
            var data = buffer.data;
            if (data is { Length: > 0 })
                Array.Clear(data, 0, data.Length);

            buffer.count = 0;
        }

        /// <summary>Ensures room for at least required elements without clearing or changing the logical count.</summary>
        [MethodImpl (MethodImplOptions.AggressiveInlining)]
        public static void EnsureCapacity<T>(this ref PooledBuffer<T> buffer, int required)
        {
            if (required < 0) ThrowNegative(nameof(required), required);
            if (buffer.Capacity < required) GrowTo(ref buffer, required);
        }

        /// <summary>
        /// Ensures capacity and raises the logical length to at least <paramref name="required"/> without clearing
        /// existing populated storage.
        /// </summary>
        [MethodImpl (MethodImplOptions.AggressiveInlining)]
        public static void EnsureCount<T>(this ref PooledBuffer<T> buffer, int required)
        {
            if (required < 0) ThrowNegative(nameof(required), required);
            if (buffer.Capacity < required) GrowTo(ref buffer, required);
            // Elements between the old count and required are not initialized.
            if (buffer.count < required) buffer.count = required;
        }

        /// <summary>Sets the logical length, reusing or replacing capacity without clearing retained prefix data.</summary>
        [MethodImpl (MethodImplOptions.AggressiveInlining)]
        public static void SetCount<T>(this ref PooledBuffer<T> buffer, int n)
        {
            if (n < 0) ThrowNegative(nameof(n), n);
            // GrowTo copies only the old count elements, so raising n exposes whatever the array
            // holds beyond them. Shrinking leaves the tail uncleared, so references there stay
            // reachable.
            if (buffer.Capacity < n) GrowTo(ref buffer, n);
            buffer.count = n;
        }

        /// <summary>Appends one element, growing geometrically (2x) on overflow.</summary>
        [MethodImpl (MethodImplOptions.AggressiveInlining)]
        public static void Add<T>(this ref PooledBuffer<T> buffer, T item)
        {
            // checked throws OverflowException instead of wrapping past int.MaxValue.
            if (buffer.count >= buffer.Capacity) GrowTo(ref buffer, checked(buffer.count + 1));
            buffer.data[buffer.count++] = item;
        }

        public static void AddRange<T>(this ref PooledBuffer<T> buffer, ReadOnlySpan<T> items)
        {
            var oldCount = buffer.count;
            var required = checked(oldCount + items.Length);
            if (buffer.Capacity < required)
            {
                // Old elements and items are copied straight into the new array. Items may point
                // into the old array, which is returned only afterwards.
                InsertIntoNewStorage(ref buffer, oldCount, items, GrownCapacity(buffer.Capacity, required));
                return;
            }

            items.CopyTo(buffer.data.AsSpan(oldCount, items.Length));
            buffer.count = required;
        }

        public static void InsertRange<T>(this ref PooledBuffer<T> buffer, int index, ReadOnlySpan<T> items)
        {
            var count = buffer.count;
            if ((uint)index > (uint)count) throw new ArgumentOutOfRangeException(nameof(index));

            var required = checked(count + items.Length);
            var capacity = buffer.Capacity;
            // Items that view this buffer's array would be shifted before being read. Inserting
            // data[1..3] of [a,b,c] at 0 would yield [b,a,...] instead of [b,c,...], so such
            // inserts go through fresh storage of the same capacity.
            if (capacity < required || items.Overlaps(buffer.data))
            {
                InsertIntoNewStorage(ref buffer, index, items, capacity < required ? GrownCapacity(capacity, required) : capacity);
                return;
            }

            if (index < count)
                Array.Copy(buffer.data, index, buffer.data, index + items.Length, count - index);
            items.CopyTo(buffer.data.AsSpan(index, items.Length));
            buffer.count = required;
        }

        /// <summary>
        /// Removes <paramref name="removeCount"/> elements starting at <paramref name="index"/> in one linear shift
        /// (O(count)), avoiding the O(count * removeCount) cost of repeated single removals. A no-op when
        /// <paramref name="removeCount"/> is not positive or <paramref name="index"/> is out of range. The vacated
        /// tail is cleared so reference-holding element types never retain stale references.
        /// </summary>
        public static void RemoveRange<T>(this ref PooledBuffer<T> buffer, int index, int removeCount)
        {
            var count = buffer.count;
            if (removeCount <= 0 || index < 0 || index >= count) return;
            // Clamped to the end: with count 5, RemoveRange(3, 10) removes 2.
            if (removeCount > count - index) removeCount = count - index;

            count -= removeCount;
            buffer.count = count;
            if (index < count)
                Array.Copy(buffer.data, index + removeCount, buffer.data, index, count - index);
            Array.Clear(buffer.data, count, removeCount);
        }

        /// <summary>Removes at <paramref name="index"/> in O(n), preserving the order of remaining elements.</summary>
        public static void RemoveAt<T>(this ref PooledBuffer<T> buffer, int index)
        {
            // Out-of-range indexes are ignored here, whereas Insert throws.
            if ((uint)index >= (uint)buffer.count) return;
            var lastIndex = --buffer.count;
            if (index < lastIndex)
                Array.Copy(buffer.data, index + 1, buffer.data, index, lastIndex - index);
            // Clears the vacated slot so no reference is retained there.
            buffer.data[lastIndex] = default;
        }

        public static void Insert<T>(this ref PooledBuffer<T> buffer, int index, T item)
        {
            var count = buffer.count;
            if (index < 0 || index > count) throw new ArgumentOutOfRangeException(nameof(index));
            if (buffer.Capacity < count + 1) GrowTo(ref buffer, checked(count + 1));
            if (index < count)
                Array.Copy(buffer.data, index, buffer.data, index + 1, count - index);
            buffer.data[index] = item;
            buffer.count = count + 1;
        }

        /// <summary>
        /// Removes at <paramref name="index"/> in O(1) by swapping the last element into the slot (reorders).
        /// Suited to unordered collections.
        /// </summary>
        public static void SwapRemoveAt<T>(this ref PooledBuffer<T> buffer, int index)
        {
            if ((uint)index >= (uint)buffer.count) return;
            var lastIndex = --buffer.count;
            var data = buffer.data;
            if (index < lastIndex) data[index] = data[lastIndex];
            data[lastIndex] = default;
        }

        /// <summary>
        /// Sorts the populated prefix with the given comparison.
        /// </summary>
        public static void Sort<T>(this ref PooledBuffer<T> buffer, Comparison<T> comparison)
        {
            if (comparison == null) throw new ArgumentNullException(nameof(comparison));
            ArraySorting.Sort(buffer.data, 0, buffer.count, new ComparisonComparer<T>(comparison));
        }

        /// <summary>
        /// Sorts a subrange of the storage. Passing null selects
        /// <see cref="System.Collections.Generic.Comparer{T}.Default"/>.
        /// </summary>
        public static void Sort<T>(this ref PooledBuffer<T> buffer, int index, int length, System.Collections.Generic.IComparer<T> comparer)
        {
            // Returns before touching data, so lengths below 2 also work on an empty buffer.
            if (length < 2) return; // Nothing (or one) to order.
            // Bounds are checked against the array length, not count, so the range may include
            // unpopulated slots.
            if (index < 0 || index > buffer.data.Length - length)
                throw new System.ArgumentOutOfRangeException(nameof(index));
            ArraySorting.Sort(buffer.data, index, length, comparer ?? System.Collections.Generic.Comparer<T>.Default);
        }

        /// <summary>
        /// Kept out of line so the aggressively inlined callers stay small.
        /// </summary>
        [MethodImpl (MethodImplOptions.NoInlining)]
        static void GrowTo<T>(ref PooledBuffer<T> buffer, int required)
        {
            var old = buffer.data;
            var oldCapacity = old != null ? old.Length : 0;
            var grown = ArrayPool<T>.Rent(GrownCapacity(oldCapacity, required));
            if (oldCapacity > 0)
            {
                // Only the populated prefix is copied.
                Array.Copy(old, grown, buffer.count);
                ArrayPool<T>.Return(old);
            }
            buffer.data = grown;
        }

        /// <summary>
        /// First capacity is at least 4; subsequent growth at least doubles to amortize allocation cost.
        /// </summary>
        static int GrownCapacity(int capacity, int required)
        {
            // Examples: 0 and 1 give 4; 8 and 9 give 16; 8 and 20 give 20, which Rent rounds to
            // 32.
            if (capacity == 0) return Math.Max(required, 4);
            return Math.Max(required, capacity * 2);
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        static void InsertIntoNewStorage<T>(ref PooledBuffer<T> buffer, int index, ReadOnlySpan<T> items, int capacity)
        {
            var old = buffer.data;
            var count = buffer.count;
            var grown = ArrayPool<T>.Rent(capacity);

            // old is read only when count > 0, so a null old array is never touched.
            if (index > 0) Array.Copy(old, grown, index);
            items.CopyTo(grown.AsSpan(index, items.Length));
            if (index < count)
                Array.Copy(old, index, grown, index + items.Length, count - index);

            buffer.data = grown;
            buffer.count = count + items.Length;
            // Returned after every read of old, because returning clears reference-holding arrays.
            if (old is { Length: > 0 }) ArrayPool<T>.Return(old);
        }

        internal static void ThrowNegative(string parameterName, int value) =>
            throw new ArgumentOutOfRangeException(parameterName, value, null);
    }
}

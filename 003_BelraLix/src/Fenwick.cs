/*
 * Keeps a Fenwick tree over a value array so that prefix sums, the total and searches by prefix
 * sum cost logarithmic time, with the arithmetic supplied by a stateless math struct for int or
 * double. Set keeps the tree and total current. SetRaw, InsertRaw and RemoveRaw change only the
 * value array, so Rebuild must run before Prefix, Find or Total reflect them. The tree is 1-based
 * and the values are 0-based, so value i sits in tree slot i + 1.
 */
using System;

namespace BelraLix
{
    internal readonly struct IntFenwickMath : IFenwickMath<int>
    {
        public int Add(int a, int b) { return a + b; }

        public int Subtract(int a, int b) { return a - b; }

        public bool Less(int a, int b) { return a < b; }
    }

    internal readonly struct DoubleFenwickMath : IFenwickMath<double>
    {
        public double Add(double a, double b) { return a + b; }

        public double Subtract(double a, double b) { return a - b; }

        public bool Less(double a, double b) { return a < b; }
    }

    internal sealed class Fenwick<T, TMath>
        where T :
        struct, IEquatable<T>
        where TMath : struct, IFenwickMath<T>
    {
        private static readonly TMath math;

        private T[] tree = Array.Empty<T>();
        private T[] values = Array.Empty<T>();
        private int count;
        private int rawCount;
        private T total;

        public T Total { get { return total; } }

        public T this[int index] { get { return values[index]; } }

        /// <summary>
        /// Builds the tree in one linear pass over the first newCount values: each slot adds its
        /// own value, then pushes its sum to its parent i + lowbit(i). For values 3, 1, 2 this
        /// gives tree[1]=3, tree[2]=4, tree[3]=2 and a total of 6.
        /// </summary>
        public void Rebuild(int newCount)
        {
            count = newCount;
            rawCount = newCount;
            if (tree.Length < count + 1)
            {
                tree = new T[Math.Max(count + 1, tree.Length * 2)];
            }
            // Slots are accumulated into, so a reused array must be cleared of the previous
            // build's sums.
            Array.Clear(tree, 0, count + 1);

            total = default(T);
            for (int i = 1; i <= count; i++)
            {
                T value = values[i - 1];
                total = math.Add(total, value);
                tree[i] = math.Add(tree[i], value);
                int parent = i + (i & -i);
                if (parent <= count)
                {
                    tree[parent] = math.Add(tree[parent], tree[i]);
                }
            }
        }

        public void EnsureValueCapacity(int required)
        {
            if (values.Length < required)
            {
                Array.Resize(ref values, Math.Max(required, values.Length * 2));
            }
        }

        /// <summary>
        /// Adds the difference to total and to every tree slot covering the index; an unchanged
        /// value returns before the walk.
        /// </summary>
        public void Set(int index, T value)
        {
            if (values[index].Equals(value))
            {
                return;
            }

            T delta = math.Subtract(value, values[index]);
            values[index] = value;
            total = math.Add(total, delta);
            for (int i = index + 1; i <= count; i += i & -i)
            {
                tree[i] = math.Add(tree[i], delta);
            }
        }

        // SetRaw writes without touching the aggregate.
        public void SetRaw(int index, T value)
        {
            values[index] = value;
        }

        /// <summary>
        /// Shifts the tail right to open insertCount slots at index. The opened slots still hold
        /// the old values until SetRaw overwrites them.
        /// </summary>
        public void InsertRaw(int index, int insertCount)
        {
            EnsureValueCapacity(rawCount + insertCount);
            Array.Copy(values, index, values, index + insertCount, rawCount - index);
            rawCount += insertCount;
        }

        public void RemoveRaw(int index, int removeCount)
        {
            Array.Copy(values, index + removeCount, values, index, rawCount - index - removeCount);
            rawCount -= removeCount;
        }

        /// <summary>
        /// n is a count of values, so Prefix(0) is the default and Prefix(count) equals Total.
        /// </summary>
        public T Prefix(int n)
        {
            T sum = default;
            for (int i = n; i > 0; i -= i & -i)
            {
                sum = math.Add(sum, tree[i]);
            }
            return sum;
        }

        // Returns the smallest 0-based index whose prefix sum exceeds target, saturating at the
        // count.
        public int Find(T target)
        {
            // Any target at or above the total, including every target when the tree is empty,
            // saturates to count.
            if (!math.Less(target, total))
            {
                return count;
            }

            int index = 0;
            T remaining = target;
            // Descends by powers of two and takes each slot that fits within the remaining target.
            // For values 3, 1, 2 and target 4, step 2 takes tree[2]=4 and leaves 0, then step 1
            // rejects tree[3]=2, giving 2.
            for (int bit = HighestBit(count); bit > 0; bit >>= 1)
            {
                int next = index + bit;
                if (next <= count && !math.Less(remaining, tree[next]))
                {
                    index = next;
                    remaining = math.Subtract(remaining, tree[next]);
                }
            }
            return index;
        }

        private static int HighestBit(int n)
        {
            int high = 1;
            while (high <= n)
            {
                high <<= 1;
            }
            return high >> 1;
        }
    }
}

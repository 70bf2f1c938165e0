using System;

namespace BelraLix
{
    /// <summary>
    /// What a run of segments amounts to: the width of its first line, the width from its
    /// last break to the end, the widest line inside, and whether it ends any line at all.
    /// Exact because the laid-out width is additive across a break.
    /// </summary>
    struct LineWidthSummary
    {
        /// <summary>
        /// default(LineWidthSummary) is the identity of Join while widths are not negative. Padding
        /// leaves and the empty prefix in LineStart rely on that.
        /// </summary>
        internal double first;
        internal double last;
        internal double max;
        internal bool hasBreak;

        internal static LineWidthSummary Segment(double width, bool endsLine)
        {
            return new LineWidthSummary
            {
                first = width,
                last = endsLine ? 0d : width,
                max = width,
                hasBreak = endsLine,
            };
        }

        /// <summary>
        /// Order matters: left is the earlier run, and the line straddling the join is left.last +
        /// right.first. Example: left first 2, last 3 with a break, and right 4 with no break, join
        /// to first 2, last 7 and max at least 7.
        /// </summary>
        internal static LineWidthSummary Join(in LineWidthSummary left, in LineWidthSummary right)
        {
            return new LineWidthSummary
            {
                first = left.hasBreak ? left.first : left.first + right.first,
                last = right.hasBreak ? right.last : left.last + right.last,
                max = Math.Max(Math.Max(left.max, right.max), left.last + right.first),
                hasBreak = left.hasBreak || right.hasBreak,
            };
        }
    }

    /// <summary>
    /// Segment-tree bookkeeping for the widest laid-out line. One leaf per segment,
    /// padded with empty summaries.
    /// </summary>
    internal sealed class LineWidthIndex
    {
        int leafCount;
        int rawCount;

        LineWidthSummary[] values = Array.Empty<LineWidthSummary>();
        /// <summary>
        /// Heap from slot 1: the children of n are 2n and 2n + 1, and leaf i sits at leafCount + i.
        /// </summary>
        LineWidthSummary[] tree = Array.Empty<LineWidthSummary>();

        internal double Max
        {
            get { return tree.Length == 0 ? 0d : tree[1].max; }
        }

        internal double this[int index]
        {
            get { return values[index].max; }
        }

        internal LineWidthSummary Summary(int index)
        {
            return values[index];
        }

        internal void EnsureValueCapacity(int required)
        {
            if (values.Length >= required) return;
            Array.Resize(ref values, Math.Max(required, values.Length * 2));
        }

        /// <summary>
        /// Raw edits touch values only. The tree stays stale until Rebuild.
        /// </summary>
        internal void SetRaw(int index, LineWidthSummary value)
        {
            values[index] = value;
        }

        internal void Set(int index, LineWidthSummary value)
        {
            values[index] = value;
            // This needs a tree built by Rebuild, with index below leafCount, and refreshes only
            // one root path.
            int node = leafCount + index;
            tree[node] = value;
            while ((node >>= 1) > 0)
            {
                tree[node] = LineWidthSummary.Join(tree[node * 2], tree[node * 2 + 1]);
            }
        }

        internal void InsertRaw(int index, int count)
        {
            // Opens a gap of count slots at index that keeps old values until SetRaw fills it.
            EnsureValueCapacity(rawCount + count);
            Array.Copy(values, index, values, index + count, rawCount - index);
            rawCount += count;
        }

        internal void RemoveRaw(int index, int count)
        {
            Array.Copy(values, index + count, values, index, rawCount - index - count);
            rawCount -= count;
        }

        internal void Rebuild(int count)
        {
            rawCount = count;
            // Example: count 5 gives 8 leaves in a 16-slot tree, with leaves 13 to 15 cleared.
            // Count 0 leaves one cleared leaf, so Max is 0. The tree array never shrinks.
            leafCount = 1;
            while (leafCount < count) leafCount <<= 1;
            if (tree.Length < leafCount * 2) tree = new LineWidthSummary[leafCount * 2];
            Array.Copy(values, 0, tree, leafCount, count);
            Array.Clear(tree, leafCount + count, leafCount - count);
            for (int node = leafCount - 1; node > 0; node--)
            {
                tree[node] = LineWidthSummary.Join(tree[node * 2], tree[node * 2 + 1]);
            }
        }

        /// <summary>Width already laid out on the line where the segment at <paramref name="index"/> starts.</summary>
        internal double LineStart(int index)
        {
            var sum = default(LineWidthSummary);
            // Walking up, each right child joins its left sibling ahead of the running sum, so sum
            // covers segments 0 to index - 1 in order. Its last is the width since the latest
            // break, and 0 for index 0.
            for (int node = leafCount + index; node > 1; node >>= 1)
            {
                if ((node & 1) != 0) sum = LineWidthSummary.Join(tree[node - 1], sum);
            }
            return sum.last;
        }
    }
}

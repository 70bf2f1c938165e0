/*
 * Keeps pooled values in the rows of one shared GPU data texture, with a reference count for each
 * row, and uploads them through GpuRowTexture. The untyped RowTable does the row bookkeeping:
 * allocation, reuse of free rows, idle reclamation after a grace period, tail shrinking and the
 * capacity handed to the texture. It shares one lock object, Sync, with RowTable<T>. RowTable<T>
 * keeps a typed value for each row in a parallel buffer and packs it into RGBAFloat texels when
 * the texture bakes that row. Flushes are driven from Canvas.willRenderCanvases and from the
 * CoreLoop rendering and maintenance lists.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Rendering;

namespace BelraLix
{
    // A shared data texture whose texel rows hold pooled values. Rows are reference-counted,
    // idle rows are reclaimed after a grace period, and the texture grows to fit the rows in use.
    internal sealed class RowTable
    {
        /// <summary>
        /// Maintenance runs only on frames that are a multiple of this value, and RowTable&lt;T&gt;
        /// also uses it as the idle grace period.
        /// </summary>
        public const int MaintenanceInterval = 300;

        private readonly string name;
        private readonly int initialCapacity;
        private readonly GpuRowTexture.RowWriter bake;
        private readonly GpuRowTexture.RowWriter writeRow;
        private readonly GpuRowTexture storage;
        /// <summary>
        /// Zero means the texture size must be worked out again: Flush then cannot take the
        /// already-delivered shortcut, and RequiredCapacity starts again from initialCapacity.
        /// </summary>
        private int capacity;

        /// <summary>
        /// Records every delegate hooked to Canvas.willRenderCanvases so that RebindFlushes can
        /// hook them again.
        /// </summary>
        static readonly List<Canvas.WillRenderCanvases> flushes = new List<Canvas.WillRenderCanvases>();
        internal static void BindFlush(Canvas.WillRenderCanvases flush) { flushes.Add(flush); Canvas.willRenderCanvases += flush; }
        /// <summary>
        /// Before a scene loads, each recorded flush is removed and then added again, so it ends up
        /// subscribed once rather than twice.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void RebindFlushes()
        {
            for (int i = 0; i < flushes.Count; i++) { Canvas.willRenderCanvases -= flushes[i]; Canvas.willRenderCanvases += flushes[i]; }
        }

        /// <summary>
        /// Row state is encoded in the count: -1 means the row is free, 0 means it is allocated but
        /// idle, and a positive value means it is referenced.
        /// </summary>
        private readonly List<int> refCounts = new List<int>();
        /// <summary>
        /// The frame at which a sweep first saw the row idle, or -1 if no sweep has seen it idle
        /// yet.
        /// </summary>
        private readonly List<int> idleFrame = new List<int>();
        /// <summary>
        /// Holds the indices of free rows. They are pushed from the highest index down, so the
        /// lowest free row is popped first.
        /// </summary>
        private readonly Stack<int> freeSlots = new Stack<int>();
        /// <summary>
        /// Starts at -1 so that the first call to BeginMaintenance is never treated as a repeat of
        /// the same frame.
        /// </summary>
        private int lastMaintenanceFrame = -1;

        /// <summary>
        /// Every mutation and every flush takes this lock, and RowTable&lt;T&gt; takes it too, so
        /// that its value buffer stays in step with the counts.
        /// </summary>
        public object Sync { get; } = new object();

        public RowTable(in Layout layout, int initialCapacity, GpuRowTexture.RowWriter bake)
        {
            if (initialCapacity <= 0)
                throw new ArgumentOutOfRangeException(nameof(initialCapacity), initialCapacity,
                    $"{layout.Name}: storage needs at least one row.");

            name = layout.Name;
            this.initialCapacity = initialCapacity;
            this.bake = bake ?? throw new ArgumentNullException(nameof(bake));
            // Converting the method group once means each flush passes the same delegate instead
            // of a new one.
            writeRow = WriteRow;
            storage = new GpuRowTexture(layout.Name, layout.Width, layout.Format, layout.Linear,
                layout.Filter, layout.TextureId, layout.RowCountId);

            // Registration with the render loop must happen on the main thread, so a constructor
            // running on another thread posts it there.
            if (MainThread.IsCurrent)
                Bind();
            else
                MainThread.Post(Bind);
        }

        // Every allocated row, referenced or idle.
        public int Count => refCounts.Count;
        /// <summary>
        /// The unsigned cast rejects negative indices and indices past the end with a single
        /// comparison.
        /// </summary>
        public bool IsAllocated(int row) => (uint)row < (uint)refCounts.Count && refCounts[row] >= 0;
        public bool IsReferenced(int row) => (uint)row < (uint)refCounts.Count && refCounts[row] > 0;
        public int References(int row) => refCounts[row];

        // Returns true when the row was appended, false when a free row was reused.
        public bool Allocate(int references, out int row)
        {
            // A reused row gets its idle stamp cleared and is marked dirty, so the texture row is
            // baked again with the new owner's value.
            if (freeSlots.Count > 0)
            {
                row = freeSlots.Pop();
                refCounts[row] = references;
                idleFrame[row] = -1;
                Touch(row);
                return false;
            }

            // The new row's index equals the old count, and RowTable<T> relies on this to append
            // its value at the same index.
            row = refCounts.Count;
            refCounts.Add(references);
            idleFrame.Add(-1);
            Touch(row);
            return true;
        }

        // Allocates consecutive rows; the first carries the references, the rest one each.
        public int AllocateSpan(int span, int references)
        {
            if (span < 1)
                throw new ArgumentOutOfRangeException(nameof(span), span, name + ": a span holds a row at least.");

            // Looks for the first run of free rows long enough for the span. For example, with
            // counts [1,-1,-1,2,-1] and a span of 3, the run at 1–2 breaks at row 3, so start
            // becomes 4. If the free run reaches the end of the list, the missing rows are
            // appended after it.
            int start = refCounts.Count;
            int run = 0;
            for (int row = 0; row < refCounts.Count && run < span; row++)
            {
                if (refCounts[row] >= 0)
                    run = 0;
                else if (run++ == 0)
                    start = row;
            }

            // If no free run was found at all, the span goes on fresh rows at the end.
            if (run == 0)
                start = refCounts.Count;

            while (refCounts.Count < start + span)
            {
                refCounts.Add(-1);
                idleFrame.Add(-1);
            }

            for (int row = start; row < start + span; row++)
            {
                // Only the first row of the span carries the caller's references; each of the
                // other rows holds one reference of its own.
                refCounts[row] = row == start ? references : 1;
                idleFrame[row] = -1;
                Touch(row);
            }

            // The free stack is rebuilt because the span may have taken rows that were still on
            // it.
            freeSlots.Clear();
            for (int row = refCounts.Count - 1; row >= 0; row--)
                if (refCounts[row] < 0)
                    freeSlots.Push(row);

            return start;
        }

        public void Touch(int row) => storage.Touch(row);

        public void Retain(int row)
        {
            if (!IsAllocated(row))
                throw new ArgumentOutOfRangeException(nameof(row), row, name + ": the row is not allocated.");

            refCounts[row]++;
        }

        // Returns true when the last reference was released.
        public bool Release(int row)
        {
            if (!IsAllocated(row))
                throw new ArgumentOutOfRangeException(nameof(row), row, name + ": the row is not allocated.");
            // A count of 0 means the row is idle, so releasing it again is an error and not a
            // silent underflow to the free marker -1.
            if (refCounts[row] == 0)
                throw new InvalidOperationException($"{name}: row {row} has already been released.");

            if (--refCounts[row] != 0)
                return false;

            // Clears any idle stamp, so the grace period is counted from the next sweep and not
            // from an earlier idle spell.
            idleFrame[row] = -1;
            return true;
        }

        public void Reclaim(int row)
        {
            refCounts[row] = -1;
            idleFrame[row] = -1;
            freeSlots.Push(row);
        }

        /// <summary>
        /// Returns false when called again in the same frame, so several callers can share one
        /// tick. Otherwise it returns true only on frames that are multiples of
        /// MaintenanceInterval; for example, frame 600 runs maintenance and frame 601 does not.
        /// </summary>
        public bool BeginMaintenance(int frame)
        {
            if (lastMaintenanceFrame == frame)
                return false;

            lastMaintenanceFrame = frame;
            return frame % MaintenanceInterval == 0;
        }

        // Reclaims rows that have stayed unreferenced for at least the grace period.
        public void Sweep(int frame, int graceFrames, Action<int> forgetting)
        {
            if (graceFrames < 0)
                throw new ArgumentOutOfRangeException(nameof(graceFrames));

            lock (Sync)
            {
                for (int row = 0; row < refCounts.Count; row++)
                {
                    if (refCounts[row] == 0)
                    {
                        // The first sweep that sees a row idle only stamps it, and a later sweep
                        // reclaims it. With a grace of 300, a row stamped at frame 600 is
                        // reclaimed at the sweep on frame 900, even when the grace is 0.
                        if (idleFrame[row] < 0)
                            idleFrame[row] = frame;
                        else if (frame - idleFrame[row] >= graceFrames)
                        {
                            forgetting(row);
                            Reclaim(row);
                        }
                    }
                }
            }
        }

        // Reclaims every unreferenced row at once.
        public void SweepUnreferenced(Action<int> forgetting)
        {
            lock (Sync)
            {
                for (int row = 0; row < refCounts.Count; row++)
                {
                    if (refCounts[row] == 0)
                    {
                        forgetting(row);
                        Reclaim(row);
                    }
                }
            }
        }

        // Drops the free tail rows once the rows in use fit in a quarter of the capacity.
        public void TryShrink(Action<int> removingTail)
        {
            lock (Sync)
            {
                // Shrinking happens only after the texture has grown past its initial size.
                if (capacity <= initialCapacity)
                    return;

                int last = refCounts.Count - 1;
                while (last >= 0 && refCounts[last] < 0)
                    last--;

                // Example: with a capacity of 32, the tail is dropped only if the last used row is
                // at index 7 or lower, since 8 rows fit in 32/4.
                if (last + 1 > capacity / 4)
                    return;

                for (int row = refCounts.Count - 1; row > last; row--)
                {
                    removingTail(row);
                    refCounts.RemoveAt(row);
                    idleFrame.RemoveAt(row);
                }

                freeSlots.Clear();
                for (int row = last; row >= 0; row--)
                    if (refCounts[row] < 0)
                        freeSlots.Push(row);
                // Resetting capacity makes the next flush size the texture again, starting from
                // initialCapacity.
                capacity = 0;
            }
        }

        /// <summary>
        /// Skips the upload when the capacity is known and the texture has already been delivered;
        /// in every other case it flushes now and returns the storage's result.
        /// </summary>
        public bool Flush() => capacity != 0 && storage.IsDelivered || FlushStorage();

        public void DestroyTextures()
        {
            lock (Sync)
            {
                storage.Release();
                capacity = 0;
                lastMaintenanceFrame = -1;
            }
        }

        private void Bind() => CoreLoop.Rendering.Add(Service);

        private void Service()
        {
            // Runs each rendering tick, but uploads only while the storage reports that it has not
            // settled.
            if (!storage.IsSettled)
                FlushStorage();
        }

        private bool FlushStorage()
        {
            lock (Sync)
            {
                // The capacity is worked out under the same lock as the row count passed to
                // TryFlush, so the two values agree.
                capacity = RequiredCapacity();
                return storage.TryFlush(capacity, refCounts.Count, writeRow);
            }
        }

        private int RequiredCapacity()
        {
            int rows = refCounts.Count;
            // An existing capacity is kept while the rows fit. Otherwise the size doubles from the
            // larger of the initial size and the current capacity; for example, 8 rows of capacity
            // and 9 rows in use give 16.
            if (capacity != 0 && capacity >= rows)
                return capacity;

            int required = Math.Max(initialCapacity, capacity);
            while (required < rows)
                required *= 2;
            return required;
        }

        private void WriteRow(int row, Span<byte> destination)
        {
            // Idle rows still hold their values, so they are baked like referenced rows.
            if (refCounts[row] >= 0)
            {
                bake(row, destination);
                return;
            }

            // Free rows are uploaded as all-zero bytes.
            destination.Clear();
        }

        public readonly struct Layout
        {
            public Layout(string name, int width, TextureFormat format, bool linear, FilterMode filter,
                int textureId, int? rowCountId = null)
            {
                Name = name;
                Width = width;
                Format = format;
                Linear = linear;
                Filter = filter;
                TextureId = textureId;
                RowCountId = rowCountId;
            }

            public readonly string Name;
            public readonly int Width;
            public readonly TextureFormat Format;
            public readonly bool Linear;
            public readonly FilterMode Filter;
            public readonly int TextureId;
            public readonly int? RowCountId;
        }
    }

    // A row table whose rows hold values packed into RGBAFloat texels; writing an unchanged
    // value costs nothing.
    internal sealed class RowTable<T> where T : struct, IEquatable<T>
    {
        /// <summary>
        /// The untyped table owns the counts and the texture, while rows holds the typed value at
        /// the same index as each table row.
        /// </summary>
        private readonly RowTable table;
        private PooledBuffer<T> rows;
        private readonly Color[] pixels;
        private readonly RowPacker pack;

        public RowTable(in RowTable.Layout layout, RowPacker pack)
        {
            if (layout.Format != TextureFormat.RGBAFloat)
                throw new ArgumentException(layout.Name + ": packed rows hold RGBAFloat texels.", nameof(layout));

            this.pack = pack;
            // One texel buffer is shared by every bake. That is safe because baking runs inside
            // FlushStorage under the Sync lock.
            pixels = new Color[layout.Width];
            table = new RowTable(in layout, initialCapacity: 8, bake: Bake);

            if (MainThread.IsCurrent)
                Bind();
            else
                MainThread.Post(Bind);
        }

        public int Acquire()
        {
            lock (table.Sync)
            {
                int row;
                // An appended row gets a new default slot, and a reused row has its old value
                // reset to default.
                if (table.Allocate(references: 1, out row))
                    PooledBuffer.Add(ref rows, default(T));
                else
                    rows[row] = default;

                return row;
            }
        }

        public void Write(int row, in T value)
        {
            // -1 is the tables' InvalidRow, and writing to it or releasing it does nothing.
            if (row == -1)
                return;

            lock (table.Sync)
            {
                if (!table.IsReferenced(row))
                    throw new ArgumentOutOfRangeException(nameof(row), row, "The row has no writer.");
                // An unchanged value returns early, so the row is not marked dirty and not
                // uploaded again.
                if (rows[row].Equals(value))
                    return;

                rows[row] = value;
                table.Touch(row);
            }
        }

        public void Release(int row)
        {
            if (row == -1)
                return;

            lock (table.Sync)
            {
                table.Release(row);
            }
        }

        public T Read(int row)
        {
            lock (table.Sync)
            {
                // Only referenced rows can be read, so a row that has gone idle throws even though
                // its value is still stored.
                if (row < 0 || !table.IsReferenced(row))
                    throw new ArgumentOutOfRangeException(nameof(row), row, "The row has no writer.");

                return rows[row];
            }
        }

        public void MaintenanceTick(int frame)
        {
            if (!table.BeginMaintenance(frame))
                return;

            // With a grace equal to the interval, a released row is stamped at the next
            // maintenance sweep and reclaimed at the one after.
            Sweep(frame, RowTable.MaintenanceInterval);
            Flush();
        }

        public void Sweep(int frame, int graceFrames)
        {
            table.Sweep(frame, graceFrames, Forget);
        }

        public bool Flush() => table.Flush();

        public void DestroyTextures() => table.DestroyTextures();

        private void FlushForFrame() => Flush();

        /// <summary>
        /// Called under the Sync lock during a sweep, so the reclaimed slot holds no stale value
        /// when it is reused.
        /// </summary>
        private void Forget(int row) => rows[row] = default;
        private void Bake(int row, System.Span<byte> destination)
        {
            // The packer fills pixels, whose length is the layout width in texels.
            pack(in rows[row], pixels);
            // Color is four floats, so its raw bytes match RGBAFloat texels; this is why the
            // constructor rejects any other format.
            MemoryMarshal.AsBytes(pixels.AsSpan()).CopyTo(destination);
        }
        private void Bind()
        {
            // Registers the maintenance tick and the per-frame flush for this table.
            CoreLoop.Maintaining.Add(() => MaintenanceTick(CoreLoop.Frame));
            RowTable.BindFlush(FlushForFrame);
        }

        public delegate void RowPacker(in T value, Color[] pixels);
    }
}

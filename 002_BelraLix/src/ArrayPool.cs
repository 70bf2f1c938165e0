/*
 * Pools arrays in size classes of 4 << i elements, from 4 up to 65536, with one Storage per
 * element type created through ArrayPool<T>. A rent first takes the calling thread's single cached
 * array for that class, then pops from a lock-guarded shared bucket, and otherwise leaves
 * allocation to ArrayPool<T>. A return fills the thread's empty slot first and overflows to the
 * shared bucket. Each thread's LocalCache holds one slot per store and class, addressed by the
 * store's firstSlot plus the class index. Trim and Clear sweep every thread cache and bucket,
 * dropping what stayed idle for the retention window, or everything on Clear.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using Unity.Collections.LowLevel.Unsafe;

namespace BelraLix
{
    public static class ArrayPool
    {
        /// <summary>
        /// One cached array for one thread, store and size class. activity is bumped on every local
        /// rent and return, so Sweep can compare it with observedActivity to tell whether the slot
        /// was used since observedAt.
        /// </summary>
        sealed class LocalSlot
        {
            public Array array;
            public int activity;
            public int observedActivity;
            public uint observedAt;
            public bool observed;
        }

        /// <summary>
        /// Per-thread slot table, registered in locals so sweeps running on other threads can reach
        /// it; owner lets a sweep detect that the thread has ended. CreateSlot replaces the slots
        /// array with a larger copy when an index does not fit.
        /// </summary>
        sealed class LocalCache
        {
            public LocalSlot[] slots = Array.Empty<LocalSlot>();
            public readonly Thread owner = Thread.CurrentThread;
        }

        /// <summary>
        /// Shared overflow stack for one size class, which also serves as its own lock.
        /// minimumCount is the lowest count seen since the current window began, so TrimShared
        /// drops only arrays that no rent needed during that window.
        /// </summary>
        sealed class SharedBucket
        {
            public Array[] arrays = Array.Empty<Array>();
            public int count;
            public int minimumCount;
            public int activity;
            public int observedActivity;
            public uint observedAt;
            public bool observed;
        }

        /// <summary>
        /// Size class i holds arrays of exactly MinBucketSize &lt;&lt; i elements, so 15 classes
        /// span 4 up to 65536 (4 &lt;&lt; 14).
        /// </summary>
        const int BucketCount = 15;
        const int MinBucketSize = 4;
        const int MaxBucketSize = 65536;

        // Very few different element types are ever pooled. Keep their registry as an immutable array
        // instead of exposing a concurrent dictionary: its enumerator can allocate in older Unity Mono runtimes.
        static readonly object registryGate = new object ();
        /// <summary>
        /// Serializes Trim and Clear so two sweeps never interleave their observation updates.
        /// </summary>
        static readonly object maintenanceGate = new object ();
        /// <summary>
        /// Every thread cache created so far, guarded by registryGate; caches of ended threads are
        /// removed during a sweep.
        /// </summary>
        static readonly List<LocalCache> locals = new List<LocalCache> ();
        static Storage[] stores = Array.Empty<Storage> ();
        /// <summary>
        /// Each thread gets its cache lazily, through CreateSlot, on its first return.
        /// </summary>
        [ThreadStatic] static LocalCache localCache;
        /// <summary>
        /// Retention in milliseconds, read and written with Volatile so Configure can run on any
        /// thread; defaults to 10000.
        /// </summary>
        static int idleMilliseconds = (int)(DefaultIdleRetentionSeconds * 1000);

        internal const float DefaultIdleRetentionSeconds = 10f;

        public static double IdleRetentionSeconds =>
            Volatile.Read (ref idleMilliseconds) / 1000.0;

        /// <summary>
        /// The upper bound keeps retentionSeconds * 1000 within int. The cast truncates, so 0.0015
        /// seconds becomes 1 ms, and 0 drops an idle entry on the sweep after the one that observed
        /// it.
        /// </summary>
        public static void Configure (double retentionSeconds)
        {
            if (double.IsNaN (retentionSeconds) || retentionSeconds < 0 || retentionSeconds > int.MaxValue / 1000.0)
            {
                throw new ArgumentOutOfRangeException (nameof (retentionSeconds));
            }

            Volatile.Write (ref idleMilliseconds, (int)(retentionSeconds * 1000));
        }

        public static void Trim ()
        {
            // The uint cast pairs with uint arithmetic in Sweep, where now - observedAt stays
            // correct when Environment.TickCount wraps past int.MaxValue.
            var retention = (uint)Volatile.Read (ref idleMilliseconds);
            lock (maintenanceGate)
                Sweep ((uint)Environment.TickCount, retention, false);
            // The native arena is trimmed outside maintenanceGate, with the retention capped at
            // NativeArena.MaxIdleMilliseconds.
            NativeArena.Trim (Math.Min (retention, NativeArena.MaxIdleMilliseconds));
        }

        public static void Clear ()
        {
            lock (maintenanceGate)
                Sweep ((uint)Environment.TickCount, 0, true);
            NativeArena.Trim (0);
            // Worker scratch belongs to worker threads; only drain those workers from destructive main-thread
            // pool maintenance so routine, periodic trimming never tears down the worker pool.
            WorkerPool.RequestScratchRelease ();
        }

        /// <summary>
        /// Callers can enumerate this snapshot without locking because registration publishes a new
        /// array rather than changing the old one.
        /// </summary>
        internal static Storage[] Stores => Volatile.Read (ref stores);

        /// <summary>
        /// Maps a requested length to the smallest class that fits, or -1 above 65536. Past 16 it
        /// counts the bits of (size - 1) / 32: size 33 gives chunks 1, one loop and index 4 (64
        /// elements); size 65536 gives chunks 2047, eleven loops and index 14. Size 0 maps to class
        /// 0.
        /// </summary>
        static int BucketIndex (int size)
        {
            if (size <= 4) return 0;
            if (size <= 8) return 1;
            if (size <= 16) return 2;
            if (size > MaxBucketSize) return -1;
            var chunks = (uint)(size - 1) / 32;
            var index = 3;
            while (chunks > 0)
            {
                chunks >>= 1;
                ++index;
            }
            return index;
        }

        /// <summary>
        /// Creates the calling thread's slot for a global slot index, creating and registering the
        /// thread's cache on first use. The table grows to cover every store registered so far, so
        /// other classes of those stores need no further growth. The slot is published with
        /// Volatile.Write under registryGate, so a concurrent Sweep sees either null or a complete
        /// slot.
        /// </summary>
        static LocalSlot CreateSlot (int index)
        {
            lock (registryGate)
            {
                var cache = localCache;
                if (cache == null)
                {
                    cache = new LocalCache ();
                    locals.Add (cache);
                    localCache = cache;
                }
                if (cache.slots.Length <= index)
                {
                    var grown = new LocalSlot[Math.Max (index + 1, stores.Length * BucketCount)];
                    Array.Copy (cache.slots, grown, cache.slots.Length);
                    cache.slots = grown;
                }
                var slot = new LocalSlot ();
                Volatile.Write (ref cache.slots[index], slot);
                return slot;
            }
        }

        /// <summary>
        /// Ages each local slot in two steps: a sweep that sees new activity records it with the
        /// time, and a later sweep drops the slot's array only if activity is unchanged and
        /// retention has elapsed. With 10000 ms, observing at 0 and sweeping at 4000 keeps the
        /// array; sweeping at 12000 drops it. Slots of ended threads, or all slots when clear is
        /// set, are dropped at once.
        /// </summary>
        static void Sweep (uint now, uint retention, bool clear)
        {
            lock (registryGate)
            {
                // Iterates backwards so RemoveAt for an ended thread does not skip the next cache.
                for (var cacheIndex = locals.Count - 1; cacheIndex >= 0; cacheIndex--)
                {
                    var cache = locals[cacheIndex];
                    var dead = !cache.owner.IsAlive;
                    var slots = cache.slots;
                    for (var slotIndex = 0; slotIndex < slots.Length; slotIndex++)
                    {
                        var slot = Volatile.Read (ref slots[slotIndex]);
                        if (slot == null) continue;
                        var activity = Volatile.Read (ref slot.activity);
                        if (clear || dead)
                        {
                            DropLocal (slots, slotIndex, slot);
                            continue;
                        }
                        if (!slot.observed || activity != slot.observedActivity)
                        {
                            slot.observed = true;
                            slot.observedActivity = activity;
                            slot.observedAt = now;
                            continue;
                        }
                        if (now - slot.observedAt >= retention)
                            DropLocal (slots, slotIndex, slot); // atomically retires this thread's array only
                    }
                    if (dead)
                        locals.RemoveAt (cacheIndex);
                }
            }
            // Shared buckets are trimmed after registryGate is released; each bucket takes its own
            // lock.
            foreach (var store in Stores)
                store.TrimShared (now, retention, clear);
        }

        /// <summary>
        /// Retires one slot. The owner thread's next rent finds the entry null, and its next return
        /// creates a fresh slot through CreateSlot.
        /// </summary>
        static void DropLocal (LocalSlot[] slots, int index, LocalSlot expected)
        {
            // Only this cleanup path reclaims a local slot. If another native thread replaced the observed
            // slot in the meantime, retain the replacement instead of storing through a stale reference.
            if (Interlocked.CompareExchange (ref slots[index], null, expected) != expected)
                return;
            Volatile.Write (ref expected.array, null);
        }

        /// <summary>
        /// Removes the oldest count entries from the bottom of the stack, since rents and returns
        /// work at the top. Dropping 2 of 5 moves entries 2..4 down to 0..2 and nulls 3..4. Callers
        /// hold the bucket lock; minimumCount is reset here and set again by TrimShared.
        /// </summary>
        static void DropShared (SharedBucket bucket, int count)
        {
            if (count == 0) return;
            var remaining = bucket.count - count;
            Array.Copy (bucket.arrays, count, bucket.arrays, 0, remaining);
            // References are released for the managed GC.
            Array.Clear (bucket.arrays, remaining, count);
            bucket.count = remaining;
            bucket.minimumCount = 0;
        }

        /// <summary>
        /// Per-element-type pool state: 15 shared buckets plus a base index into every thread's
        /// slot table. The counter fields feed LogStats and ResetStats.
        /// </summary>
        internal sealed class Storage
        {
            readonly Type elementType;
            readonly bool clearsReturns;
            readonly int firstSlot;
            readonly SharedBucket[] buckets = new SharedBucket[BucketCount];

            int totalRents;
            int poolHits;
            int poolMisses;
            int sharedHits;
            int totalReturns;
            int returnRejectedTooLarge;
            int returnRejectedWrongSize;
            int returnRejectedOutOfMemory;
            int cumulativeRents;
            int cumulativeReturns;
            int cumulativeAllocations;
            int largestRentRequested;

            internal Storage (Type elementType, bool containsReferences)
            {
                this.elementType = elementType;
                // Arrays of reference-containing types are cleared on return so the pool does not
                // keep the objects they referenced alive.
                clearsReturns = containsReferences;
                // Register the storage exactly once and atomically replace the immutable enumeration snapshot.
                lock (registryGate)
                {
                    var previous = stores;
                    // firstSlot is computed under the same lock that publishes the store, so
                    // stores receive consecutive, non-overlapping ranges of BucketCount slots.
                    firstSlot = previous.Length * BucketCount;
                    var extended = new Storage[previous.Length + 1];
                    Array.Copy (previous, extended, previous.Length);
                    extended[previous.Length] = this;
                    Volatile.Write (ref stores, extended);
                }
            }

            /// <summary>
            /// Returns a pooled array of the class length, or null with length set to what the
            /// caller must allocate. A request for 20 reports length 32; a request above 65536
            /// reports the exact request. A thread with no cache goes straight to the shared
            /// bucket.
            /// </summary>
            internal Array Rent (int minimumLength, out int length)
            {
                if (minimumLength < 0)
                    throw new ArgumentOutOfRangeException (nameof (minimumLength), minimumLength, null);

                var index = BucketIndex (minimumLength);
                if (index < 0)
                {
                    length = minimumLength; // Too large to pool: the caller allocates the exact length.
                    return null;
                }

                length = MinBucketSize << index;
                var slots = localCache?.slots;
                var slotIndex = firstSlot + index;
                var local = slots != null && slotIndex < slots.Length
                    ? Volatile.Read (ref slots[slotIndex])
                    : null;
                var array = local == null ? null : Volatile.Read (ref local.array);
                if (array != null)
                {
                    // The activity bump keeps the next Sweep from retiring this slot as idle.
                    local.array = null;
                    ++local.activity;
                    return array; // Owner-thread hits stay load/store-only: no shared synchronization.
                }

                array = RentShared (index);
                if (array != null) return array;

                return null;
            }

            /// <summary>
            /// Accepts only arrays whose length is exactly a class length, so an array of 20 (class
            /// 3, length 32) or of 0 (class 0, length 4) is left to the GC.
            /// </summary>
            internal void Return (Array array, int length)
            {
                var index = BucketIndex (length);
                if (index < 0)
                    return; // Too large to pool: nothing to cache.
                if (length != (MinBucketSize << index))
                    return; // Not the exact length we'd hand out; drop it.
                try
                {
                    CacheArray (array, length, index);
                }
                catch (OutOfMemoryException)
                {
                    // Cache growth under pressure: drop the array rather than crash.
                }
            }

            /// <summary>
            /// Pops the most recently returned array and lowers minimumCount when the stack sinks
            /// below it, recording how many older entries this window still needed.
            /// </summary>
            Array RentShared (int index)
            {
                var bucket = Volatile.Read (ref buckets[index]);
                if (bucket == null) return null;
                Monitor.Enter (bucket);
                try
                {
                    if (bucket.count == 0) return null;
                    var array = bucket.arrays[--bucket.count];
                    bucket.arrays[bucket.count] = null;
                    if (bucket.count < bucket.minimumCount) bucket.minimumCount = bucket.count;
                    ++bucket.activity;
                    return array;
                }
                finally
                {
                    Monitor.Exit (bucket);
                }
            }

            /// <summary>
            /// Puts a returned array into the thread's slot if it is empty, otherwise pushes it on
            /// the shared bucket. In both paths, clearing happens before the array becomes visible
            /// to renters.
            /// </summary>
            void CacheArray (Array array, int length, int index)
            {
                var slots = localCache?.slots;
                var slotIndex = firstSlot + index;
                var local = slots != null && slotIndex < slots.Length
                    ? Volatile.Read (ref slots[slotIndex])
                    : null;
                if (local == null)
                    local = CreateSlot (slotIndex);
                if (local.array == null)
                {
                    // The calling thread's own slot is empty: publish the array there without locking.
                    if (clearsReturns) Array.Clear (array, 0, length);
                    ++local.activity;
                    Volatile.Write (ref local.array, array);
                    return;
                }

                // Overflow goes to the shared bucket, guarded by a per-bucket lock rather than a global lock.
                var bucket = Volatile.Read (ref buckets[index]);
                if (bucket == null)
                {
                    var created = new SharedBucket ();
                    // If another thread installed a bucket first, CompareExchange returns that
                    // bucket and the new one is discarded, so every thread locks the same object.
                    bucket = Interlocked.CompareExchange (ref buckets[index], created, null) ?? created;
                }
                Monitor.Enter (bucket);
                try
                {
                    if (bucket.count == bucket.arrays.Length)
                        Array.Resize (ref bucket.arrays, Math.Max (4, bucket.count * 2));
                    if (clearsReturns) Array.Clear (array, 0, length);
                    bucket.arrays[bucket.count++] = array;
                    ++bucket.activity;
                }
                finally
                {
                    Monitor.Exit (bucket);
                }
            }

            /// <summary>
            /// Called from Sweep under maintenanceGate. The first call on a bucket opens a window;
            /// each later call past retention drops the window's low-water count of oldest entries.
            /// A window that starts with 5 entries, dips to 2 and rises to 6 drops the 2 oldest and
            /// keeps 4.
            /// </summary>
            internal void TrimShared (uint now, uint retention, bool clear)
            {
                for (var bucketIndex = 0; bucketIndex < BucketCount; bucketIndex++)
                {
                    var bucket = Volatile.Read (ref buckets[bucketIndex]);
                    if (bucket == null) continue;
                    Monitor.Enter (bucket);
                    try
                    {
                        if (clear)
                        {
                            DropShared (bucket, bucket.count);
                            bucket.arrays = Array.Empty<Array> ();
                            bucket.observed = false;
                            continue;
                        }
                        if (!bucket.observed)
                        {
                            bucket.observed = true;
                            bucket.observedAt = now;
                            bucket.minimumCount = bucket.count;
                            bucket.observedActivity = bucket.activity;
                            continue;
                        }
                        if (now - bucket.observedAt >= retention)
                        {
                            // Drop only what stayed idle through the entire previous window. Recently returned
                            // scratch remains available if a burst resumes, while older entries eventually drain.
                            DropShared (bucket, bucket.minimumCount);
                            // The surviving count becomes the starting low-water mark for the next
                            // window.
                            bucket.minimumCount = bucket.count;
                            bucket.observedAt = now;
                            if (bucket.count == 0 && bucket.activity == bucket.observedActivity)
                                bucket.arrays = Array.Empty<Array> (); // Release empty metadata after full idle window.
                            bucket.observedActivity = bucket.activity;
                        }
                    }
                    finally
                    {
                        Monitor.Exit (bucket);
                    }
                }
            }

            /// <summary>
            /// Zeroes every counter so later LogStats output starts from this point.
            /// </summary>
            internal void ResetStats()
            {
                totalRents = 0;
                poolHits = 0;
                poolMisses = 0;
                sharedHits = 0;
                totalReturns = 0;
                returnRejectedTooLarge = 0;
                returnRejectedWrongSize = 0;
                returnRejectedOutOfMemory = 0;
                cumulativeRents = 0;
                cumulativeReturns = 0;
                cumulativeAllocations = 0;
                largestRentRequested = 0;
            }

            /// <summary>
            /// Stores that saw no rents and no misses are skipped; Active is cumulative rents minus
            /// cumulative returns.
            /// </summary>
            internal void LogStats()
            {
                var rents = totalRents;
                var misses = poolMisses;
                if (rents == 0 && misses == 0) return;

                var rejected = returnRejectedTooLarge + returnRejectedWrongSize + returnRejectedOutOfMemory;
                var msg = $"[Pool<{elementType.Name}>] Rents:{rents} Hits:{poolHits} SharedHits:{sharedHits} Misses:{misses} | Returns:{totalReturns} Active:{cumulativeRents - cumulativeReturns}";
                if (rejected > 0)
                    msg += $" | Rejected: TooLarge:{returnRejectedTooLarge} WrongSize:{returnRejectedWrongSize} OutOfMemory:{returnRejectedOutOfMemory}";
                if (largestRentRequested > 8192)
                    msg += $" | LargestRequest:{largestRentRequested}";
            }

            /// <summary>
            /// Appends one line per class: whether the calling thread's own slot holds an array,
            /// and the shared count. Other threads' slots are not included.
            /// </summary>
            internal void Describe (System.Text.StringBuilder sb)
            {
                sb.AppendLine ($"ArrayPool<{elementType.Name}>:");
                var slots = localCache?.slots;
                for (var i = 0; i < BucketCount; i++)
                {
                    var length = MinBucketSize << i;
                    var slotIndex = firstSlot + i;
                    var local = slots != null && slotIndex < slots.Length
                        ? Volatile.Read (ref slots[slotIndex])
                        : null;
                    var hasThreadLocal = local != null && Volatile.Read (ref local.array) != null ? 1 : 0;
                    var bucket = Volatile.Read (ref buckets[i]);
                    var shared = bucket == null ? 0 : Volatile.Read (ref bucket.count);
                    sb.AppendLine ($"  [{length}]: ThreadLocal={hasThreadLocal} Shared={shared}");
                }
            }
        }
    }

    /// <summary>
    /// Debug counters and diagnostics over every registered store.
    /// </summary>
    public static class PoolStats
    {
        /// <summary>
        /// Because of Conditional, calls to this method, including their argument evaluation, are
        /// compiled out unless BELRALIX_POOL_DEBUG is defined where they are called.
        /// </summary>
        [Conditional ("BELRALIX_POOL_DEBUG")]
        public static void LogAll()
        {
            foreach (var s in ArrayPool.Stores)
                s.LogStats();
        }

        [Conditional ("BELRALIX_POOL_DEBUG")]
        public static void ResetAll()
        {
            foreach (var s in ArrayPool.Stores)
                s.ResetStats();
        }

        /// <summary>
        /// Not marked Conditional, so this diagnostic is available in every build.
        /// </summary>
        public static string Describe()
        {
            var sb = new System.Text.StringBuilder();
            foreach (var s in ArrayPool.Stores)
                s.Describe(sb);
            return sb.ToString();
        }

        [MethodImpl (MethodImplOptions.AggressiveInlining)]
        [Conditional ("BELRALIX_POOL_DEBUG")]
        internal static void Increment (ref int counter)
        {
            Interlocked.Increment (ref counter);
        }

        /// <summary>
        /// Raises current to value with a compare-and-swap loop that retries when another thread
        /// changed it. If a racing write sets 9500 while this call tries 9200 over 9000, the CAS
        /// fails, observed becomes 9500, and the loop stops.
        /// </summary>
        [MethodImpl (MethodImplOptions.AggressiveInlining)]
        [Conditional ("BELRALIX_POOL_DEBUG")]
        internal static void TrackLargest (ref int current, int value)
        {
            var observed = current;
            while (value > observed)
            {
                var original = Interlocked.CompareExchange (ref current, value, observed);
                if (original == observed) break;
                observed = original;
            }
        }
    }

    /// <summary>
    /// Typed front end whose static field creates and registers this element type's Storage once,
    /// on first use of ArrayPool&lt;T&gt;.
    /// </summary>
    public static class ArrayPool<T>
    {
        static readonly ArrayPool.Storage storage =
            new ArrayPool.Storage (typeof (T), RuntimeHelpers.IsReferenceOrContainsReferences<T> ());

        /// <summary>
        /// UnsafeUtility.As reinterprets the reference without a cast check; this store only
        /// receives arrays through Return(T[]) below. On a miss, a new array of the reported length
        /// is allocated; at class sizes it can later be pooled.
        /// </summary>
        public static T[] Rent (int minimumLength)
        {
            var array = storage.Rent (minimumLength, out var length);
            if (array != null)
                return UnsafeUtility.As<Array, T[]> (ref array);
            return new T[length];
        }

        /// <summary>
        /// Null is ignored; arrays of non-class lengths are dropped inside Storage.Return.
        /// </summary>
        public static void Return (T[] array)
        {
            if (array != null)
                storage.Return (array, array.Length);
        }
    }
}

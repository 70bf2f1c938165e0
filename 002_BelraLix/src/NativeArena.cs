/*
 * Hands out raw native memory from VirtualAlloc mappings under one lock. Requests up to 64 KiB are
 * rounded to a power-of-two size class and carved from shared 256 KiB chunks, and each class lists
 * the chunks that still have room. Larger requests get a dedicated page-rounded mapping. Live
 * mappings are kept sorted by address so Release can find a block's owner by binary search, and
 * emptied mappings wait in idle lists for reuse by Acquire or unmapping by Trim.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace BelraLix
{
    /// <summary>
    /// Owns explicit native-memory chunks. Small blocks never reach the normal process heap individually.
    /// </summary>
    internal static class NativeArena
    {
        const int ChunkBytes = 256 * 1024;
        const int MinShift = 6; // 64 bytes
        const int MaxShift = 16; // 64 KiB
        const int PageBytes = 4 * 1024;
        internal const uint MaxIdleMilliseconds = 1000;
        const uint Reserve = 0x00002000;
        const uint Commit = 0x00001000;
        const uint ReleaseMemory = 0x00008000;
        const uint ReadWrite = 0x4;
        static readonly object gate = new object();
        /// <summary>
        /// Live mappings ordered by start address, which Find relies on and Insert preserves.
        /// </summary>
        static readonly List<Region> regions = new List<Region>();
        /// <summary>
        /// One doubly linked list per size class, at index shift minus MinShift, of chunks that can
        /// still hand out a block.
        /// </summary>
        static readonly Region[] partial = new Region[MaxShift - MinShift + 1];
        /// <summary>
        /// Singly linked lists of emptied mappings, indexed by Bucket of their length.
        /// </summary>
        static readonly Region[] idle = new Region[64];
        static Region spareRegions;

        /// <summary>
        /// One mapping. shift is the size class, or -1 for a dedicated mapping; used counts live
        /// blocks; bump is the offset of the first byte never handed out; free heads a list whose
        /// links are stored inside the freed blocks themselves.
        /// </summary>
        sealed class Region
        {
            public unsafe byte* start;
            public long length;
            public int shift;
            public int used;
            public int bump;
            public unsafe void* free;
            public Region previous;
            public Region next;
            public bool listed;
            public uint idleSince;
        }

        [DllImport("kernel32", SetLastError = true)]
        unsafe static extern void* VirtualAlloc(
            void* address,
            UIntPtr size,
            uint type,
            uint protect);

        [DllImport("kernel32", SetLastError = true)]
        unsafe static extern int VirtualFree(void* address, UIntPtr size, uint type);

        public static unsafe void* Allocate(long bytes)
        {
            lock (gate)
            {
                if (bytes > 64 * 1024)
                {
                    // Rounds up to whole 4 KiB pages, so 70000 bytes becomes 73728.
                    long length = (bytes + PageBytes - 1) & ~(PageBytes - 1L);
                    var dedicated = Acquire(length, -1);
                    dedicated.used = 1;
                    return dedicated.start;
                }

                // Picks the smallest power of two that fits, at least 64: 100 bytes gives shift 7,
                // a 128-byte block, and zero or negative sizes get 64.
                int shift = MinShift;
                while ((1L << shift) < bytes)
                    shift++;

                var region = partial[shift - MinShift];
                if (region == null)
                {
                    region = Acquire(ChunkBytes, shift);
                    Link(region);
                }

                void* block;

                // A freed block is reused first; its first pointer-sized bytes hold the next free
                // block.
                if (region.free != null)
                {
                    block = region.free;
                    region.free = *(void**)block;
                }
                else
                {
                    block = region.start + region.bump;
                    region.bump += 1 << shift;
                }

                region.used++;

                // A chunk with no free block and no room for another bump block leaves the partial
                // list until Release relinks it; a 64-byte class fills after 4096 blocks.
                if (region.free == null && region.bump + (1 << shift) > ChunkBytes)
                    Unlink(region);

                return block;
            }
        }

        public static unsafe void Release(void* block)
        {
            lock (gate)
            {
                int index = Find((byte*)block);
                Region region = regions[index];

                // Dedicated mappings skip the free list and go straight to idle.
                if (region.shift >= 0)
                {
                    *(void**)block = region.free;
                    region.free = block;

                    if (--region.used > 0)
                    {
                        if (!region.listed)
                            Link(region);

                        return;
                    }

                    if (region.listed)
                        Unlink(region);
                }

                // Once empty, the mapping leaves the live list, so Find no longer matches its
                // addresses, and it is timestamped for Trim.
                regions.RemoveAt(index);
                ref Region freeRegion = ref idle[Bucket(region.length)];
                region.idleSince = (uint)Environment.TickCount;
                region.next = freeRegion;
                freeRegion = region;
            }
        }

        internal static unsafe void Trim(uint retention)
        {
            Region retired = null;
            lock (gate)
            {
                uint now = (uint)Environment.TickCount;
                for (int i = 0; i < idle.Length; i++)
                {
                    ref Region head = ref idle[i];
                    while (head != null)
                    {
                        Region region = head;
                        // Kept regions move the ref onto their own next field, so a later removal
                        // splices through it.
                        if (now - region.idleSince < retention)
                        {
                            head = ref region.next;
                            continue;
                        }
                        head = region.next;
                        region.next = retired;
                        retired = region;
                    }
                }
            }
            // Unmapping runs outside the lock; the retired regions are already off every list, and
            // only their Region objects are recycled afterwards.
            if (retired == null) return;
            for (Region i = retired; i != null; i = i.next)
                Unmap(i.start, i.length);
            lock (gate)
            {
                while (retired != null)
                {
                    Region next = retired.next;
                    retired.next = spareRegions;
                    spareRegions = retired;
                    retired = next;
                }
            }
        }

        static unsafe Region Acquire(long length, int shift)
        {
            // Only an idle mapping of exactly the same length is reused; the bucket just narrows
            // the search.
            ref Region head = ref idle[Bucket(length)];
            while (head != null && head.length != length)
                head = ref head.next;

            Region region;

            if (head != null)
            {
                region = head;
                head = region.next;
            }
            else
            {
                byte* start = Map(length);
                region = spareRegions;
                if (region == null) region = new Region();
                else spareRegions = region.next;
                region.start = start;
                region.length = length;
            }

            // Resets all bookkeeping, because a reused region keeps stale fields from its last
            // use.
            region.shift = shift;
            region.used = 0;
            region.bump = 0;
            region.free = null;
            region.previous = region.next = null;
            region.listed = false;
            Insert(region);
            return region;
        }

        /// <summary>
        /// Floor of log2: 262144 gives 18, 73728 gives 16.
        /// </summary>
        static int Bucket(long length)
        {
            int bucket = 0;
            while ((length >>= 1) != 0)
                bucket++;
            return bucket;
        }

        static unsafe int Find(byte* address)
        {
            int low = 0, high = regions.Count - 1;

            while (low <= high)
            {
                int middle = (low + high) >> 1;
                Region region = regions[middle];

                if (address < region.start)
                    high = middle - 1;
                else if (address >= region.start + region.length)
                    low = middle + 1;
                else
                    return middle;
            }

            // Reached for any address outside every live mapping, including addresses in mappings
            // already moved to idle.
            throw new ArgumentException("The block was not allocated by NativeArena.", nameof(address));
        }

        static unsafe void Insert(Region region)
        {
            // Lower-bound search for the first region whose start is not below the new one, so the
            // list stays sorted.
            int low = 0, high = regions.Count;

            while (low < high)
            {
                int middle = (low + high) >> 1;

                if (regions[middle].start < region.start)
                    low = middle + 1;
                else
                    high = middle;
            }

            regions.Insert(low, region);
        }

        static void Link(Region region)
        {
            ref Region head = ref partial[region.shift - MinShift];
            region.previous = null;
            region.next = head;

            if (head != null)
                head.previous = region;

            head = region;
            region.listed = true;
        }

        static void Unlink(Region region)
        {
            if (region.previous != null)
                region.previous.next = region.next;
            else
                partial[region.shift - MinShift] = region.next;

            if (region.next != null)
                region.next.previous = region.previous;

            region.previous = region.next = null;
            region.listed = false;
        }

        static unsafe byte* Map(long bytes)
        {
            // Commit the entire arena chunk in advance, so allocations never touch
            // the Unity heap or let block size determine commit cost.
            byte* memory = (byte*)VirtualAlloc(null, (UIntPtr)(ulong)bytes,
                Reserve | Commit, ReadWrite);

            // Acquire calls this before touching spareRegions or any list, so a failure leaves the
            // arena unchanged.
            if (memory == null)
                throw new OutOfMemoryException($"NativeArena could not map {bytes} bytes.");

            return memory;
        }

        static unsafe void Unmap(byte* start, long bytes)
        {
            // A release passes size zero, which frees the entire mapping beginning at start.
            VirtualFree(start, UIntPtr.Zero, ReleaseMemory);
        }
    }
}

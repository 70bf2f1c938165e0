using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// The base of Core's GPU atlases: square tiles of a few sizes on the pages of one texture
    /// array, entries found by a long key, claims counted per entry. An entry nobody claims stays
    /// cached until its tile is wanted; one protected for the batch stays until the next frame.
    /// A tile sits aligned to its own size, so tiles taken largest first leave no holes.
    /// </summary>
    public abstract class GpuAtlas<TEntry> : IDisposable where TEntry : struct, IGpuAtlasEntry
    {
        // An encoded tile is its size's index above this shift and its cell on the page below.
        private const int SizeShift = 24;
        private const int CellMask = (1 << SizeShift) - 1;
        private const int TicketCapacity = 64;
        private const int PixelBytes = 4;

        protected readonly GpuAtlasConfig config;
        /// <summary>The tile sizes, smallest first.</summary>
        protected readonly int[] tileSizes;
        protected float InversePageSize { get; }

        private readonly Dictionary<long, TEntry> entries = new Dictionary<long, TEntry>();
        private readonly HashSet<long> protectedKeys = new HashSet<long>();
        /// <summary>Each page's occupancy, one flag per smallest-tile unit.</summary>
        private readonly List<bool[]> pages = new List<bool[]>();
        private readonly int unitsPerSide;
        private readonly Dictionary<long, PixelTile> pixelTiles = new Dictionary<long, PixelTile>();
        private readonly List<long> pixelUploads = new List<long>();
        private readonly GpuUploadTickets tickets = new GpuUploadTickets(TicketCapacity);
        private Texture2DArray texture;
        private GpuUploadTarget target;
        /// <summary>The current texture holds every delivered tile, so it may be published.</summary>
        private bool delivered;

        /// <summary>Raised when an atlas lost its pages' content and dropped every entry.</summary>
        public static event Action AnyAtlasContentLost;
        /// <summary>Raised when an atlas moved tiles to make room.</summary>
        public static event Action<GpuAtlas<TEntry>> AnyAtlasCompacted;

        internal event Action<Texture> Published;
        internal Texture PublishedTexture { get; private set; }

        protected GpuAtlas(GpuAtlasConfig config)
        {
            this.config = config ?? throw new ArgumentNullException(nameof(config));
            if (config.TileSizes == null || config.TileSizes.Length == 0)
                throw new ArgumentException(config.Label + ": an atlas needs at least one tile size.", nameof(config));
            tileSizes = (int[])config.TileSizes.Clone();
            Array.Sort(tileSizes);
            // Every size covers whole units of the smallest, and the page holds whole tiles of the largest.
            foreach (int size in tileSizes)
                if (size <= 2 * config.TileGutter || size % tileSizes[0] != 0 || config.PageSize % size != 0)
                    throw new ArgumentException($"{config.Label}: tile size {size} does not divide the page evenly.", nameof(config));
            unitsPerSide = config.PageSize / tileSizes[0];
            InversePageSize = 1f / config.PageSize;
        }

        public bool TryGetEntry(long key, out TEntry entry) => entries.TryGetValue(key, out entry);

        protected ref TEntry TryGetEntryRef(long key, out bool exists)
        {
            ref TEntry entry = ref CollectionsMarshal.GetValueRefOrNullRef(entries, key);
            exists = !Unsafe.IsNullRef(ref entry);
            return ref entry;
        }

        protected void InsertEntry(long key, TEntry entry) => entries.Add(key, entry);

        protected void UpdateEntry(long key, TEntry entry)
        {
            if (!entries.ContainsKey(key))
                throw new KeyNotFoundException($"{config.Label}: no entry {key} to update.");
            entries[key] = entry;
        }

        public void AddRef(long key)
        {
            ref TEntry entry = ref TryGetEntryRef(key, out bool exists);
            if (exists) entry.RefCount++;
        }

        // A released entry stays cached while nothing else wants its tile.
        public void Release(long key)
        {
            ref TEntry entry = ref TryGetEntryRef(key, out bool exists);
            if (exists && entry.RefCount > 0) entry.RefCount--;
        }

        // Keeps the entry from eviction until the next BeginFrame.
        protected void ProtectForBatch(long key) => protectedKeys.Add(key);

        public void BeginFrame() => protectedKeys.Clear();

        protected int TileSizeFromEncoded(int encodedTile) => tileSizes[encodedTile >> SizeShift];

        protected void DecodeTileXY(int encodedTile, int size, out int x, out int y)
        {
            int cell = encodedTile & CellMask, perRow = config.PageSize / size;
            x = cell % perRow * size;
            y = cell / perRow * size;
        }

        /// <summary>
        /// Takes a free tile: first from the pages as they are, then after evicting the unclaimed
        /// entries, and last by packing every tile anew, with more pages when they do not fit.
        /// </summary>
        protected TileSlot AllocateTile(int size)
        {
            int sizeIndex = Array.IndexOf(tileSizes, size);
            if (sizeIndex < 0)
                throw new ArgumentOutOfRangeException(nameof(size), size, config.Label + ": not one of the atlas's tile sizes.");
            if (TryPlace(pages, sizeIndex, out TileSlot slot))
                return slot;
            EvictUnclaimed();
            return TryPlace(pages, sizeIndex, out slot) ? slot : Repack(sizeIndex);
        }

        // Moves the entry to a tile of the given size; the caller stores the entry back.
        protected void RelocateEntry(long key, int tileSize, ref TEntry entry)
        {
            FreeTile(entries.TryGetValue(key, out TEntry held) ? held : entry);
            // Out of the table while a tile is found, so a repack does not place it twice.
            entries.Remove(key);
            protectedKeys.Add(key);
            TileSlot slot = AllocateTile(tileSize);
            entry.EncodedTile = slot.EncodedTile;
            entry.PageIndex = slot.PageIndex;
            entries[key] = entry;
            if (pixelTiles.ContainsKey(key) && !pixelUploads.Contains(key)) pixelUploads.Add(key);
        }

        /// <summary>
        /// The entry under the key, placed in a tile that fits the pixels (or the smallest tile when
        /// none are given) when it is new; the pixels are uploaded on the next flush.
        /// </summary>
        protected TEntry EnsureTilePixels(long key, TEntry entry, byte[] pixels, int w, int h, bool isBGRA)
        {
            if (entries.ContainsKey(key))
            {
                if (pixels != null) TryUpdateTilePixels(key, pixels, w, h, isBGRA);
                return entries[key];
            }

            TileSlot slot = AllocateTile(TileSizeFor(w, h));
            entry.EncodedTile = slot.EncodedTile;
            entry.PageIndex = slot.PageIndex;
            entry.RefCount = 0;
            entries.Add(key, entry);
            if (pixels != null) StorePixels(key, pixels, w, h, isBGRA);
            return entry;
        }

        // False when there is no such entry or the pixels do not fit its tile.
        protected bool TryUpdateTilePixels(long key, byte[] pixels, int w, int h, bool isBGRA)
        {
            if (!entries.TryGetValue(key, out TEntry entry) || TileSizeFor(w, h) > TileSizeFromEncoded(entry.EncodedTile))
                return false;
            StorePixels(key, pixels, w, h, isBGRA);
            return true;
        }

        /// <summary>
        /// Uploads what is pending: the pixel tiles, then the derived atlas's own work. False when
        /// something is left for a later flush.
        /// </summary>
        public bool FlushPending()
        {
            if (!EnsureStorage())
                return false;
            var transaction = new FlushTransaction(target);
            if (pixelUploads.Count > 0)
            {
                var items = new PixelUploads(this);
                if (!TryDeliverUploads(ref items, ref transaction))
                    return false;
                pixelUploads.Clear();
            }
            if (HasConsumerPendingWork && !FlushPendingWork(ref transaction))
                return false;
            delivered = true;
            return true;
        }

        // Binds a texture that has taken a whole flush, and destroys the one it replaces.
        public void CommitPresentationAfterPublication()
        {
            if (!delivered || ReferenceEquals(PublishedTexture, texture))
                return;
            Texture previous = PublishedTexture;
            PublishedTexture = texture;
            Published?.Invoke(texture);
            ObjectUtils.SafeDestroy(previous);
        }

        protected bool TryDeliverUploads<TItems>(ref TItems items, ref FlushTransaction transaction)
            where TItems : struct, IGpuUploadItems
        {
            if (items.Count == 0)
                return true;
            GpuUploadDelivery.Report report = default;
            if (GpuUploadDelivery.TryDeliver(transaction.target, tickets, ref items, ref report, out GpuUploadError error))
            {
                transaction.delivered += items.Count;
                return true;
            }
            if (GpuUploadDelivery.IsGraphicsRecovery(error))
                LoseContent();
            else if (GpuUploadDelivery.IsTerminal(error))
                throw new InvalidOperationException(config.Label + ": GPU upload failed (" + GpuUpload.Describe(error) + ").");
            return false;
        }

        protected virtual bool HasConsumerPendingWork => false;
        protected virtual bool FlushPendingWork(ref FlushTransaction transaction) => true;
        protected virtual void OnEntryDropped(in TEntry entry) { }
        protected virtual void OnTilePlaced(long key, in TEntry entry) { }
        protected virtual void OnAtlasStateCleared() { }
        protected virtual void OnRemoveSweep(Func<TEntry, bool> match) { }

        public virtual void Dispose()
        {
            tickets.Clear();
            target?.Close();
            target = null;
            if (!ReferenceEquals(PublishedTexture, texture)) ObjectUtils.SafeDestroy(PublishedTexture);
            ObjectUtils.SafeDestroy(texture);
            texture = null;
            PublishedTexture = null;
            Published?.Invoke(null);
            entries.Clear();
            protectedKeys.Clear();
            pages.Clear();
            pixelTiles.Clear();
            pixelUploads.Clear();
        }

        private int TileSizeFor(int w, int h)
        {
            int needed = Math.Max(w, h) + 2 * config.TileGutter;
            foreach (int size in tileSizes)
                if (size >= needed) return size;
            throw new ArgumentException($"{config.Label}: {w}×{h} pixels fit no tile.");
        }

        private void StorePixels(long key, byte[] pixels, int w, int h, bool isBGRA)
        {
            if (!config.PixelTiles)
                throw new InvalidOperationException(config.Label + ": this atlas does not hold pixel tiles.");
            if (pixels.Length < w * h * PixelBytes)
                throw new ArgumentException($"{config.Label}: {w}×{h} pixels need {w * h * PixelBytes} bytes.", nameof(pixels));
            // A copy, in RGBA order, so the caller may reuse its buffer.
            var copy = new byte[w * h * PixelBytes];
            Buffer.BlockCopy(pixels, 0, copy, 0, copy.Length);
            if (isBGRA)
                for (int i = 0; i < copy.Length; i += PixelBytes)
                    (copy[i], copy[i + 2]) = (copy[i + 2], copy[i]);
            pixelTiles[key] = new PixelTile { pixels = copy, width = w, height = h };
            if (!pixelUploads.Contains(key)) pixelUploads.Add(key);
        }

        private bool TryPlace(List<bool[]> occupancy, int sizeIndex, out TileSlot slot)
        {
            int size = tileSizes[sizeIndex], span = size / tileSizes[0], perRow = config.PageSize / size;
            for (int page = 0; page < occupancy.Count; page++)
                for (int cell = 0; cell < perRow * perRow; cell++)
                {
                    int ux = cell % perRow * span, uy = cell / perRow * span;
                    if (!IsFree(occupancy[page], ux, uy, span)) continue;
                    Mark(occupancy[page], ux, uy, span, true);
                    slot = new TileSlot(sizeIndex << SizeShift | cell, page);
                    return true;
                }
            slot = default;
            return false;
        }

        private bool IsFree(bool[] units, int ux, int uy, int span)
        {
            for (int y = uy; y < uy + span; y++)
                for (int x = ux; x < ux + span; x++)
                    if (units[y * unitsPerSide + x]) return false;
            return true;
        }

        private void Mark(bool[] units, int ux, int uy, int span, bool taken)
        {
            for (int y = uy; y < uy + span; y++)
                for (int x = ux; x < ux + span; x++)
                    units[y * unitsPerSide + x] = taken;
        }

        private void FreeTile(in TEntry entry)
        {
            if (entry.PageIndex >= pages.Count) return;
            int size = TileSizeFromEncoded(entry.EncodedTile);
            DecodeTileXY(entry.EncodedTile, size, out int x, out int y);
            Mark(pages[entry.PageIndex], x / tileSizes[0], y / tileSizes[0], size / tileSizes[0], false);
        }

        // Drops every entry nobody claims and no batch protects.
        private void EvictUnclaimed()
        {
            var doomed = new List<long>();
            var cells = new HashSet<long>();
            foreach (KeyValuePair<long, TEntry> pair in entries)
                if (pair.Value.RefCount <= 0 && !protectedKeys.Contains(pair.Key))
                {
                    doomed.Add(pair.Key);
                    cells.Add(CellOf(pair.Value));
                }
            if (doomed.Count == 0) return;

            // The derived atlas sees the doomed entries while they still exist.
            OnRemoveSweep(entry => cells.Contains(CellOf(entry)));
            foreach (long key in doomed)
            {
                entries.Remove(key, out TEntry entry);
                FreeTile(entry);
                pixelTiles.Remove(key);
                pixelUploads.Remove(key);
                OnEntryDropped(in entry);
            }
        }

        private static long CellOf(in TEntry entry) => (long)entry.PageIndex << 32 | (uint)entry.EncodedTile;

        /// <summary>
        /// Packs every tile and the requested one anew, largest first, on as few pages as hold
        /// them, copying the delivered tiles to their new places; returns the requested tile.
        /// </summary>
        private TileSlot Repack(int sizeIndex)
        {
            var keys = new List<long>(entries.Keys);
            // The request is the one item with no key; sizes sort largest first.
            var order = new List<int>(keys.Count + 1);
            for (int i = 0; i <= keys.Count; i++) order.Add(i);
            int SizeIndexOf(int item) => item == keys.Count ? sizeIndex : entries[keys[item]].EncodedTile >> SizeShift;
            order.Sort((a, b) => SizeIndexOf(b).CompareTo(SizeIndexOf(a)));

            for (int count = Math.Max(1, pages.Count); ; count++)
            {
                var plan = new List<bool[]>(count);
                for (int p = 0; p < count; p++) plan.Add(new bool[unitsPerSide * unitsPerSide]);
                var slots = new TileSlot[keys.Count + 1];
                bool fits = true;
                foreach (int item in order)
                    if (!TryPlace(plan, SizeIndexOf(item), out slots[item])) { fits = false; break; }
                if (!fits) continue;

                Texture2DArray previous = texture;
                if (previous != null) texture = CreateTexture(count);
                pages.Clear();
                pages.AddRange(plan);
                bool moved = false;
                for (int i = 0; i < keys.Count; i++)
                {
                    TEntry entry = entries[keys[i]];
                    TileSlot slot = slots[i];
                    if (previous != null)
                    {
                        int size = TileSizeFromEncoded(entry.EncodedTile);
                        DecodeTileXY(entry.EncodedTile, size, out int fromX, out int fromY);
                        DecodeTileXY(slot.EncodedTile, size, out int toX, out int toY);
                        Graphics.CopyTexture(previous, entry.PageIndex, 0, fromX, fromY, size, size, texture, slot.PageIndex, 0, toX, toY);
                    }
                    if (slot.EncodedTile == entry.EncodedTile && slot.PageIndex == entry.PageIndex) continue;
                    entry.EncodedTile = slot.EncodedTile;
                    entry.PageIndex = slot.PageIndex;
                    entries[keys[i]] = entry;
                    OnTilePlaced(keys[i], in entry);
                    moved = true;
                }
                if (previous != null) ReplacedTexture(previous);
                if (moved) AnyAtlasCompacted?.Invoke(this);
                return slots[keys.Count];
            }
        }

        // A new texture waits for the next flush before it is published; the old one stays bound till then.
        private void ReplacedTexture(Texture2DArray previous)
        {
            target?.Close();
            target = null;
            delivered = false;
            if (!ReferenceEquals(previous, PublishedTexture)) ObjectUtils.SafeDestroy(previous);
        }

        private Texture2DArray CreateTexture(int pageCount)
        {
            return new Texture2DArray(config.PageSize, config.PageSize, pageCount, config.Format, false, config.Linear)
            {
                name = config.Label,
                filterMode = config.Filter,
                wrapMode = TextureWrapMode.Clamp,
                hideFlags = HideFlags.HideAndDontSave,
            };
        }

        private bool EnsureStorage()
        {
            if (pages.Count == 0)
                return true;
            if (texture == null)
            {
                texture = CreateTexture(pages.Count);
                delivered = false;
                // A new texture starts blank, so every kept pixel tile goes up again.
                foreach (long key in pixelTiles.Keys)
                    if (!pixelUploads.Contains(key)) pixelUploads.Add(key);
            }
            if (target is { State: GpuUploadTargetState.Active })
                return true;
            if (target is { State: GpuUploadTargetState.Stale })
            {
                LoseContent();
                return false;
            }

            target?.Close();
            target = null;
            if (GpuUpload.TryRegister(texture, out target, out GpuUploadError failure))
                return true;
            if (GpuUploadDelivery.IsTerminal(failure))
                throw new InvalidOperationException(config.Label + ": GPU upload target registration failed (" + GpuUpload.Describe(failure) + ").");
            return false;
        }

        // The pages' content is gone: every entry is dropped and the owners are told to place theirs again.
        private void LoseContent()
        {
            tickets.Clear();
            target?.Close();
            target = null;
            if (texture != null) ReplacedTexture(texture);
            texture = null;
            delivered = true;
            entries.Clear();
            protectedKeys.Clear();
            pages.Clear();
            pixelTiles.Clear();
            pixelUploads.Clear();
            OnAtlasStateCleared();
            AnyAtlasContentLost?.Invoke();
        }

        private struct PixelTile
        {
            public byte[] pixels;
            public int width, height;
        }

        // Each pixel tile fills its whole tile: the gutter repeats the edge pixels.
        private readonly struct PixelUploads : IGpuUploadItems
        {
            private readonly GpuAtlas<TEntry> atlas;
            internal PixelUploads(GpuAtlas<TEntry> atlas) => this.atlas = atlas;
            public int Count => atlas.pixelUploads.Count;

            public int GetRegions(int index, long slotOffset, Span<GpuUploadRegion> regions, out int bytes)
            {
                TEntry entry = atlas.entries[atlas.pixelUploads[index]];
                int size = atlas.TileSizeFromEncoded(entry.EncodedTile);
                atlas.DecodeTileXY(entry.EncodedTile, size, out int x, out int y);
                bytes = size * size * PixelBytes;
                regions[0] = GpuUploadRegion.ForLayers(0, entry.PageIndex, 1, x, y, size, size, slotOffset,
                    size * PixelBytes, bytes, GpuUploadAspect.Color);
                return 1;
            }

            public unsafe void Write(int start, int count, NativeArray<byte> slot)
            {
                byte* destination = (byte*)slot.GetUnsafePtr();
                int gutter = atlas.config.TileGutter;
                for (int i = start; i < start + count; i++)
                {
                    long key = atlas.pixelUploads[i];
                    PixelTile tile = atlas.pixelTiles[key];
                    int size = atlas.TileSizeFromEncoded(atlas.entries[key].EncodedTile);
                    for (int y = 0; y < size; y++)
                        for (int x = 0; x < size; x++, destination += PixelBytes)
                        {
                            int sx = Math.Clamp(x - gutter, 0, Math.Max(tile.width - 1, 0));
                            int sy = Math.Clamp(y - gutter, 0, Math.Max(tile.height - 1, 0));
                            int source = (sy * tile.width + sx) * PixelBytes;
                            for (int c = 0; c < PixelBytes; c++)
                                destination[c] = source < tile.pixels.Length ? tile.pixels[source + c] : (byte)0;
                        }
                }
            }

            public void Submitted(int start, int count) { }
        }
    }
}

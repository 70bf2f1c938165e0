using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// Glyph distance fields in the tiles of a GPU atlas, one atlas per render mode. SDF keeps one
    /// half float a texel (RHalf), MSDF four (RGBAHalf: three channels and the true distance). A
    /// glyph takes its tile when it is ensured and is rasterized from its outline at the next
    /// flush, every pending glyph in one job. Entries are found by a key made of a 48-bit
    /// font/variation hash and a 16-bit glyph index.
    /// </summary>
    public sealed class GlyphAtlas : GpuAtlas<GlyphAtlas.Entry>
    {
        /// <summary>Bit 47 of a 48-bit hash marks decoration shapes; glyph hashes keep it clear.</summary>
        private const long ShapeHashBit = 1L << 47;
        private const long Hash48Mask = (1L << 48) - 1;
        private const int VariationHashMask = 0x7FFF;

        /// <summary>The tile sizes of both atlases, smallest first.</summary>
        private static readonly int[] sizes = { 16, 32, 64, 128, 256 };

        /// <summary>One atlas per render mode, made on first use.</summary>
        private static readonly GlyphAtlas[] instances = new GlyphAtlas[2];

        private readonly UniTextRenderMode mode;
        /// <summary>Bytes a texel takes on the CPU tiles and in the texture.</summary>
        private readonly int texelBytes;
        private readonly List<PendingGlyph> pending = new List<PendingGlyph>();
        /// <summary>The outlines of the pending glyphs, copied when they were ensured.</summary>
        private readonly List<GlyphCurveCache.Segment> pendingSegments = new List<GlyphCurveCache.Segment>();
        private readonly List<long> uploads = new List<long>();
        /// <summary>Rasterized tiles waiting for their upload.</summary>
        private readonly Dictionary<long, byte[]> tiles = new Dictionary<long, byte[]>();
        private int frame = -1;

        private GlyphAtlas(UniTextRenderMode mode) : base(new GpuAtlasConfig
        {
            PageSize = GlyphAtlas.PageSize,
            Format = mode == UniTextRenderMode.MSDF ? TextureFormat.RGBAHalf : TextureFormat.RHalf,
            Linear = true,
            Filter = FilterMode.Bilinear,
            Mips = GpuAtlasMips.None,
            PixelTiles = false,
            TileSizes = sizes,
            TileGutter = 0,
            Label = nameof(GlyphAtlas) + " " + mode,
        })
        {
            this.mode = mode;
            texelBytes = mode == UniTextRenderMode.MSDF ? 4 * sizeof(ushort) : sizeof(ushort);
        }

        /// <summary>The side of an atlas page in texels.</summary>
        public const int PageSize = 1024;

        /// <summary>The largest tile a glyph can take, in texels per side.</summary>
        public static int LargestTileSize => sizes[sizes.Length - 1];

        /// <summary>
        /// The atlas of a render mode: SDF rasterizes one channel through SdfJob, MSDF four through
        /// MsdfJob. Its published pages are bound globally under the mode's ShaderIds.GlyphAtlas.
        /// </summary>
        public static GlyphAtlas GetInstance(UniTextRenderMode mode)
        {
            if ((uint)mode >= (uint)instances.Length)
                throw new ArgumentOutOfRangeException(nameof(mode), mode, "Not a glyph render mode.");
            if (instances[(int)mode] != null) return instances[(int)mode];
            instances[(int)mode] = new GlyphAtlas(mode);
            new AtlasGlobalBinding(ShaderIds.GlyphAtlas[(int)mode], ShaderIds.GlyphAtlasTexelSize[(int)mode])
                .EnsureSubscription(instances[(int)mode]);
            return instances[(int)mode];
        }

        /// <summary>
        /// The smallest tile size that holds span texels per side, or the largest when none does.
        /// </summary>
        public static int ClassifyPixelTileSize(int span)
        {
            foreach (int size in sizes)
                if (size >= span) return size;
            return LargestTileSize;
        }

        /// <summary>
        /// The entry key: the 48-bit hash above the glyph index. Glyph indices are 16-bit, as in
        /// OpenType.
        /// </summary>
        public static long MakeKey(long varHash48, uint glyphIndex)
        {
            if (glyphIndex > ushort.MaxValue)
                throw new ArgumentOutOfRangeException(nameof(glyphIndex), glyphIndex, "A glyph index has 16 bits.");
            return (varHash48 & Hash48Mask) << 16 | glyphIndex;
        }

        /// <summary>
        /// The 48-bit hash a font's own glyphs are filed under: the font data hash in the low 32
        /// bits, 15 bits of the variation hash (0 for the default instance) above, bit 47 clear.
        /// </summary>
        public static long VarHash48(int fontDataHash, int variationHash)
        {
            return (long)(variationHash & VariationHashMask) << 32 | (uint)fontDataHash;
        }

        /// <summary>
        /// The 48-bit hash decoration shapes are filed under for a font. Bit 47 is set, which no
        /// glyph hash has, so shape index 0 never meets the font's glyph 0.
        /// </summary>
        public static long ShapeVarHash48(int fontDataHash)
        {
            return ShapeHashBit | (uint)fontDataHash;
        }

        /// <summary>
        /// The glyph's entry. A new glyph takes a tile of tileSize (one of the atlas's sizes) and
        /// its outline is copied and queued for the next flush; a glyph already present is only
        /// looked up. The outline is in glyph units (box 0..aspect by 0..1), glyphH is the box
        /// height in ems, padNorm the padding per side in box heights, and a positive gridHeight
        /// places the box on a pixel grid with a gridRim-texel margin (see SdfCore.TileTransform).
        /// </summary>
        internal Entry EnsureGlyph(long varHash48, uint glyphIndex, int fontDataHash,
            in GlyphCurveCache.GlyphCurveData data, GlyphCurveCache.Segment[] outline, int tileSize,
            float glyphH, float aspect, in GlyphMetrics metrics, int gridHeight, int gridRim, float padNorm)
        {
            long key = MakeKey(varHash48, glyphIndex);
            if (TryGetEntry(key, out Entry entry))
                return entry;

            TileSlot slot = AllocateTile(tileSize);
            entry = new Entry
            {
                encodedTile = slot.EncodedTile,
                pageIndex = slot.PageIndex,
                key = key,
                fontDataHash = fontDataHash,
                tileSize = tileSize,
                metrics = metrics,
                aspect = aspect,
                glyphH = glyphH,
                padNorm = padNorm,
                gridHeight = gridHeight,
                gridRim = gridRim,
            };
            InsertEntry(key, entry);
            ProtectForBatch(key);

            // An empty glyph is rasterized with no segments, which clears its tile.
            int segmentCount = data.isEmpty || outline == null ? 0 : outline.Length;
            pending.Add(new PendingGlyph
            {
                key = key,
                segmentOffset = pendingSegments.Count,
                segmentCount = segmentCount,
            });
            for (int i = 0; i < segmentCount; i++) pendingSegments.Add(outline[i]);
            return entry;
        }

        /// <summary>
        /// The tile of a font's glyph, its outline read from the font when it is new. An outline
        /// font's box takes a tile of tileSize with padEm of the em around it; a pixel font's box
        /// sits on its pixel grid in the tile PixelGrid.Place sizes for it.
        /// </summary>
        internal Entry EnsureGlyph(UniTextFont.Core font, uint glyphIndex, int tileSize, float padEm)
        {
            long varHash48 = VarHash48(font.Source.DataHash, 0);
            if (TryGetEntry(MakeKey(varHash48, glyphIndex), out Entry entry))
                return entry;
            font.Curves.TryGetGlyph(glyphIndex, out GlyphCurveCache.GlyphCurveData data,
                out GlyphCurveCache.Segment[] outline, out GlyphMetrics metrics);
            float glyphH = data.designHeight / (float)font.UnitsPerEm;
            float aspect = data.isEmpty ? 1f : data.bboxMaxX - data.bboxMinX;
            int gridHeight = 0, gridRim = 0;
            int ppem = font.PixelsPerEm;
            if (ppem > 0 && !data.isEmpty)
            {
                PixelGrid.Place(data.designWidth, data.designHeight, font.UnitsPerEm / (float)ppem, ppem,
                    out _, out gridHeight, out gridRim, out tileSize);
                padEm = 0f;
            }
            float padNorm = glyphH > 0f ? padEm / glyphH : 0f;
            return EnsureGlyph(varHash48, glyphIndex, font.Source.DataHash, in data, outline, tileSize, glyphH,
                aspect, in metrics, gridHeight, gridRim, padNorm);
        }

        /// <summary>
        /// Where the entry's tile starts on its page, in texels. The glyph's box lies inside the
        /// tile as SdfCore.TileTransform places it.
        /// </summary>
        internal void GetTileOrigin(in Entry entry, out int x, out int y)
        {
            DecodeTileXY(entry.encodedTile, entry.tileSize, out x, out y);
        }

        /// <summary>
        /// Rasterizes every pending glyph of both atlases and hands the tiles to the GPU. False
        /// when an upload is left for a later flush.
        /// </summary>
        public static bool Flush()
        {
            bool committed = true;
            foreach (GlyphAtlas atlas in instances)
                if (atlas != null && !atlas.FlushOwn()) committed = false;
            return committed;
        }

        private bool FlushOwn()
        {
            // BeginFrame runs once per frame even when Flush is called several times in it.
            if (frame != CoreLoop.Frame)
            {
                frame = CoreLoop.Frame;
                BeginFrame();
            }
            // Rasterizing comes before FlushPending so that its tiles go up in the same flush.
            BakePending();
            bool committed = FlushPending();
            CommitPresentationAfterPublication();
            return committed;
        }

        private unsafe void BakePending()
        {
            if (pending.Count == 0) return;

            // Glyphs whose entry went since they were ensured are dropped without a bake.
            int count = 0, segmentTotal = 0, tileBytes = 0, largest = 0;
            for (int i = 0; i < pending.Count; i++)
            {
                PendingGlyph glyph = pending[i];
                if (!TryGetEntry(glyph.key, out Entry entry)) continue;
                pending[count++] = glyph;
                segmentTotal += glyph.segmentCount;
                tileBytes += entry.tileSize * entry.tileSize * texelBytes;
                largest = Math.Max(largest, entry.tileSize);
            }
            pending.RemoveRange(count, pending.Count - count);
            if (count == 0)
            {
                pendingSegments.Clear();
                return;
            }

            // One scratch slice per worker, sized for the largest tile; no more workers than tasks.
            int workers = Math.Min(count, Environment.ProcessorCount);
            int scratchPerWorker = mode == UniTextRenderMode.MSDF
                ? SdfCore.MsdfScratchFloatsPerWorker(largest)
                : SdfCore.SdfScratchFloatsPerWorker(largest);
            var segments = new NativeArray<GlyphCurveCache.Segment>(segmentTotal, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);
            var tasks = new NativeArray<SdfCore.GlyphTask>(count, Allocator.TempJob);
            var pointers = new NativeArray<long>(count, Allocator.TempJob);
            var nextTask = new NativeArray<int>(1, Allocator.TempJob);
            var scratch = new NativeArray<float>(workers * scratchPerWorker, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);
            var output = new NativeArray<byte>(tileBytes, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);
            try
            {
                // Every pending outline goes into one array, and every tile into one buffer, back
                // to back in pending order.
                Span<GlyphCurveCache.Segment> gathered = new Span<GlyphCurveCache.Segment>(segments.GetUnsafePtr(), segmentTotal);
                byte* tileData = (byte*)output.GetUnsafePtr();
                int segmentOffset = 0, tileOffset = 0;
                for (int i = 0; i < count; i++)
                {
                    PendingGlyph glyph = pending[i];
                    TryGetEntry(glyph.key, out Entry entry);
                    CollectionsMarshal.AsSpan(pendingSegments).Slice(glyph.segmentOffset, glyph.segmentCount)
                        .CopyTo(gathered.Slice(segmentOffset));
                    DecodeTileXY(entry.encodedTile, entry.tileSize, out int tileX, out int tileY);
                    tasks[i] = new SdfCore.GlyphTask
                    {
                        segmentOffset = segmentOffset,
                        segmentCount = glyph.segmentCount,
                        tileSize = entry.tileSize,
                        aspect = entry.aspect,
                        glyphH = entry.glyphH,
                        pageIndex = entry.pageIndex,
                        tileX = tileX,
                        tileY = tileY,
                        padNorm = entry.padNorm,
                        gridHeight = entry.gridHeight,
                        gridRim = entry.gridRim,
                    };
                    pointers[i] = (long)(tileData + tileOffset);
                    segmentOffset += glyph.segmentCount;
                    tileOffset += entry.tileSize * entry.tileSize * texelBytes;
                }

                if (mode == UniTextRenderMode.MSDF)
                {
                    new MsdfJob
                    {
                        segments = segments,
                        tasks = tasks,
                        taskPointers = pointers,
                        nextTask = nextTask,
                        scratchBuffer = scratch,
                        maxScratchFloatsPerWorker = scratchPerWorker,
                        // Four halves a texel, as RGBAHalf stores them.
                        use8Bit = false,
                    }.Schedule(workers, 1).Complete();
                }
                else
                {
                    new SdfJob
                    {
                        segments = segments,
                        tasks = tasks,
                        taskPointers = pointers,
                        nextTask = nextTask,
                        scratchBuffer = scratch,
                        maxScratchFloatsPerWorker = scratchPerWorker,
                    }.Schedule(workers, 1).Complete();
                }

                tileOffset = 0;
                for (int i = 0; i < count; i++)
                {
                    long key = pending[i].key;
                    int length = tasks[i].tileSize * tasks[i].tileSize * texelBytes;
                    var tile = new byte[length];
                    NativeArray<byte>.Copy(output, tileOffset, tile, 0, length);
                    tiles[key] = tile;
                    if (!uploads.Contains(key)) uploads.Add(key);
                    tileOffset += length;
                }
            }
            finally
            {
                segments.Dispose();
                tasks.Dispose();
                pointers.Dispose();
                nextTask.Dispose();
                scratch.Dispose();
                output.Dispose();
                // The queue is emptied even when rasterizing throws; those entries keep their tile
                // unbaked until the atlas drops them.
                pending.Clear();
                pendingSegments.Clear();
            }
        }

        protected override bool HasConsumerPendingWork => uploads.Count > 0;

        protected override bool FlushPendingWork(ref FlushTransaction transaction)
        {
            // Drops uploads whose entry or tile vanished after the bake.
            for (int i = uploads.Count - 1; i >= 0; i--)
                if (!TryGetEntry(uploads[i], out _) || !tiles.ContainsKey(uploads[i])) uploads.RemoveAt(i);
            var source = new TileUploads(this);
            if (!TryDeliverUploads(ref source, ref transaction)) return false;
            // A delivered tile lives on in the texture, and a repack copies it there; a failed
            // delivery keeps the tiles for the next flush.
            foreach (long key in uploads) tiles.Remove(key);
            uploads.Clear();
            return true;
        }

        protected override void OnEntryDropped(in Entry entry)
        {
            tiles.Remove(entry.key);
            uploads.Remove(entry.key);
        }

        protected override void OnAtlasStateCleared()
        {
            pending.Clear();
            pendingSegments.Clear();
            uploads.Clear();
            tiles.Clear();
        }

        protected override void OnRemoveSweep(Func<Entry, bool> match)
        {
            for (int i = pending.Count - 1; i >= 0; i--)
                if (TryGetEntry(pending[i].key, out Entry entry) && match(entry)) pending.RemoveAt(i);
        }

        public override void Dispose()
        {
            base.Dispose();
            OnAtlasStateCleared();
            // Only the live instance is cleared, so the next GetInstance builds a new atlas.
            if (instances[(int)mode] == this) instances[(int)mode] = null;
        }

        private readonly struct TileUploads : IGpuUploadItems
        {
            private readonly GlyphAtlas atlas;
            internal TileUploads(GlyphAtlas atlas) => this.atlas = atlas;
            public int Count => atlas.uploads.Count;

            public int GetRegions(int index, long slotOffset, Span<GpuUploadRegion> regions, out int bytes)
            {
                atlas.TryGetEntry(atlas.uploads[index], out Entry entry);
                int size = entry.tileSize;
                atlas.DecodeTileXY(entry.encodedTile, size, out int x, out int y);
                bytes = size * size * atlas.texelBytes;
                // Rows are packed tightly, as the jobs write them.
                regions[0] = GpuUploadRegion.ForLayers(
                    0, entry.pageIndex, 1, x, y, size, size, slotOffset, size * atlas.texelBytes, bytes,
                    GpuUploadAspect.Color);
                return 1;
            }

            public unsafe void Write(int start, int count, NativeArray<byte> slot)
            {
                byte* destination = (byte*)slot.GetUnsafePtr();
                for (int i = start; i < start + count; i++)
                {
                    byte[] tile = atlas.tiles[atlas.uploads[i]];
                    fixed (byte* source = tile)
                        UnsafeUtility.MemCpy(destination, source, tile.Length);
                    // Tiles go back to back in upload order, matching the byte counts from
                    // GetRegions.
                    destination += tile.Length;
                }
            }

            public void Submitted(int start, int count) { }
        }

        /// <summary>
        /// A placed glyph: its tile, page and tile size, its metrics in design units, and the box
        /// geometry (aspect, glyphH, padNorm, and for a pixel grid gridHeight and gridRim) that
        /// SdfCore.TileTransform turns into the glyph's texels within the tile.
        /// </summary>
        public struct Entry : IGpuAtlasEntry
        {
            internal int encodedTile;
            internal int pageIndex;
            internal int refCount;
            internal long key;
            /// <summary>The font the glyph or shape belongs to.</summary>
            internal int fontDataHash;
            internal int tileSize;
            internal GlyphMetrics metrics;
            internal float aspect;
            internal float glyphH;
            internal float padNorm;
            internal int gridHeight;
            internal int gridRim;
            int IGpuAtlasEntry.EncodedTile { get => encodedTile; set => encodedTile = value; }
            int IGpuAtlasEntry.PageIndex { get => pageIndex; set => pageIndex = value; }
            int IGpuAtlasEntry.RefCount { get => refCount; set => refCount = value; }
        }

        private struct PendingGlyph
        {
            public long key;
            public int segmentOffset;
            public int segmentCount;
        }
    }
}

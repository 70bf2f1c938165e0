/*
 * Keeps single-channel half-float distance fields baked from sprite alpha, each in a square tile
 * of a shared GPU atlas and mirrored on the CPU. TryReference builds a key from a global
 * generation, the sprite's instance id, a threshold level and a reach tier, reuses a current tile
 * or places one, and queues a bake. Flush then reads the queued sprites' pixels back, bakes every
 * field in one batch, keeps CPU copies, and hands them to the base atlas's upload transaction.
 * Distance answers CPU queries from those copies, finding the tile by the packed values a
 * Placement carries. References are taken inside a CollectKeys scope and returned through Release;
 * the static events bump the generation or mark fields stale and raise Relocated so holders
 * re-reference.
 */
using System;
using System.Collections.Generic;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine;
using UnityEngine.Rendering;

namespace BelraLix
{
    /// <summary>
    /// Per-sprite outline distance fields, baked from the sprite's pixels and held in cells
    /// of a GPU atlas. A sprite references one cell by reference count and gives the cell
    /// back when the last reference releases. Storage is FP16, one channel.
    /// </summary>
    public sealed class ShapeFieldAtlas : GpuAtlas<ShapeFieldAtlas.Entry>
    {
        /// <summary>
        /// Caps a field's longest side in field pixels; Place also caps it at the largest tile
        /// divided by (1 + 2 × reach tier), so the padded field fits in one tile.
        /// </summary>
        public const int MaxField = 192;

        /// <summary>
        /// TryReference rounds reach up to the first tier at or above it: 0.3 picks 0.5, while
        /// anything above 1 and anything at or below 0.125 settle on the last and first tiers.
        /// </summary>
        private static readonly float[] tiers = { .125f, .25f, .5f, 1f };

        private static ShapeFieldAtlas instance;
        private static readonly AtlasGlobalBinding binding = new AtlasGlobalBinding(
            BelraLixShaderIds.ShapeFields, BelraLixShaderIds.ShapeFieldsTexelSize);

        public static ShapeFieldAtlas Instance
        {
            get
            {
                // Created on first use, which is also when the shader binding is subscribed;
                // Dispose clears it so the next access builds a fresh atlas.
                if (instance != null) return instance;
                instance = new ShapeFieldAtlas();
                binding.EnsureSubscription(instance);
                return instance;
            }
        }

        /// <summary>
        /// Raised when held fields were lost, moved or marked stale: a page's content was
        /// lost, a page compacted, or sprite pixels changed. A table holding values that
        /// name cells should re-reference before its next draw.
        /// </summary>
        public static event Action Relocated;

        static ShapeFieldAtlas()
        {
            // The generation sits in a key's top bits, so keys built after the content loss never
            // match entries made before it.
            AnyAtlasContentLost += () => { generation++; NotifyRelocated(); };
            // Compaction moves cells, so every Placement handed out before it names old positions.
            AnyAtlasCompacted += _ => NotifyRelocated();
            PaintRegion.SourcesChanged += Invalidate;
        }

        static void NotifyRelocated()
        {
            Relocated?.Invoke();
        }

        /// <summary>
        /// Tile sides of 64, 128 and 256 stay well under 1024, which Placement.Packed relies on to
        /// carry page and tile size in one float.
        /// </summary>
        private ShapeFieldAtlas() : base(new GpuAtlasConfig
        {
            PageSize = 512,
            Format = TextureFormat.RHalf,
            Linear = true,
            Filter = FilterMode.Bilinear,
            Mips = GpuAtlasMips.None,
            PixelTiles = false,
            TileSizes = new[] { 64, 128, 256 },
            TileGutter = 0,
            Label = nameof(ShapeFieldAtlas),
        })
        {
        }

        /// <summary>
        /// Bakes waiting for the next Flush; Place keeps at most one per key.
        /// </summary>
        private readonly List<PendingBake> pending = new List<PendingBake>();
        private readonly List<long> uploads = new List<long>();
        /// <summary>
        /// CPU copies of baked fields as half-float bits, row-major, tileSize squared values; read
        /// by Distance and by the upload writer.
        /// </summary>
        private readonly Dictionary<long, ushort[]> tiles = new Dictionary<long, ushort[]>();
        /// <summary>
        /// Maps a PlacementKey of page and tile center to the atlas key, so Distance can find a
        /// tile from draw-side parameters alone.
        /// </summary>
        private readonly Dictionary<long, long> tileAt = new Dictionary<long, long>();
        /// <summary>
        /// The sprite behind each key, scanned by Invalidate.
        /// </summary>
        private readonly Dictionary<long, Sprite> sources = new Dictionary<long, Sprite>();
        /// <summary>
        /// Starts at -1 so the first Flush always begins a frame.
        /// </summary>
        private int frame = -1;

        /// <summary>
        /// What a draw needs from one shape: where its cell lies, that cell's edge and the
        /// sprite's, and how far out past the boundary the cell reaches.
        /// </summary>
        public readonly struct Placement
        {
            /// <summary>
            /// Tile center in atlas pixels of its page.
            /// </summary>
            public readonly Vector2 Center;
            /// <summary>
            /// Page index × 1024 + tile size; Distance splits it back apart.
            /// </summary>
            public readonly float Packed;
            /// <summary>
            /// The sprite rect's size scaled into field pixels.
            /// </summary>
            public readonly Vector2 Extent;
            /// <summary>
            /// The margin from field edge to tile edge, as a fraction of the field side.
            /// </summary>
            public readonly float Reach;

            internal Placement(Vector2 center, float packed, Vector2 extent, float reach)
            {
                Center = center;
                Packed = packed;
                Extent = extent;
                Reach = reach;
            }
        }

        /// <summary>
        /// The sprite's field in the atlas, with where its cell lies; false when the sprite
        /// has no outline region. A new or stale field is queued for baking.
        /// <paramref name="reach"/> rounds up to the next tier, and the field is capped at
        /// <see cref="MaxField"/> pixels per side. References taken while a collector is
        /// open are released with <see cref="Release(List{long})"/>.
        /// </summary>
        public bool TryReference(Sprite sprite, float threshold, float reach, out Placement placement)
        {
            if (sprite == null) throw new ArgumentNullException(nameof(sprite));

            // 0.5 gives 128; a threshold of 0 still gives 1, so level never reaches 0.
            byte level = (byte)Mathf.Clamp(Mathf.RoundToInt(threshold * 255f), 1, 255);
            int tier = 0;
            while (tier < tiers.Length - 1 && tiers[tier] < reach) tier++;

            // Bits 48–62 hold the generation's low 15 bits, 16–47 the instance id, 8–15 the level
            // and 0–7 the tier.
            long key = (long)(generation & 0x7FFF) << 48 |
                       (long)(uint)ObjectUtils.GetInstanceIdCompat(sprite) << 16 |
                       (long)level << 8 | tier;

            bool exists = TryGetEntry(key, out Entry entry);
            if (!exists || entry.stale)
            {
                // No reference is taken here, and an existing stale entry is left stale.
                if (!PaintRegion.TryOfOutline(sprite, out PaintRegion region))
                {
                    placement = default;
                    return false;
                }
                entry = Place(key, sprite, region, level, tiers[tier], exists, entry);
            }

            // Outside a collector scope no reference count is added.
            if (collector != null)
            {
                AddRef(key);
                collector.Add(key);
            }
            placement = PlacementOf(entry);
            return true;
        }

        private Entry Place(long key, Sprite sprite, in PaintRegion region, byte level, float share,
                            bool exists, Entry entry)
        {
            // Worked case, 300×200 sprite at tier 1: field = min(300, 192, 256/3) ≈ 85.3, scale ≈
            // 0.284, needed 256, so a 256 tile; a 100×60 sprite at tier 0.5 gets field 100, needed
            // 200, also 256.
            Rect rect = sprite.rect;
            int max = tileSizes[tileSizes.Length - 1];
            float field = Mathf.Min(Mathf.Min(Mathf.Max(rect.width, rect.height), MaxField),
                                    max / (1f + 2f * share));
            float scale = field / Mathf.Max(rect.width, rect.height);
            float needed = field * (1f + 2f * share);
            int tileSize = max;
            for (int i = 0; i < tileSizes.Length; i++)
                if (tileSizes[i] >= needed) { tileSize = tileSizes[i]; break; }

            // A stale entry drops its index and old CPU copy first, since its cell may move or
            // change size.
            if (exists)
            {
                Unindex(key);
                tiles.Remove(key);
                RelocateEntry(key, tileSize, ref entry);
            }
            else
            {
                TileSlot slot = AllocateTile(tileSize);
                entry = new Entry
                {
                    encodedTile = slot.EncodedTile,
                    pageIndex = slot.PageIndex,
                    key = key,
                };
            }
            entry.tileSize = tileSize;
            entry.extent = rect.size * scale;
            // For a 256 tile around a 100-pixel field this is 0.78.
            entry.rim = (tileSize * 0.5f - field * 0.5f) / Mathf.Max(field, 1f);
            entry.stale = false;
            if (exists) UpdateEntry(key, entry); else InsertEntry(key, entry);
            ProtectForBatch(key);

            // Replaces any earlier bake for this key, keeping only the newest region and
            // threshold.
            for (int i = pending.Count - 1; i >= 0; i--)
                if (pending[i].key == key) pending.RemoveAt(i);
            pending.Add(new PendingBake { key = key, sprite = sprite, region = region,
                                          threshold = level / 255f });
            sources[key] = sprite;
            Index(key, entry);
            return entry;
        }

        /// <summary>
        /// Marks stale the stored field of every sprite whose pixels a rewrite reported by
        /// <paramref name="affected"/> may have changed, or whose sprite is gone. It stays
        /// resident until the next reference rebakes it.
        /// </summary>
        private static void Invalidate(Func<Sprite, bool> affected)
        {
            // Nothing is resident before the first instance exists.
            if (instance == null) return;
            bool any = false;
            foreach (KeyValuePair<long, Sprite> source in instance.sources)
            {
                // Destroyed sprites compare equal to null under Unity and are always marked.
                if (source.Value != null && !affected(source.Value)) continue;
                // By reference, so the stale flag is written into the stored entry rather than a
                // copy.
                ref Entry entry = ref instance.TryGetEntryRef(source.Key, out bool exists);
                if (!exists) continue;
                entry.stale = true;
                any = true;
            }
            // Relocated fires only when at least one entry was marked.
            if (any) NotifyRelocated();
        }

        /// <summary>
        /// Distance, in pixels, from <paramref name="p"/> to the outline of the sprite
        /// whose cell is at <paramref name="prm"/>'s packed placement coordinates. The field
        /// is sampled as a cubic B-spline of the grid of stored values, gradient-corrected under
        /// anisotropic scale; outside the padded field the distance past its edge is added.
        /// </summary>
        internal float Distance(Vector2 p, Vector4 prm, float aux)
        {
            if (SystemInfo.graphicsDeviceType == GraphicsDeviceType.Null)
                throw new NotSupportedException(
                    "A sprite outline's field is baked from pixels read back through the GPU, and this process runs " +
                    "without a graphics device, so the outline cannot be measured on the CPU.");
            // Undoes Placement.Packed: z = 2×1024 + 128 gives page 2, size 128.
            int page = Mathf.FloorToInt(prm.z / 1024f);
            // A tile not indexed or not yet baked reads as very far away.
            if (!tileAt.TryGetValue(PlacementKey(page, new Vector2(prm.x, prm.y)), out long key) ||
                !tiles.TryGetValue(key, out ushort[] tile)) return 1e6f;
            int size = Mathf.RoundToInt(prm.z - page * 1024f);
            // Per-axis scale from p's units into field pixels, whose y part comes in separately as
            // aux.
            Vector2 e = new Vector2(prm.w, aux);
            Vector2 q = Vector2.Scale(p, e);
            // Clamping two texels inside the edge keeps every spline tap within the tile; the
            // clamped-off part returns as (q − c).magnitude.
            float border = size * 0.5f - 2f;
            Vector2 c = new Vector2(Mathf.Clamp(q.x, -border, border), Mathf.Clamp(q.y, -border, border));
            // Shifts field coordinates so the tile center lands at texel (size/2 − 0.5).
            Vector2 u = c + Vector2.one * (size * 0.5f - 0.5f);
            Vector2 t = new Vector2(Mathf.Floor(u.x), Mathf.Floor(u.y));
            Vector2 f = u - t;
            Vector2 f2 = Vector2.Scale(f, f), f3 = Vector2.Scale(f2, f);
            // Cubic B-spline weights; the four per axis sum to 1, so two bilinear taps per axis,
            // placed at weight-proportioned offsets, reproduce the 4×4 filter.
            Vector2 w0 = (Vector2.one - 3f * f + 3f * f2 - f3) / 6f;
            Vector2 w1 = (4f * Vector2.one - 6f * f2 + 3f * f3) / 6f;
            Vector2 w2 = f3 / 6f;
            Vector2 w = w0 + w1, v = Vector2.one - w;
            Vector2 t0 = t - Vector2.one + new Vector2(w1.x / w.x, w1.y / w.y), t1 = t + Vector2.one + new Vector2(w2.x / v.x, w2.y / v.y);
            float value = w.y * (w.x * Bilinear(tile, size, t0.x, t0.y) + v.x * Bilinear(tile, size, t1.x, t0.y)) +
                          v.y * (w.x * Bilinear(tile, size, t0.x, t1.y) + v.x * Bilinear(tile, size, t1.x, t1.y)) + (q - c).magnitude;
            // Equal scales divide out directly.
            float scale = e.x;
            if (Mathf.Abs(e.x - e.y) > 1e-4f * e.x)
            {
                // Central differences give the field's gradient at the sample.
                Vector2 gradient = new Vector2(Bilinear(tile, size, u.x + 1f, u.y) - Bilinear(tile, size, u.x - 1f, u.y),
                                               Bilinear(tile, size, u.x, u.y + 1f) - Bilinear(tile, size, u.x, u.y - 1f));
                // Takes the scale along the gradient direction; with zero gradient the epsilons
                // leave sqrt(e.x × e.y), the geometric mean.
                scale = Mathf.Sqrt((Vector2.Scale(e, gradient).sqrMagnitude + 1e-4f * e.x * e.y) / (gradient.sqrMagnitude + 1e-4f));
            }
            return value / scale;
        }

        private static float Bilinear(ushort[] tile, int size, float x, float y)
        {
            // Clamping the base to size − 2 keeps the +1 neighbours inside, and clamping the
            // fractions holds the edge value beyond the tile.
            int x0 = Mathf.Clamp(Mathf.FloorToInt(x), 0, size - 2);
            int y0 = Mathf.Clamp(Mathf.FloorToInt(y), 0, size - 2);
            float fx = Mathf.Clamp01(x - x0), fy = Mathf.Clamp01(y - y0);
            int i = y0 * size + x0;
            float a = Mathf.Lerp(Mathf.HalfToFloat(tile[i]), Mathf.HalfToFloat(tile[i + 1]), fx);
            float b = Mathf.Lerp(Mathf.HalfToFloat(tile[i + size]), Mathf.HalfToFloat(tile[i + size + 1]), fx);
            return Mathf.Lerp(a, b, fy);
        }

        /// <summary>
        /// Bakes every pending field and hands the resulting tiles to the GPU.
        /// </summary>
        public static bool Flush()
        {
            // With no atlas there is nothing to bake, which counts as done.
            if (instance == null) return true;
            ShapeFieldAtlas atlas = instance;
            // BeginFrame runs once per CoreLoop frame however often Flush is called.
            if (atlas.frame != CoreLoop.Frame)
            {
                atlas.frame = CoreLoop.Frame;
                atlas.BeginFrame();
            }
            atlas.BakePending();
            // The result is the base atlas's commit result.
            bool committed = atlas.FlushPending();
            atlas.CommitPresentationAfterPublication();
            return committed;
        }

        private void BakePending()
        {
            if (pending.Count == 0) return;

            // Compacts pending in place, so after the loop pending[i] and requests[i] describe the
            // same bake.
            SpritePixelReader.Request[] requests = new SpritePixelReader.Request[pending.Count];
            int count = 0;
            for (int i = 0; i < pending.Count; i++)
            {
                PendingBake bake = pending[i];
                // Destroyed sprites, missing textures and dropped entries are skipped without a
                // bake.
                if (bake.sprite == null || bake.region.Texture == null ||
                    !TryGetEntry(bake.key, out Entry entry))
                    continue;
                PaintRegion region = bake.region;
                float scale = entry.extent.x / region.Size.x;
                Rect uv = region.StoredUv;
                Vector2 textureSize = Vector2.Scale(uv.size,
                    new Vector2(region.Texture.width, region.Texture.height));
                // Readback resolution is the longest texel side of the stored UV rect times the
                // field scale, at least 1: a 512×256 texel rect at scale 0.5 gives 256.
                requests[count] = new SpritePixelReader.Request(
                    region.Texture, uv.min, uv.max,
                    Mathf.Max(1, Mathf.CeilToInt(Mathf.Max(textureSize.x, textureSize.y) * scale)))
                {
                    meshPositions = region.MaskPositions,
                    meshTriangles = region.MaskTriangles,
                };
                pending[count++] = bake;
            }
            pending.RemoveRange(count, pending.Count - count);
            if (count == 0) return;

            SpritePixelReader.Read(requests.AsSpan(0, count));

            // Totals size the three shared buffers before any bake is written.
            int planeTotal = 0, outputTotal = 0;
            for (int i = 0; i < count; i++)
            {
                planeTotal += requests[i].width * requests[i].height;
                TryGetEntry(pending[i].key, out Entry entry);
                outputTotal += entry.tileSize * entry.tileSize;
            }
            NativeBuffer<byte> plane = default;
            NativeBuffer<AlphaFieldBaker.Task> tasks = default;
            NativeBuffer<ushort> outputs = default;
            NativeBuffer.SetCount(ref plane, planeTotal);
            NativeBuffer.SetCount(ref tasks, count);
            NativeBuffer.SetCount(ref outputs, outputTotal);
            NativeArray<byte> planeData = NativeBuffer.AsNativeArray(ref plane);
            NativeArray<AlphaFieldBaker.Task> taskData = NativeBuffer.AsNativeArray(ref tasks);
            NativeArray<ushort> outputData = NativeBuffer.AsNativeArray(ref outputs);
            try
            {
                int po = 0, oo = 0;
                for (int i = 0; i < count; i++)
                {
                    ref SpritePixelReader.Request request = ref requests[i];
                    TryGetEntry(pending[i].key, out Entry entry);
                    int length = request.width * request.height;
                    // Pixels come back four bytes each; only byte 3, alpha, goes into the plane.
                    for (int p = 0; p < length; p++) planeData[po + p] = request.pixels[p * 4 + 3];
                    // Nulled after returning so the finally block does not return it twice.
                    ArrayPool<byte>.Return(request.pixels);
                    request.pixels = null;

                    PendingBake bake = pending[i];
                    Rect region = bake.region.Placement;
                    // Offsets the scaled sprite rect so it sits centered in the tile, then maps
                    // the region's placement into tile pixels.
                    Vector2 inner = (new Vector2(entry.tileSize, entry.tileSize) - entry.extent) * .5f;
                    taskData[i] = new AlphaFieldBaker.Task
                    {
                        planeOffset = po,
                        planeWidth = request.width,
                        planeHeight = request.height,
                        tileSize = entry.tileSize,
                        placement = new Rect(inner + Vector2.Scale(region.position, entry.extent),
                                             Vector2.Scale(region.size, entry.extent)),
                        iso = pending[i].threshold,
                        outputOffset = oo,
                    };
                    po += length;
                    oo += entry.tileSize * entry.tileSize;
                }

                AlphaFieldBaker.Bake(planeData, taskData, outputData);

                for (int i = 0; i < count; i++)
                {
                    long key = pending[i].key;
                    TryGetEntry(key, out Entry entry);
                    int tileLength = entry.tileSize * entry.tileSize;
                    // An existing array is reused when its length still matches.
                    if (!tiles.TryGetValue(key, out ushort[] tile) || tile.Length != tileLength)
                        tiles[key] = tile = new ushort[tileLength];
                    NativeArray<ushort>.Copy(outputData, taskData[i].outputOffset, tile, 0,
                        tileLength);
                    uploads.Add(key);
                }
            }
            finally
            {
                // On failure, any pixel arrays not yet returned go back to the pool, and the
                // pending bakes are dropped, not retried.
                for (int i = 0; i < count; i++)
                    if (requests[i].pixels != null) ArrayPool<byte>.Return(requests[i].pixels);
                NativeBuffer.ReleaseNativeArray(ref planeData);
                NativeBuffer.ReleaseNativeArray(ref taskData);
                NativeBuffer.ReleaseNativeArray(ref outputData);
                NativeBuffer.Dispose(ref plane);
                NativeBuffer.Dispose(ref tasks);
                NativeBuffer.Dispose(ref outputs);
                pending.Clear();
            }
        }

        protected override bool HasConsumerPendingWork => uploads.Count > 0;

        protected override bool FlushPendingWork(ref FlushTransaction transaction)
        {
            // Uploads whose entry or CPU tile has gone are removed, since GetRegions and Write
            // index both.
            for (int i = uploads.Count - 1; i >= 0; i--)
            {
                if (!TryGetEntry(uploads[i], out _) || !tiles.ContainsKey(uploads[i])) uploads.RemoveAt(i);
            }
            var source = new TileUploads(this);
            // If delivery fails, uploads stay queued for the next Flush.
            if (!TryDeliverUploads(ref source, ref transaction)) return false;
            uploads.Clear();
            return true;
        }

        /// <summary>
        /// Clears every CPU-side record for the key, so Distance and Invalidate stop seeing it.
        /// </summary>
        protected override void OnEntryDropped(in Entry entry)
        {
            tiles.Remove(entry.key);
            sources.Remove(entry.key);
            Unindex(entry.key);
        }

        /// <summary>
        /// The tile's center changed, so its lookup key must be rebuilt.
        /// </summary>
        protected override void OnTilePlaced(long key, in Entry entry)
        {
            Unindex(key);
            Index(key, entry);
        }

        protected override void OnAtlasStateCleared()
        {
            pending.Clear();
            uploads.Clear();
            tiles.Clear();
            tileAt.Clear();
            sources.Clear();
        }

        /// <summary>
        /// Pending bakes for entries the base is removing are dropped before they reach
        /// BakePending.
        /// </summary>
        protected override void OnRemoveSweep(Func<Entry, bool> match)
        {
            for (int i = pending.Count - 1; i >= 0; i--)
                if (TryGetEntry(pending[i].key, out Entry entry) && match(entry)) pending.RemoveAt(i);
        }

        private readonly struct TileUploads : IGpuUploadItems
        {
            private readonly ShapeFieldAtlas atlas;
            internal TileUploads(ShapeFieldAtlas atlas) => this.atlas = atlas;
            public int Count => atlas.uploads.Count;
            /// <summary>
            /// One region per tile with a row pitch of size × 2 bytes; a 256 tile is 131072 bytes.
            /// </summary>
            public int GetRegions(int index, long slotOffset, Span<GpuUploadRegion> regions, out int bytes)
            {
                atlas.TryGetEntry(atlas.uploads[index], out Entry entry);
                int size = entry.tileSize;
                atlas.DecodeTileXY(entry.encodedTile, size, out int x, out int y);
                bytes = size * size * sizeof(ushort);
                regions[0] = GpuUploadRegion.ForLayers(
                    0, entry.pageIndex, 1, x, y, size, size, slotOffset, size * 2, bytes,
                    GpuUploadAspect.Color);
                return 1;
            }
            /// <summary>
            /// Tiles are copied back to back in upload order, each exactly the bytes GetRegions
            /// reported.
            /// </summary>
            public unsafe void Write(int start, int count, NativeArray<byte> slot)
            {
                byte* destination = (byte*)slot.GetUnsafePtr();
                for (int i = start; i < start + count; i++)
                {
                    ushort[] tile = atlas.tiles[atlas.uploads[i]];
                    fixed (ushort* source = tile)
                        UnsafeUtility.MemCpy(destination, source, (long)tile.Length * sizeof(ushort));
                    destination += tile.Length * sizeof(ushort);
                }
            }
            public void Submitted(int start, int count) { }
        }

        public struct Entry : IGpuAtlasEntry
        {
            internal int encodedTile;
            internal int pageIndex;
            internal int refCount;
            internal long key;
            internal int tileSize;
            internal Vector2 extent;
            /// <summary>
            /// Copied into Placement.Reach.
            /// </summary>
            internal float rim;
            /// <summary>
            /// Set by Invalidate; the next TryReference rebakes in place instead of reusing.
            /// </summary>
            internal bool stale;
            int IGpuAtlasEntry.EncodedTile { get => encodedTile; set => encodedTile = value; }
            int IGpuAtlasEntry.PageIndex { get => pageIndex; set => pageIndex = value; }
            int IGpuAtlasEntry.RefCount { get => refCount; set => refCount = value; }
        }

        /// <summary>
        /// Opens a collector for <see cref="TryReference"/>: every key named while it is
        /// open is referenced and appended to <paramref name="keys"/>.
        /// </summary>
        public static KeyScope CollectKeys(List<long> keys)
        {
            if (keys == null) throw new ArgumentNullException(nameof(keys));
            // Only one scope may be open at a time, since the collector is static.
            if (collector != null) throw new InvalidOperationException("A shape field scope is already open.");
            collector = keys;
            return new KeyScope();
        }

        public readonly struct KeyScope : IDisposable
        {
            /// <summary>
            /// Closing the scope only stops collecting; references already taken stay until
            /// Release.
            /// </summary>
            public void Dispose() => collector = null;
        }

        /// <summary>
        /// Returns one reference per key, the releasing side of the scope above.
        /// </summary>
        public static void Release(List<long> keys)
        {
            // Each key gives back one reference; when the atlas is gone the list is simply
            // cleared.
            if (keys.Count > 0)
            {
                if (instance != null)
                    for (int i = 0; i < keys.Count; i++) instance.Release(keys[i]);
                keys.Clear();
            }
        }

        private static List<long> collector;
        /// <summary>
        /// Bumped on content loss; wraps within the 15 bits the key keeps.
        /// </summary>
        private static int generation;

        private void Index(long key, in Entry entry)
        {
            Placement placement = PlacementOf(entry);
            // Overwrites any key already indexed at the same page and center.
            tileAt[PlacementKey(entry.pageIndex, placement.Center)] = key;
        }

        private void Unindex(long key)
        {
            // Linear scan; Place and OnTilePlaced unindex before indexing, so a key has one
            // mapping and the first match ends it.
            foreach (KeyValuePair<long, long> pair in tileAt)
                if (pair.Value == key) { tileAt.Remove(pair.Key); return; }
        }

        private Placement PlacementOf(in Entry entry)
        {
            DecodeTileXY(entry.encodedTile, entry.tileSize, out int x, out int y);
            return new Placement(new Vector2(x + entry.tileSize * .5f, y + entry.tileSize * .5f),
                entry.pageIndex * 1024f + entry.tileSize, entry.extent, entry.rim);
        }

        private static long PlacementKey(int page, Vector2 center)
        {
            // Page 1, center (128, 384) gives 1<<32 | 256<<16 | 768; doubled centers keep
            // half-pixel positions distinct and fit 16 bits for a 512 page.
            return (long)page << 32 | (long)Mathf.RoundToInt(center.x * 2f) << 16 |
                   Mathf.RoundToInt(center.y * 2f);
        }

        public override void Dispose()
        {
            base.Dispose();
            pending.Clear();
            uploads.Clear();
            tiles.Clear();
            tileAt.Clear();
            sources.Clear();
            // Only the live singleton clears the static reference.
            if (instance == this) instance = null;
        }

        private struct PendingBake
        {
            public long key;
            public Sprite sprite;
            public PaintRegion region;
            public float threshold;
        }
    }
}

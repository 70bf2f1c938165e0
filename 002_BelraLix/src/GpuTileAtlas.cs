/*
 * Two GPU-side stores live here: a tile atlas that hands out reference-counted placements under
 * long keys and turns them into gutter-free UV rects, and a row texture that batches touched rows
 * and uploads only those through a ticketed upload target. For the row texture, callers Touch rows
 * during a paint, then call TryFlush with the row count, the live row count and a writer callback.
 * TryFlush frees retired storage, audits tickets, replaces or re-registers the texture when
 * needed, writes the rows and publishes the result to a global shader texture. Old generations are
 * queued as retired until their upload targets report released, and only then destroyed.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace BelraLix
{
    // Pixel-tile GPU atlas. Identity is a long cache key rather than texture
    // colors or a pixel hash.

    // Creation settings for the GPU atlas.
    public sealed class GpuAtlasConfig
    {
        public int PageSize = 2048;
        public TextureFormat Format = TextureFormat.RGBA32;
        public bool Linear = true;
        public FilterMode Filter = FilterMode.Bilinear;
        public bool PixelTiles = true;
        public float MipMapBias;
        public GpuAtlasMips Mips;
        public int[] TileSizes;
        /// <summary>
        /// Texels trimmed from every side of a tile in GetTileUv; a 32-texel tile with gutter 1
        /// yields a 30-texel rect.
        /// </summary>
        public int TileGutter;
        public string Label;
        public CatZone? LogZone;
        public string MaxLodShaderProperty;
    }

    // Placement record: encoded tile, page and reference count.
    public struct GpuTilePlacement : IGpuAtlasEntry
    {
        public int EncodedTile { get; set; }
        public int PageIndex { get; set; }
        public int RefCount { get; set; }
    }

    public sealed class GpuTileAtlas : GpuAtlas<GpuTilePlacement>
    {
        public GpuTileAtlas(GpuAtlasConfig config) : base(config) { }

        // Acquire a retained claim, supplying/refreshing content when provided.
        public GpuTilePlacement Rent(long key, byte[] pixels = null,
            int w = 0, int h = 0, bool isBGRA = false)
        {
            // A first-time key gets a placement built from the supplied pixels, while a known key
            // only rewrites content when pixels are given; both paths then raise the reference
            // count, including the insert.
            if (!TryGetEntry(key, out var placed))
                placed = EnsureTilePixels(key, default, pixels, w, h, isBGRA);
            else if (pixels != null)                          // content refresh
                TryUpdateTilePixels(key, pixels, w, h, isBGRA);
            AddRef(key);
            return placed;
        }

        // Placement → UV conversion: the texel rect inside the tile, without
        // its gutter.
        public Rect GetTileUv(in GpuTilePlacement placement)
        {
            // Example: on a 2048 page, a 64-texel tile at tileX 128 with gutter 2 gives u =
            // 130/2048 and width 60/2048.
            int sz = TileSizeFromEncoded(placement.EncodedTile);
            DecodeTileXY(placement.EncodedTile, sz, out int tileX, out int tileY);
            float invPage = InversePageSize;
            int gutter = config.TileGutter;
            return new Rect(
                (tileX + gutter) * invPage, (tileY + gutter) * invPage,
                (sz - 2 * gutter) * invPage, (sz - 2 * gutter) * invPage);
        }
    }

    // GPU metadata shelf. A long-lived row texture is repainted in place as
    // rows are touched; only the touched rows are uploaded.
    internal sealed class GpuRowTexture
    {
        /// <summary>
        /// One storage generation: a texture, the upload target registered for it and its row
        /// count; current is the one being written, published the one bound to shaders.
        /// </summary>
        private struct Generation
        {
            public Texture2D texture;
            public GpuUploadTarget target;
            public int rows;
        }

        // Destination is native upload storage for exactly one row.
        internal delegate void RowWriter(int row, Span<byte> destination);

        /// <summary>
        /// Adapts a list of row indices to the upload interface, one item per row.
        /// </summary>
        private readonly struct RowUploads : IGpuUploadItems
        {
            private readonly System.Collections.Generic.List<int> rows;
            private readonly RowWriter write;
            private readonly int width;
            private readonly int rowBytes;

            internal RowUploads(
                System.Collections.Generic.List<int> rows, RowWriter write, int width, int rowBytes)
            {
                this.rows = rows;
                this.write = write;
                this.width = width;
                this.rowBytes = rowBytes;
            }

            public int Count => rows.Count;

            /// <summary>
            /// Each item maps to exactly one region, full width and one texel tall at its row,
            /// starting at slotOffset in the staging slot, so regions must hold at least one entry.
            /// </summary>
            public int GetRegions(
                int index, long slotOffset, Span<GpuUploadRegion> regions, out int bytes)
            {
                bytes = rowBytes;
                regions[0] = GpuUploadRegion.ForTexture2D(
                    0, 0, rows[index], width, 1, slotOffset, rowBytes,
                    GpuUploadAspect.Color);
                return 1;
            }

            /// <summary>
            /// The slot holds count rows back to back; row i starts at i * rowBytes, computed in
            /// long so the offset cannot overflow int. With rowBytes 1024, the fourth row starts at
            /// 3072.
            /// </summary>
            public unsafe void Write(
                int start, int count, Unity.Collections.NativeArray<byte> slot)
            {
                byte* base_ = (byte*)Unity.Collections.LowLevel.Unsafe
                    .NativeArrayUnsafeUtility.GetUnsafePtr(slot);
                for (int i = 0; i < count; i++)
                    write(rows[start + i],
                        new Span<byte>(base_ + (long)i * rowBytes, rowBytes));
            }

            public void Submitted(int start, int count) { }
        }

        private const int TicketCapacity = 64;

        private readonly string name;
        private readonly int width;
        private readonly UnityEngine.Experimental.Rendering.GraphicsFormat format;
        private readonly FilterMode filter;
        private readonly int textureId;
        private readonly int? rowCountId;
        private readonly int rowBytes;

        /// <summary>
        /// A set, so touching a row twice before a flush queues it once.
        /// </summary>
        private readonly System.Collections.Generic.HashSet<int> pending = new();
        private readonly System.Collections.Generic.List<int> rowsToWrite = new();
        private PooledBuffer<Generation> retired;
        private Generation current;
        private Generation published;
        private readonly GpuUploadTickets tickets =
            new GpuUploadTickets(TicketCapacity);
        private bool rewriteAll;
        private bool storageLost;
        /// <summary>
        /// Mirrors pending.Count so IsDelivered can check for queued rows without reading the set.
        /// </summary>
        private volatile int pendingCount;

        internal GpuRowTexture(
            string name, int width, TextureFormat format, bool linear,
            FilterMode filter, int textureId, int? rowCountId)
        {
            this.name = name;
            this.width = width;
            this.format = UnityEngine.Experimental.Rendering.GraphicsFormatUtility
                .GetGraphicsFormat(format, !linear);
            this.filter = filter;
            this.textureId = textureId;
            this.rowCountId = rowCountId;
            // Bytes in one row: block size times width, checked so an overflow throws; RGBA32 at
            // width 256 gives 4 * 256 = 1024.
            rowBytes = checked((int)UnityEngine.Experimental.Rendering.GraphicsFormatUtility
                .GetBlockSize(this.format) * width);
        }

        /// <summary>
        /// True only when nothing is queued, no forced rewrite or storage loss is pending, shaders
        /// see the current texture, and either no texture exists or its target is active.
        /// </summary>
        internal bool IsDelivered =>
            pendingCount == 0 && !rewriteAll && !storageLost &&
            ReferenceEquals(published.texture, current.texture) &&
            (current.target is null
                ? current.texture is null
                : current.target.State == GpuUploadTargetState.Active);

        /// <summary>
        /// Settled further requires no outstanding upload tickets and no retired generations still
        /// awaiting destruction.
        /// </summary>
        internal bool IsSettled => IsDelivered && tickets.Count == 0 && retired.count == 0;

        // The only synchronous work the layout layer owes a paint frame. Record
        // a content transition; TryFlush owns registration, publication and
        // repair.
        internal void Touch(int row)
        {
            // No GPU work happens here; the row is just recorded for the next TryFlush.
            pending.Add(row);
            pendingCount = pending.Count;
        }

        internal bool TryFlush(int rowCount, int liveRows, RowWriter write)
        {
            if (rowCount <= 0)
                throw new ArgumentOutOfRangeException(nameof(rowCount), rowCount,
                    name + ": storage needs at least one row.");

            // An empty retained shelf stays a null delivered shader binding.
            if (IsSettled && (current.texture is null || current.rows == rowCount))
                return true;

            // Retired generations whose targets have released are destroyed before any new storage
            // is made.
            ReleaseRetired();
            if (!tickets.TryAudit(out var auditError, out _))
                Observe(auditError);
            // New storage is made when storage is lost, none exists, the row count changed or the
            // target went stale; Replace also forces a rewrite of every live row.
            if (storageLost || current.texture == null || current.rows != rowCount ||
                current.target is { State: GpuUploadTargetState.Stale })
                Replace(rowCount);
            // A non-terminal registration failure returns false with pending rows kept, so the
            // next flush retries.
            if (!EnsureRegistered())
                return false;
            if (rewriteAll)
                for (int r = 0; r < liveRows; r++) pending.Add(r);

            rowsToWrite.Clear();
            // Rows at or beyond liveRows are dropped: with liveRows 10 and pending {3, 12}, only
            // row 3 is written, and 12 is discarded when pending is cleared.
            foreach (int row in pending)
                if (row < liveRows) rowsToWrite.Add(row);
            // On failure pending is left intact and Complete is skipped, so shaders keep the
            // previously published texture.
            if (rowsToWrite.Count > 0 && !TryWrite(rowsToWrite, write))
                return false;
            Complete();
            pending.Clear();
            pendingCount = 0;
            return true;
        }

        internal void Release()
        {
            // Tickets are cleared before retiring; published is retired separately only if it
            // differs from current, so one generation is never queued twice. rewriteAll makes the
            // next TryFlush rebuild from scratch.
            tickets.Clear();
            Shader.SetGlobalTexture(textureId, (Texture)null);
            if (!ReferenceEquals(published.texture, current.texture))
                Retire(published);
            Retire(current);
            current = default;
            published = default;
            rewriteAll = true;
            storageLost = false;
            ReleaseRetired();
        }

        private bool TryWrite(System.Collections.Generic.List<int> rows, RowWriter write)
        {
            var uploads = new RowUploads(rows, write, width, rowBytes);
            GpuUploadDelivery.Report report = default;
            if (GpuUploadDelivery.TryDeliver(
                current.target, tickets, ref uploads, ref report, out var error))
                return true;

            // An audit failure only adjusts state through Observe; any other failure goes to
            // Reject, which may throw.
            if (report.auditFailed) Observe(error); else Reject(error, report.contentMayHaveChanged);
            return false;
        }

        private void Complete()
        {
            rewriteAll = false;
            // Publishing always adopts current, but shader bindings and the row-count float change
            // only when the texture itself changed, and the superseded generation is retired.
            var previous = published;
            published = current;
            if (ReferenceEquals(previous.texture, current.texture)) return;
            Shader.SetGlobalTexture(textureId, current.texture);
            if (rowCountId is { } id)
                Shader.SetGlobalFloat(id, current.rows);
            Retire(previous);
        }

        // The previous generation is retired, so its pixels stay alive until
        // its upload target has been released.
        private void Replace(int rowCount)
        {
            var original = current;
            current = new Generation
            {
                texture = CreateStorage(rowCount),
                rows = rowCount,
            };
            rewriteAll = true;
            storageLost = false;
            // If the outgoing texture is still bound to shaders it stays published: its target is
            // closed and the closed target copied into published, so Complete later retires it
            // together with that target.
            if (ReferenceEquals(original.texture, published.texture))
            {
                original.target?.Close();
                published.target = original.target;
                return;
            }
            Retire(original);
        }

        private Texture2D CreateStorage(int rowCount)
        {
            // Pixels are neither initialized nor uploaded at creation, and Apply drops the CPU
            // copy, so content arrives only through the row upload path.
            var texture = new Texture2D(width, rowCount, format,
                UnityEngine.Experimental.Rendering.TextureCreationFlags.DontInitializePixels |
                UnityEngine.Experimental.Rendering.TextureCreationFlags.DontUploadUponCreate)
            {
                name = name,
                filterMode = filter,
                wrapMode = TextureWrapMode.Clamp,
                hideFlags = HideFlags.HideAndDontSave,
            };
            texture.Apply(updateMipmaps: false, makeNoLongerReadable: true);
            // The realized texture must match the requested format, size and non-readable state;
            // otherwise it is destroyed and the mismatch reported in the exception.
            if (texture.graphicsFormat == format &&
                texture.width == width && texture.height == rowCount &&
                !texture.isReadable)
                return texture;

            string realized = $"{texture.graphicsFormat} {texture.width}×{texture.height}, readable={texture.isReadable}";
            ObjectUtils.SafeDestroy(texture);
            throw new InvalidOperationException(
                $"{name}: storage realization failed: requested {format} {width}×{rowCount}; realized {realized}.");
        }

        private bool EnsureRegistered()
        {
            // An active target is reused; anything else is closed and replaced by a fresh
            // registration.
            if (current.target is { State: GpuUploadTargetState.Active })
                return true;

            current.target?.Close();
            current.target = null;
            if (GpuUpload.TryRegister(
                current.texture, out var target, out var failure))
            {
                current.target = target;
                return true;
            }
            // Non-terminal failures are retried on a later flush; a terminal failure on a texture
            // with no native storage marks it lost so the next flush replaces it; any other
            // terminal failure throws.
            if (!GpuUploadDelivery.IsTerminal(failure))
                return false;
            if (GpuUploadDelivery.HasNoNativeStorage(current.texture))
            {
                storageLost = true;
                return false;
            }
            throw new InvalidOperationException(
                name + ": GPU upload target registration failed (" +
                GpuUpload.Describe(failure) + ").");
        }

        /// <summary>
        /// A graphics recovery means the texture must be rebuilt; any other audit error forces all
        /// live rows to be rewritten into the existing texture.
        /// </summary>
        private void Observe(GpuUploadError failure)
        {
            if (GpuUploadDelivery.IsGraphicsRecovery(failure))
            {
                storageLost = true;
                return;
            }
            rewriteAll = true;
        }

        // Terminal failures throw. A graphics recovery marks the storage lost;
        // otherwise all rows are rewritten only when content may have changed.
        private void Reject(GpuUploadError error, bool contentMayHaveChanged)
        {
            if (GpuUploadDelivery.IsTerminal(error))
                throw new InvalidOperationException(
                    name + ": GPU upload failed (" + GpuUpload.Describe(error) + ").");
            if (GpuUploadDelivery.IsGraphicsRecovery(error))
            {
                storageLost = true;
                return;
            }
            if (contentMayHaveChanged) rewriteAll = true;
        }

        private void Retire(Generation generation)
        {
            // An empty generation is skipped. The target is closed now, but the texture is
            // destroyed only once that target reports released.
            if (generation.texture is null && generation.target == null) return;
            generation.target?.Close();
            PooledBuffer.Add(ref retired, generation);
        }

        private void ReleaseRetired()
        {
            // Walks backwards so RemoveAt does not skip the next entry; a generation without a
            // target is destroyed right away.
            for (int i = retired.count - 1; i >= 0; i--)
            {
                Generation generation = retired[i];
                if (generation.target is null || generation.target.IsReleased)
                {
                    ObjectUtils.SafeDestroy(generation.texture);
                    PooledBuffer.RemoveAt(ref retired, i);
                }
            }
        }
    }
}

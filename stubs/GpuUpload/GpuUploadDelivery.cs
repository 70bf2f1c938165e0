// Stand-in for the delivery of a native texture sub-upload plugin, which is not here: the plugin's C# side
// (002_BelraLix/src/GpuUpload.cs and the GpuUpload* types beside it) hands it the regions, and it writes them at once
// into the stand-in texture's device memory (UnityEngine.StandIn.Gpu.Memory) instead of through a graphics device.
// Written from its callers (GpuAtlas, GpuTileAtlas), not the plugin's code. Compiled into Core's assembly.
using System;
using System.Collections.Generic;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine;
using UnityEngine.Experimental.Rendering;
using UnityEngine.StandIn;

namespace BelraLix
{
    public static class GpuUploadDelivery
    {
        /// <summary>How a failed delivery failed, for the caller's repair.</summary>
        public struct Report
        {
            /// <summary>The ticket audit before the delivery failed; the error is the audit's.</summary>
            public bool auditFailed;
            /// <summary>The texture's content may differ from what was delivered before, so a full rewrite is owed.</summary>
            public bool contentMayHaveChanged;
        }

        /// <summary>Regions one item may have.</summary>
        private const int MaxItemRegions = 4;

        [ThreadStatic] private static List<GpuUploadRegion> regionList;

        /// <summary>
        /// Audits the tickets, then uploads every item's regions to the target's texture from one slot that the
        /// items write, and adds one ticket. Nothing to deliver succeeds. A region is checked before any byte is
        /// written, so a rejected delivery leaves the texture as it was.
        /// </summary>
        public static bool TryDeliver<TItems>(GpuUploadTarget target, GpuUploadTickets tickets, ref TItems items,
            ref Report report, out GpuUploadError error) where TItems : struct, IGpuUploadItems
        {
            if (tickets == null) throw new ArgumentNullException(nameof(tickets));
            if (!tickets.TryAudit(out error, out _))
            {
                report.auditFailed = true;
                return false;
            }
            int count = items.Count;
            if (count == 0) return true;
            if (target == null || target.State == GpuUploadTargetState.Stale)
            {
                report.contentMayHaveChanged = target != null;
                return Fail(GpuUploadError.TargetStale, out error);
            }
            if (target.State == GpuUploadTargetState.Closed) return Fail(GpuUploadError.TargetClosing, out error);
            if (tickets.IsFull) return Fail(GpuUploadError.Backpressure, out error);

            Texture texture = target.Texture;
            var regions = regionList ??= new List<GpuUploadRegion>();
            regions.Clear();
            Span<GpuUploadRegion> itemRegions = stackalloc GpuUploadRegion[MaxItemRegions];
            long slotBytes = 0;
            for (int i = 0; i < count; i++)
            {
                int n = items.GetRegions(i, slotBytes, itemRegions, out int bytes);
                if (n < 0 || n > MaxItemRegions || bytes < 0) return Fail(GpuUploadError.InvalidArgument, out error);
                for (int r = 0; r < n; r++)
                {
                    error = Check(itemRegions[r], texture, slotBytes, bytes);
                    if (error != GpuUploadError.None) return false;
                    regions.Add(itemRegions[r]);
                }
                slotBytes += bytes;
            }
            if (slotBytes > int.MaxValue) return Fail(GpuUploadError.OutOfMemory, out error);

            var slot = new NativeArray<byte>((int)slotBytes, Allocator.Temp, NativeArrayOptions.UninitializedMemory);
            try
            {
                items.Write(0, count, slot);
                Span<byte> memory = Gpu.Memory(texture);
                for (int r = 0; r < regions.Count; r++) Copy(regions[r], texture, slot, memory);
            }
            finally
            {
                slot.Dispose();
            }
            items.Submitted(0, count);
            tickets.Add(target);
            return true;
        }

        /// <summary>Errors a retry cannot fix.</summary>
        public static bool IsTerminal(GpuUploadError error)
        {
            switch (error)
            {
                case GpuUploadError.NotInitialized:
                case GpuUploadError.AbiMismatch:
                case GpuUploadError.UnsupportedBackend:
                case GpuUploadError.UnsupportedFeature:
                case GpuUploadError.UnsupportedTexture:
                case GpuUploadError.UnsupportedDimension:
                case GpuUploadError.UnsupportedFormat:
                case GpuUploadError.UnsupportedSampleCount:
                case GpuUploadError.InvalidArgument:
                case GpuUploadError.InvalidLayout:
                case GpuUploadError.TargetNotFound:
                case GpuUploadError.SourceOutOfRange:
                case GpuUploadError.InternalError:
                case GpuUploadError.OutOfMemory:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>Errors after which the graphics device's resources must be made again.</summary>
        public static bool IsGraphicsRecovery(GpuUploadError error) =>
            error == GpuUploadError.DeviceLost || error == GpuUploadError.ContextLost ||
            error == GpuUploadError.StateRestoreFailed;

        /// <summary>The texture is missing or destroyed, so it has no device storage to upload into.</summary>
        public static bool HasNoNativeStorage(Texture texture) => texture == null;

        private static bool Fail(GpuUploadError failure, out GpuUploadError error)
        {
            error = failure;
            return false;
        }

        /// <summary>
        /// The region must lie in mip 0 of the texture with the colour aspect (else InvalidLayout), its rows must fit
        /// its pitch and its bytes (else InvalidLayout), and its bytes must lie in its item's part of the slot (else
        /// SourceOutOfRange).
        /// </summary>
        private static GpuUploadError Check(in GpuUploadRegion region, Texture texture, long itemOffset, int itemBytes)
        {
            long rowBytes = (long)region.width * GraphicsFormatUtility.GetBlockSize(texture.graphicsFormat);
            if (region.mip != 0 || region.aspect != GpuUploadAspect.Color ||
                region.layer < 0 || region.layers < 1 || region.layer + (long)region.layers > Layers(texture) ||
                region.x < 0 || region.y < 0 || region.width < 1 || region.height < 1 ||
                region.x + (long)region.width > texture.width || region.y + (long)region.height > texture.height ||
                region.rowPitch < rowBytes || region.bytes < (long)region.layers * region.rowPitch * region.height)
                return GpuUploadError.InvalidLayout;
            if (region.offset < itemOffset || region.offset + region.bytes > itemOffset + itemBytes)
                return GpuUploadError.SourceOutOfRange;
            return GpuUploadError.None;
        }

        private static unsafe void Copy(in GpuUploadRegion region, Texture texture, NativeArray<byte> slot, Span<byte> memory)
        {
            int blockSize = (int)GraphicsFormatUtility.GetBlockSize(texture.graphicsFormat);
            int rowBytes = region.width * blockSize;
            long layerBytes = (long)texture.width * texture.height * blockSize;
            byte* source = (byte*)slot.GetUnsafeReadOnlyPtr() + region.offset;
            for (int l = 0; l < region.layers; l++)
                for (int row = 0; row < region.height; row++)
                {
                    long from = ((long)l * region.height + row) * region.rowPitch;
                    long to = (region.layer + l) * layerBytes + ((long)(region.y + row) * texture.width + region.x) * blockSize;
                    new ReadOnlySpan<byte>(source + from, rowBytes).CopyTo(memory.Slice((int)to, rowBytes));
                }
        }

        private static int Layers(Texture texture) => texture is Texture2DArray array ? array.depth : 1;
    }
}

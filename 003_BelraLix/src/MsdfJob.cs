using System.Runtime.CompilerServices;
using System.Threading;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using Unity.Mathematics;

namespace BelraLix
{
    /// <summary>
    /// Burst-compiled MSDF rasterizer. Workers claim glyph tasks through a shared atomic counter
    /// until none are left, and each task writes its whole tile. Every worker uses its own slice
    /// of the scratch buffer, so two tiles never touch the same memory.
    /// </summary>
    [BurstCompile(CompileSynchronously = true, FloatPrecision = FloatPrecision.Standard, FloatMode = FloatMode.Fast)]
    internal unsafe struct MsdfJob : IJobParallelFor
    {
        /// <summary>
        /// Three distance channels; the packed pixel's fourth slot holds the true signed distance
        /// (see EncodeValue).
        /// </summary>
        private const int MsdfChannels = 3;

        [ReadOnly] public NativeArray<GlyphCurveCache.Segment> segments;
        [ReadOnly] public NativeArray<SdfCore.GlyphTask> tasks;
        /// <summary>
        /// The tile write pointer of each task, stored as a long.
        /// </summary>
        [ReadOnly] public NativeArray<long> taskPointers;
        /// <summary>The one counter the workers share: the next unclaimed task. Capacity 1.</summary>
        [NativeDisableParallelForRestriction] public NativeArray<int> nextTask;
        [NativeDisableParallelForRestriction] public NativeArray<float> scratchBuffer;
        /// <summary>Floats one worker's scratch occupies.</summary>
        public int maxScratchFloatsPerWorker;
        public bool use8Bit;

        public void Execute(int workerSlot)
        {
            // Atomics need a pointer; NativeDisableParallelForRestriction keeps the alias check off.
            ref int counter = ref UnsafeUtility.AsRef<int>(nextTask.GetUnsafePtr());
            // Increment returns the new value, so subtracting 1 gives the claimed index. The
            // counter must start at 0 for task 0 to be claimed.
            int taskIndex = Interlocked.Increment(ref counter) - 1;
            // The unsigned compare also rejects a negative index. A worker that finds no task
            // returns before touching its scratch slice.
            if ((uint)taskIndex >= (uint)tasks.Length)
            {
                return;
            }

            // One slice per worker, not per tile.
            float* workerScratch = (float*)scratchBuffer.GetUnsafePtr() + workerSlot * maxScratchFloatsPerWorker;
            // Allocated once per Execute and reused for every task this worker claims. The
            // capacity passed below must match this size.
            SdfCore.MonoSegment* monoSegs = stackalloc SdfCore.MonoSegment[2048];
            do
            {
                RasterizeTask(taskIndex, workerScratch, monoSegs, 2048);
                taskIndex = Interlocked.Increment(ref counter) - 1;
            } while ((uint)taskIndex < (uint)tasks.Length);
        }

        private void RasterizeTask(int taskIndex, float* workerScratch, SdfCore.MonoSegment* monoSegs, int monoCapacity)
        {
            SdfCore.GlyphTask task = tasks[taskIndex];
            int bucket = task.tileSize;
            int tilePixels = bucket * bucket;

            // The slice holds the distance vectors (four floats per texel), the outside flags
            // (a byte per texel), the three MSDF channels and the winding sums, one after another.
            float* dist = workerScratch;
            // Example for a 32 tile: 1024 texels, so dist takes 4096 floats and the flags take
            // 1024 bytes, rounded up to 256 floats so msdf stays float aligned. That puts msdf at
            // float 4352 and signBalance at float 7424.
            byte* sign = (byte*)(dist + tilePixels * 4);
            float* msdf = dist + tilePixels * 4 + (tilePixels + 3) / 4;
            int* signBalance = (int*)(msdf + tilePixels * 3);

            void* tilePtr = (void*)taskPointers[taskIndex];

            // No outline: clear the tile and move on.
            if (task.segmentCount == 0)
            {
                SdfCore.ClearTile(tilePtr, bucket, 4, use8Bit);
                return;
            }

            // Outline point p maps to texel coordinate (p + offset) * scale; invScale maps back.
            SdfCore.TileTransform(in task, out float scale, out float offsetX, out float offsetY);

            // Distances below are in texels. Multiplying by quadScale and adding 0.5 puts the edge
            // at 0.5.
            float quadScale = task.glyphH / scale;

            int segmentOffset = task.segmentOffset;
            int segmentCount = task.segmentCount;

            SdfCore.ComputeBand(in task, bucket, scale, offsetX, offsetY,
                out int xMin, out int yMin, out int xMax, out int yMax);

            DistanceFieldKernel.ClearSigns(sign, bucket, yMin, yMax);

            // Winding must run before seeding, because SeedQuadratic's internal-sample test and
            // every sign decision read the outside flags.
            int monoCount = SdfCore.YMonotoneSplit(segments, segmentOffset, segmentCount, monoSegs, monoCapacity);

            SdfCore.ComputeWinding(monoSegs, monoCount, bucket, scale, offsetX, offsetY,
                sign, signBalance, xMin, yMin, xMax, yMax);

            float invScale = 1f / scale;

            // The first segment's rasterFlags value 2 marks the whole glyph. When it is set, no
            // sample is skipped as internal.
            bool resolved = segmentCount > 0 && (segments[segmentOffset].rasterFlags & 2) != 0;

            // The outline's orientation, from the signed area of its control polygons, sets the
            // sign of the cross product used as the channel distance.
            double area = 0d;
            for (int i = 0; i < segmentCount; i++)
            {
                GlyphCurveCache.Segment seg = segments[segmentOffset + i];
                // Twice the signed area of p0, p1, p2 per segment, summed. Only the sign is used;
                // doubles keep large outlines from cancelling out.
                area += (double)seg.p0x * (double)seg.p1y - (double)seg.p1x * (double)seg.p0y
                    + (double)seg.p1x * (double)seg.p2y - (double)seg.p2x * (double)seg.p1y;
            }
            // Zero area counts as positive orientation.
            float orientation = area < 0d ? -1f : 1f;

            // MSDF, one grid per channel, seeded by the segments that carry that channel.
            for (int channel = 0; channel < MsdfChannels; channel++)
            {
                // Channel 0, 1, 2 test channelMask bits 1, 2, 4.
                int channelBit = 1 << channel;
                // Seeding keeps the nearer vector per texel, so each channel has to start from a
                // fresh grid.
                DistanceFieldKernel.ResetVectors(dist, bucket, xMin, yMin, xMax, yMax);
                for (int i = 0; i < segmentCount; i++)
                {
                    GlyphCurveCache.Segment seg = segments[segmentOffset + i];
                    if ((seg.channelMask & channelBit) != 0)
                    {
                        SdfCore.SeedQuadratic(seg.p0x, seg.p0y, seg.p1x, seg.p1y, seg.p2x, seg.p2y,
                            bucket, scale, invScale, offsetX, offsetY, dist,
                            seg.cornerFlags, channelBit, sign, resolved);
                    }
                }

                DistanceFieldKernel.Propagate(dist, bucket, xMin, yMin, xMax, yMax);

                for (int y = yMin; y <= yMax; y++)
                {
                    for (int x = xMin; x <= xMax; x++)
                    {
                        int index = y * bucket + x;
                        int distIndex = index * 4;
                        float distX = dist[distIndex + 0];
                        float distY = dist[distIndex + 1];
                        float d2x = dist[distIndex + 2];
                        float d2y = dist[distIndex + 3];

                        float distance;
                        // Without a tangent the unsigned length is used and the texel's
                        // outside flag supplies the sign.
                        if (d2x * d2x + d2y * d2y < 0.5f)
                        {
                            distance = (sign[index] != 0 ? -1f : 1f) * math.sqrt(distX * distX + distY * distY);
                        }
                        else
                        {
                            // The cross product of the vector to the curve with the unit tangent
                            // is the perpendicular distance, signed by which side of the curve the
                            // texel lies on: positive inside once orientation is applied.
                            distance = orientation * (distX * d2y - distY * d2x);
                            if (sign[index] != 0 && distance > 0f)
                            {
                                // A value that sides against its texel flips back.
                                distance = -distance;
                            }
                        }

                        float signed = distance * quadScale + 0.5f;
                        // Values past the range snap to fully outside (0) or fully inside (1) by
                        // the flag instead of clamping.
                        if (signed < 0f || signed > 1f)
                        {
                            signed = sign[index] != 0 ? 0f : 1f;
                        }
                        msdf[index * 3 + channel] = signed;
                    }
                }
            }

            // The true SDF in a pass of its own, seeded by every segment.
            DistanceFieldKernel.ResetVectors(dist, bucket, xMin, yMin, xMax, yMax);
            for (int i = 0; i < segmentCount; i++)
            {
                GlyphCurveCache.Segment seg = segments[segmentOffset + i];
                SdfCore.SeedQuadratic(seg.p0x, seg.p0y, seg.p1x, seg.p1y, seg.p2x, seg.p2y,
                    bucket, scale, invScale, offsetX, offsetY, dist, 0, 0, sign, resolved);
            }
            DistanceFieldKernel.Propagate(dist, bucket, xMin, yMin, xMax, yMax);

            for (int y = yMin; y <= yMax; y++)
            {
                for (int x = xMin; x <= xMax; x++)
                {
                    int index = y * bucket + x;
                    float r = msdf[index * 3 + 0];
                    float g = msdf[index * 3 + 1];
                    float b = msdf[index * 3 + 2];
                    // Median of the three channels.
                    float median = math.max(math.min(r, g), math.min(math.max(r, g), b));
                    bool outside = sign[index] != 0;
                    // A texel whose median sides against its own outside flag takes the true
                    // distance in all three channels instead.
                    if ((outside ? 0.5f - median : median - 0.5f) < 0f)
                    {
                        int distIndex = index * 4;
                        float vecX = dist[distIndex + 0];
                        float vecY = dist[distIndex + 1];
                        float d2x = dist[distIndex + 2];
                        float d2y = dist[distIndex + 3];

                        // Only the magnitude is taken here; the outside flag alone supplies the
                        // sign.
                        float crossed = (d2x * d2x + d2y * d2y) < 0.5f
                            ? math.sqrt(vecX * vecX + vecY * vecY)
                            : math.abs(d2x * vecY - d2y * vecX);
                        float clashed = (outside ? -crossed : crossed) * quadScale + 0.5f;
                        // Clamped, unlike the channel pass, which snaps.
                        clashed = clashed < 0f ? 0f : (clashed > 1f ? 1f : clashed);

                        msdf[index * 3 + 0] = clashed;
                        msdf[index * 3 + 1] = clashed;
                        msdf[index * 3 + 2] = clashed;
                    }
                }
            }

            // A positive gridHeight switches EncodeTile to writing the true distance into all four
            // channels.
            bool pixelGrid = task.gridHeight > 0;
            float tieBias = 0.5f - SdfCore.TieBiasEm(in task);

            if (use8Bit)
            {
                // The 8-bit path packs four unorm bytes into a uint; the other packs four halves
                // into a ulong.
                EncodeTile<uint>(dist, sign, msdf, quadScale, tieBias, pixelGrid,
                    bucket, (uint*)tilePtr, xMin, yMin, xMax, yMax);
            }
            else
            {
                EncodeTile<ulong>(dist, sign, msdf, quadScale, tieBias, pixelGrid,
                    bucket, (ulong*)tilePtr, xMin, yMin, xMax, yMax);
            }
        }

        /// <summary>
        /// Writes the tile: texels outside the band get the clear value, texels inside it the
        /// MSDF channels with the true signed distance alongside.
        /// </summary>
        private static void EncodeTile<TPixel>(
            float* vecGrid,
            byte* signGrid,
            float* msdfBuf,
            float invSpread,
            float center,
            bool pixelGrid,
            int tileSize,
            TPixel* tileBase,
            int rxMin,
            int ryMin,
            int rxMax,
            int ryMax) where TPixel : unmanaged
        {
            // All four channels at 1. A null rgb is fine because pixelGrid is passed true.
            TPixel clear = EncodeValue<TPixel>(null, 1f, true);
            for (int y = 0; y < tileSize; ++y)
            {
                TPixel* row = tileBase + y * tileSize;
                if (y < ryMin || y > ryMax)
                {
                    for (int x = 0; x < tileSize; ++x)
                    {
                        row[x] = clear;
                    }
                    continue;
                }
                for (int x = 0; x < rxMin; ++x)
                {
                    row[x] = clear;
                }
                for (int x = rxMin; x <= rxMax; ++x)
                {
                    int g = y * tileSize + x;
                    int i = g * 3;
                    int d = g * 4;

                    float distX = vecGrid[d + 0];
                    float distY = vecGrid[d + 1];
                    float dist = math.sqrt(distX * distX + distY * distY);
                    // Unlike the MSDF channels, the true distance is always saturated, and it is
                    // centred on the tie bias rather than 0.5.
                    float channel = math.saturate((signGrid[g] != 0 ? -dist : dist) * invSpread + center);
                    row[x] = EncodeValue<TPixel>(msdfBuf + i, channel, pixelGrid);
                }
                for (int x = rxMax + 1; x < tileSize; ++x)
                {
                    row[x] = clear;
                }
            }
        }

        /// <summary>
        /// The packed pixel. <paramref name="rgb"/> is the three MSDF channels in the order they're
        /// packed; it may be null when <paramref name="pixelGrid"/> is set, which writes the
        /// distance to every channel.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static TPixel EncodeValue<TPixel>(float* rgb, float distance, bool pixelGrid)
            where TPixel : unmanaged
        {
            TPixel pixel = default;
            // Channels go in bytes 0 to 2 (or halves 0 to 2), and the distance in the top slot.
            if (sizeof(TPixel) == 4)
            {
                uint unit = SdfCore.EncodeUnorm8(distance);
                *(int*)&pixel = (int)(pixelGrid
                    ? unit | unit << 8 | unit << 16 | unit << 24
                    : SdfCore.EncodeUnorm8(rgb[0]) | SdfCore.EncodeUnorm8(rgb[1]) << 8 | SdfCore.EncodeUnorm8(rgb[2]) << 16 | unit << 24);
            }
            else
            {
                ulong unit = math.f32tof16(distance);
                *(long*)&pixel = (long)(pixelGrid
                    ? unit | unit << 16 | unit << 32 | unit << 48
                    : math.f32tof16(rgb[0]) | (ulong)math.f32tof16(rgb[1]) << 16 | (ulong)math.f32tof16(rgb[2]) << 32 | unit << 48);
            }
            return pixel;
        }
    }
}

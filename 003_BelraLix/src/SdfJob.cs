using System.Threading;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using Unity.Mathematics;

namespace BelraLix
{
    /// <summary>
    /// Burst-compiled single-channel SDF rasterizer, built like MsdfJob: workers claim glyph tasks
    /// through a shared atomic counter until none are left, each task writes its whole tile, and
    /// every worker uses its own slice of the scratch buffer. A texel holds the true signed
    /// distance as one half float.
    /// </summary>
    [BurstCompile(CompileSynchronously = true, FloatPrecision = FloatPrecision.Standard, FloatMode = FloatMode.Fast)]
    internal unsafe struct SdfJob : IJobParallelFor
    {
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

        public void Execute(int workerSlot)
        {
            // Claims as in MsdfJob: the counter starts at 0, and a worker that finds no task
            // returns before touching its scratch slice.
            ref int counter = ref UnsafeUtility.AsRef<int>(nextTask.GetUnsafePtr());
            int taskIndex = Interlocked.Increment(ref counter) - 1;
            if ((uint)taskIndex >= (uint)tasks.Length)
            {
                return;
            }

            float* workerScratch = (float*)scratchBuffer.GetUnsafePtr() + workerSlot * maxScratchFloatsPerWorker;
            // The capacity passed below must match this size.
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

            // The slice holds the distance vectors (four floats per texel), the outside flags (a
            // byte per texel, rounded up to whole floats) and the winding sums, one after another,
            // as SdfCore.SdfScratchFloatsPerWorker counts them.
            float* dist = workerScratch;
            byte* sign = (byte*)(dist + tilePixels * 4);
            int* signBalance = (int*)(dist + tilePixels * 4 + (tilePixels + 3) / 4);

            ushort* tile = (ushort*)taskPointers[taskIndex];

            // No outline: clear the tile and move on.
            if (task.segmentCount == 0)
            {
                SdfCore.ClearTile(tile, bucket, 1, false);
                return;
            }

            SdfCore.TileTransform(in task, out float scale, out float offsetX, out float offsetY);

            // Distances below are in texels; quadScale turns them into the encoded scale, where the
            // edge sits at 0.5.
            float quadScale = task.glyphH / scale;

            int segmentOffset = task.segmentOffset;
            int segmentCount = task.segmentCount;

            SdfCore.ComputeBand(in task, bucket, scale, offsetX, offsetY,
                out int xMin, out int yMin, out int xMax, out int yMax);

            DistanceFieldKernel.ClearSigns(sign, bucket, yMin, yMax);

            // Winding runs before seeding: the internal-sample test and the sign read the flags.
            int monoCount = SdfCore.YMonotoneSplit(segments, segmentOffset, segmentCount, monoSegs, monoCapacity);
            SdfCore.ComputeWinding(monoSegs, monoCount, bucket, scale, offsetX, offsetY,
                sign, signBalance, xMin, yMin, xMax, yMax);

            float invScale = 1f / scale;
            bool resolved = (segments[segmentOffset].rasterFlags & 2) != 0;

            // Every segment seeds, with no channel and no corner, as MsdfJob's true-distance pass.
            DistanceFieldKernel.ResetVectors(dist, bucket, xMin, yMin, xMax, yMax);
            for (int i = 0; i < segmentCount; i++)
            {
                GlyphCurveCache.Segment seg = segments[segmentOffset + i];
                SdfCore.SeedQuadratic(seg.p0x, seg.p0y, seg.p1x, seg.p1y, seg.p2x, seg.p2y,
                    bucket, scale, invScale, offsetX, offsetY, dist, 0, 0, sign, resolved);
            }
            DistanceFieldKernel.Propagate(dist, bucket, xMin, yMin, xMax, yMax);

            // In grid mode the edge moves inward by the pixel tie bias, as in MsdfJob.
            float center = 0.5f - SdfCore.TieBiasEm(in task);
            EncodeTile(dist, sign, quadScale, center, bucket, tile, xMin, yMin, xMax, yMax);
        }

        /// <summary>
        /// Writes the tile: texels outside the band get the clear value 1, texels inside it the
        /// signed distance, negative outside, scaled and centred, then saturated.
        /// </summary>
        private static void EncodeTile(
            float* vecGrid,
            byte* signGrid,
            float invSpread,
            float center,
            int tileSize,
            ushort* tileBase,
            int rxMin,
            int ryMin,
            int rxMax,
            int ryMax)
        {
            ushort clear = (ushort)math.f32tof16(1f);
            for (int y = 0; y < tileSize; ++y)
            {
                ushort* row = tileBase + y * tileSize;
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
                    float distX = vecGrid[g * 4 + 0];
                    float distY = vecGrid[g * 4 + 1];
                    float dist = math.sqrt(distX * distX + distY * distY);
                    row[x] = (ushort)math.f32tof16(math.saturate((signGrid[g] != 0 ? -dist : dist) * invSpread + center));
                }
                for (int x = rxMax + 1; x < tileSize; ++x)
                {
                    row[x] = clear;
                }
            }
        }
    }
}

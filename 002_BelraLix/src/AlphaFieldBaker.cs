using System;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// Bakes signed distance tiles from alpha planes with <see cref="DistanceFieldKernel"/>: the
    /// distance, in tile texels, from each tile texel's centre to where the alpha crosses the iso
    /// level, negative inside. Tiles are stored as half floats, row-major, row 0 at the bottom.
    /// </summary>
    internal static class AlphaFieldBaker
    {
        /// <summary>
        /// The largest finite half float, written where no crossing reaches: a plane that never
        /// rises to the iso level, or an empty one.
        /// </summary>
        private const float FarValue = 65504f;

        /// <summary>
        /// One tile to bake. The alpha plane, planeWidth by planeHeight bytes from planeOffset with
        /// row 0 at the bottom, is stretched over placement, a rect in texels of the
        /// tileSize by tileSize tile; outside it the alpha is 0.
        /// </summary>
        public struct Task
        {
            public int planeOffset, planeWidth, planeHeight, tileSize;
            public Rect placement;
            /// <summary>The alpha level of the contour, 0 to 1.</summary>
            public float iso;
            /// <summary>Where the tile's tileSize * tileSize values start in the outputs.</summary>
            public int outputOffset;
        }

        public static unsafe void Bake(NativeArray<byte> planes, NativeArray<Task> tasks, NativeArray<ushort> outputs)
        {
            int largest = 0;
            for (int i = 0; i < tasks.Length; i++)
            {
                Task task = tasks[i];
                if (task.tileSize < 2)
                {
                    throw new ArgumentOutOfRangeException(nameof(tasks), task.tileSize, "A distance tile needs at least 2 texels per side.");
                }

                if (task.planeWidth < 0 || task.planeHeight < 0 || task.planeOffset < 0 ||
                    task.planeOffset > planes.Length - task.planeWidth * task.planeHeight)
                {
                    throw new ArgumentOutOfRangeException(nameof(tasks), "Task " + i + "'s alpha plane lies outside the planes.");
                }

                if (task.outputOffset < 0 || task.outputOffset > outputs.Length - task.tileSize * task.tileSize)
                {
                    throw new ArgumentOutOfRangeException(nameof(tasks), "Task " + i + "'s tile lies outside the outputs.");
                }

                largest = Mathf.Max(largest, task.tileSize);
            }

            if (largest == 0)
            {
                return;
            }

            // One scratch pair serves every task in turn: the vector grid (4 floats a cell) and the
            // sign grid (1 byte a cell), both sized for the largest tile.
            NativeBuffer<float> vectors = default;
            NativeBuffer<byte> signs = default;
            try
            {
                NativeBuffer.SetCount(ref vectors, largest * largest * 4);
                NativeBuffer.SetCount(ref signs, largest * largest);
                byte* plane = (byte*)planes.GetUnsafeReadOnlyPtr();
                ushort* output = (ushort*)outputs.GetUnsafePtr();
                for (int i = 0; i < tasks.Length; i++)
                {
                    Task task = tasks[i];
                    BakeTile(plane + task.planeOffset, in task, vectors.data, signs.data, output + task.outputOffset);
                }
            }
            finally
            {
                NativeBuffer.Dispose(ref vectors);
                NativeBuffer.Dispose(ref signs);
            }
        }

        private static unsafe void BakeTile(byte* plane, in Task task, float* vecGrid, byte* signGrid, ushort* tile)
        {
            int size = task.tileSize;
            int last = size - 1;
            Rect placement = task.placement;
            if (task.planeWidth == 0 || task.planeHeight == 0 || !(placement.width > 0f) || !(placement.height > 0f))
            {
                // Nothing to cross: every texel is far outside.
                ushort far = Mathf.FloatToHalf(FarValue);
                for (int i = 0; i < size * size; i++)
                {
                    tile[i] = far;
                }

                return;
            }

            DistanceFieldKernel.ResetVectors(vecGrid, size, 0, 0, last, last);
            DistanceFieldKernel.ClearSigns(signGrid, size, 0, last);
            // The kernel samples plane texel ((cx + 0.5) * invScale - offsetX) * texelsX - 0.5 for
            // cell cx, so with invScale 1 the offsets are in tile texels and texelsX is plane texels
            // per tile texel. It reads its planes top row first; this plane keeps row 0 at the
            // bottom, so the y axis runs down from the placement's top edge with a negative scale:
            // a cell half a plane texel below yMax lands on kernel row 0, the plane's top row.
            DistanceFieldKernel.SeedAlpha(
                plane,
                task.planeWidth,
                task.planeHeight,
                task.planeWidth / placement.width,
                -task.planeHeight / placement.height,
                task.iso,
                1f,
                placement.xMin,
                placement.yMax,
                vecGrid,
                signGrid,
                size,
                0,
                0,
                last,
                last);
            DistanceFieldKernel.Propagate(vecGrid, size, 0, 0, last, last);

            for (int i = 0; i < size * size; i++)
            {
                float dx = vecGrid[i * 4];
                float dy = vecGrid[i * 4 + 1];
                // Unreached cells still hold the far sentinel, whose square overflows; the clamp
                // keeps them finite in half precision.
                float distance = Mathf.Min(Mathf.Sqrt(dx * dx + dy * dy), FarValue);
                // Sign 1 marks alpha at or above the iso level: inside, negative.
                tile[i] = Mathf.FloatToHalf(signGrid[i] != 0 ? -distance : distance);
            }
        }
    }
}

/*
 * Stores each path's dash and trim settings in rows of a process-wide texture that shaders read
 * through the _BelraLixDashTable property. A caller takes a row with Acquire, writes a
 * ShapeDashParams value there, and releases the row when done. Each row is two RGBAFloat texels
 * with point filtering, and upload and idle reclamation are left to RowTable<T>.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

namespace BelraLix
{
    // The dash parameters of a path, packed into two texels.
    public struct ShapeDashParams : IEquatable<ShapeDashParams>
    {
        public float dash, gap;

        public float offset;

        public float cap;

        public float trimStart, trimEnd;

        public float exact, trimOffset;

        public bool Equals(ShapeDashParams other)
        {
            // Comparing floats with == means any NaN field makes values unequal, so a write
            // containing NaN always marks the row dirty.
            return dash == other.dash && gap == other.gap && offset == other.offset && cap == other.cap
                && trimStart == other.trimStart && trimEnd == other.trimEnd
                    && exact == other.exact && trimOffset == other.trimOffset;
        }

        public override bool Equals(object obj) => obj is ShapeDashParams other && Equals(other);
        public override int GetHashCode()
            => HashCode.Combine(dash, gap, offset, cap, trimStart, trimEnd, exact, trimOffset);
    }

    public sealed class ShapeDashTable
    {
        public const int InvalidRow = -1;

        public const int RowTexels = 2;

        private readonly RowTable<ShapeDashParams> table;

        private ShapeDashTable()
        {
            var layout = new RowTable.Layout("Dash Table", RowTexels, TextureFormat.RGBAFloat, linear: true,
                FilterMode.Point, Shader.PropertyToID("_BelraLixDashTable"), null);
            table = new RowTable<ShapeDashParams>(in layout, Pack);
        }

        public int Acquire() => table.Acquire();
        public void Write(int row, in ShapeDashParams value) => table.Write(row, in value);
        public void Release(int row) => table.Release(row);
        public void Sweep(int frame, int graceFrames) => table.Sweep(frame, graceFrames);
        public bool Flush() => table.Flush();

        private static void Pack(in ShapeDashParams value, Color[] pixels)
        {
            // The layout shaders read: texel 0 holds dash, gap, offset and cap, and texel 1 holds
            // trimStart, trimEnd, exact and trimOffset.
            pixels[0] = new Color(value.dash, value.gap, value.offset, value.cap);
            pixels[1] = new Color(value.trimStart, value.trimEnd, value.exact, value.trimOffset);
        }

        /// <summary>
        /// Created on first use of the class, which also registers the table's flush and
        /// maintenance callbacks.
        /// </summary>
        public static readonly ShapeDashTable Instance = new ShapeDashTable();
    }
}

/*
 * Stores two Vector4 shape modifier values per row in a shared texture that shaders read through
 * the _BelraLixShapeModifierTable property. The row lifetime is the same as the dash table's:
 * acquire, write, release, and RowTable<T> takes care of upload and reclaims idle rows during its
 * maintenance ticks.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using Vector4 = UnityEngine.Vector4;

namespace BelraLix
{
    // The shape modifier parameters, packed into two texels.
    internal struct ShapeModifierParams : IEquatable<ShapeModifierParams>
    {
        public Vector4 a;
        public Vector4 b;
        public ShapeModifierParams(Vector4 a, Vector4 b) { this.a = a; this.b = b; }
        /// <summary>
        /// Components are compared exactly, so writing an identical pair does not upload the row
        /// again.
        /// </summary>
        public bool Equals(ShapeModifierParams other) => a.Equals(other.a) && b.Equals(other.b);
        public override bool Equals(object obj) => obj is ShapeModifierParams other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(a, b);
    }

    internal sealed class ShapeModifierTable
    {
        public const int InvalidRow = -1;

        public const int RowTexels = 2;

        private readonly RowTable<ShapeModifierParams> table;

        private ShapeModifierTable()
        {
            var layout = new RowTable.Layout("Shape Modifier Table", RowTexels, TextureFormat.RGBAFloat, linear: true,
                FilterMode.Point, Shader.PropertyToID("_BelraLixShapeModifierTable"), null);
            table = new RowTable<ShapeModifierParams>(in layout, Pack);
        }

        public int Acquire() => table.Acquire();
        public void Write(int row, in ShapeModifierParams value) => table.Write(row, in value);
        public void Release(int row) => table.Release(row);
        public bool Flush() => table.Flush();

        private static void Pack(in ShapeModifierParams value, Color[] pixels)
        {
            // Texel 0 takes a as xyzw, and texel 1 takes b.
            pixels[0] = new Color(value.a.x, value.a.y, value.a.z, value.a.w);
            pixels[1] = new Color(value.b.x, value.b.y, value.b.z, value.b.w);
        }

        /// <summary>
        /// A single shared table, built the first time the class is used.
        /// </summary>
        public static readonly ShapeModifierTable Instance = new ShapeModifierTable();
    }
}

using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// The texel runs shapes keep beside their geometry: polygon and polyline vertices, composite
    /// members, parameters too large for a lane. A run longer than a row takes consecutive rows,
    /// and equal runs share one place, so a reference is its first row.
    /// </summary>
    internal sealed class ShapeVertexAtlas
    {
        public const int RowTexels = 64;

        private readonly RowTable table;
        private readonly Dictionary<Run, int> rowsByRun = new Dictionary<Run, int>();
        /// <summary>The texels of every row back to back, RowTexels a row.</summary>
        private Color[] texels = new Color[RowTexels * 8];
        private readonly List<int> lengths = new List<int>();

        private ShapeVertexAtlas()
        {
            // Point filtering and linear floats keep every texel exact, as in the other tables.
            var layout = new RowTable.Layout("Shape Vertex Atlas", RowTexels, TextureFormat.RGBAFloat, linear: true,
                FilterMode.Point, Shader.PropertyToID("_BelraLixShapeVertices"), null);
            table = new RowTable(in layout, initialCapacity: 8, bake: Bake);

            // Uploads new rows before canvases render each frame, as RowTable<T> does.
            if (MainThread.IsCurrent)
                Bind();
            else
                MainThread.Post(Bind);
        }

        private void Bind() => RowTable.BindFlush(() => table.Flush());

        /// <summary>
        /// The first row of a place holding these texels, found or newly taken. Shapes keep no
        /// count of their references, so a place stays for the life of the atlas.
        /// </summary>
        public float Reference(Color[] run)
        {
            if (run == null || run.Length == 0)
                throw new ArgumentException("A shape references one texel at least.", nameof(run));

            lock (table.Sync)
            {
                if (rowsByRun.TryGetValue(new Run(run), out int row))
                    return row;

                int span = (run.Length + RowTexels - 1) / RowTexels;
                row = table.AllocateSpan(span, references: 1);
                int end = (row + span) * RowTexels;
                if (texels.Length < end)
                    Array.Resize(ref texels, Math.Max(end, texels.Length * 2));
                while (lengths.Count < row + span)
                    lengths.Add(0);
                Array.Copy(run, 0, texels, row * RowTexels, run.Length);
                Array.Clear(texels, row * RowTexels + run.Length, span * RowTexels - run.Length);
                lengths[row] = run.Length;
                // The key keeps its own copy, since callers reuse their arrays.
                rowsByRun.Add(new Run((Color[])run.Clone()), row);
                return row;
            }
        }

        // The texels referenced at this row.
        public ReadOnlySpan<Color> ReadRow(int row)
        {
            lock (table.Sync)
            {
                if (!table.IsReferenced(row))
                    throw new ArgumentOutOfRangeException(nameof(row), row, "No shape references this row.");
                return new ReadOnlySpan<Color>(texels, row * RowTexels, lengths[row]);
            }
        }

        private void Bake(int row, Span<byte> destination)
            => MemoryMarshal.AsBytes(texels.AsSpan(row * RowTexels, RowTexels)).CopyTo(destination);

        public static readonly ShapeVertexAtlas Instance = new ShapeVertexAtlas();

        // A run of texels compared by value.
        private readonly struct Run : IEquatable<Run>
        {
            private readonly Color[] texels;
            public Run(Color[] texels) => this.texels = texels;

            public bool Equals(Run other) => texels.AsSpan().SequenceEqual(other.texels);
            public override bool Equals(object obj) => obj is Run other && Equals(other);

            public override int GetHashCode()
            {
                var hash = new HashCode();
                foreach (Color texel in texels) hash.Add(texel);
                return hash.ToHashCode();
            }
        }
    }
}

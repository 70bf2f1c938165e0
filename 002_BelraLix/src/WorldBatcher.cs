using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace BelraLix
{
    /// <summary>
    /// Gathers the geometry of world-space sources into batches, one per material, in native buffers.
    ///
    /// A source writes its geometry one segment per call of <see cref="Write"/> and drops it with
    /// <see cref="ClearRenderData"/>; each change gives it a new <see cref="GeometryRevision"/>. A batch is gathered
    /// again only when read after a change to one of its members: its segments follow the members' sorting layer
    /// and order, then the order they were written in. Once a frame, before canvases render, the batcher raises
    /// <see cref="Preparing"/> (writers refresh their geometry), forgets sources that were destroyed, gathers the
    /// changed batches and raises <see cref="Prepared"/> (captures read the batches).
    ///
    /// The batcher draws a source's segments unless the source hides itself or something holds it through
    /// <see cref="Suppress"/>, as a capture does that draws it into its own image instead.
    /// </summary>
    public sealed class WorldBatcher
    {
        public static readonly WorldBatcher Shared = new WorldBatcher();

        /// <summary>Raised first in the batcher's frame step: the time to write changed geometry.</summary>
        public static event Action Preparing;

        /// <summary>Raised last in the batcher's frame step, with every batch gathered.</summary>
        public static event Action Prepared;

        private static readonly Action prepare = PrepareShared;

        private readonly Dictionary<IWorldBatchSource, Entry> entries = new Dictionary<IWorldBatchSource, Entry>();
        private readonly Dictionary<Material, Batch> batches = new Dictionary<Material, Batch>();
        private readonly List<IWorldBatchSource> gone = new List<IWorldBatchSource>();
        private readonly List<Material> emptied = new List<Material>();
        private ulong revisions;

        static WorldBatcher()
        {
            // The step runs every frame from the first use of the batcher on; it costs nothing with no source.
            CoreLoop.CanvasPreRendering.Add(prepare);
        }

        private WorldBatcher()
        {
        }

        /// <summary>
        /// Appends one segment to the source's geometry, drawn with <paramref name="material"/>. Every vertex array
        /// given must have one entry per vertex; the triangles index the segment's own vertices.
        /// </summary>
        public void Write(IWorldBatchSource source, Material material, Vector3[] vertices, Color[] colors, int[] triangles,
            bool tinted = true, Vector4[] uvs0 = null, Vector4[] uvs1 = null, Vector4[] uvs2 = null, Vector4[] uvs3 = null,
            Vector4[] tangents = null)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (!(source is Component component)) throw new ArgumentException("A world batch source is a component.", nameof(source));
            if (component == null) throw new ArgumentException("The world batch source was destroyed.", nameof(source));
            if (material == null) throw new ArgumentNullException(nameof(material));
            if (vertices == null) throw new ArgumentNullException(nameof(vertices));
            if (colors == null) throw new ArgumentNullException(nameof(colors));
            if (triangles == null) throw new ArgumentNullException(nameof(triangles));
            int count = vertices.Length;
            RequireLength(colors, count, nameof(colors));
            RequireLength(uvs0, count, nameof(uvs0));
            RequireLength(uvs1, count, nameof(uvs1));
            RequireLength(uvs2, count, nameof(uvs2));
            RequireLength(uvs3, count, nameof(uvs3));
            RequireLength(tangents, count, nameof(tangents));
            if (triangles.Length % 3 != 0)
                throw new ArgumentException($"{triangles.Length} triangle indices do not make whole triangles.", nameof(triangles));
            for (int i = 0; i < triangles.Length; i++)
            {
                if ((uint)triangles[i] >= (uint)count)
                    throw new ArgumentOutOfRangeException(nameof(triangles), $"Triangle index {triangles[i]} is outside the segment's {count} vertices.");
            }

            Entry entry = EntryOf(source);
            // Copies, so the writer may reuse its arrays.
            entry.Segments.Add(new Geometry
            {
                Material = material,
                Vertices = (Vector3[])vertices.Clone(),
                Colors = (Color[])colors.Clone(),
                Triangles = (int[])triangles.Clone(),
                Tinted = tinted,
                Uvs0 = (Vector4[])uvs0?.Clone(),
                Uvs1 = (Vector4[])uvs1?.Clone(),
                Uvs2 = (Vector4[])uvs2?.Clone(),
                Uvs3 = (Vector4[])uvs3?.Clone(),
                Tangents = (Vector4[])tangents?.Clone(),
            });
            Changed(entry);
            BatchOf(material).Join(entry);
        }

        /// <summary>
        /// Drops the source's geometry: nothing of it is drawn or visited until it writes again, and its revision is
        /// null. A source with no geometry is left as it is.
        /// </summary>
        public void ClearRenderData(IWorldBatchSource source)
        {
            if (source == null || !entries.TryGetValue(source, out Entry entry) || entry.Segments.Count == 0) return;
            entry.Segments.Clear();
            Changed(entry);
            entry.Revision = null;
        }

        /// <summary>The revision of the source's geometry, new with every change; null while it has none.</summary>
        public ulong? GeometryRevision(IWorldBatchSource source) =>
            source != null && entries.TryGetValue(source, out Entry entry) ? entry.Revision : null;

        /// <summary>
        /// Hands each segment of the source's geometry to <paramref name="receive"/>, in the order written, from its
        /// gathered batch. The segment's pointers are valid only during the call.
        /// </summary>
        public unsafe void VisitGeometry(IWorldBatchSource source, Action<BatchSegment> receive)
        {
            if (receive == null) throw new ArgumentNullException(nameof(receive));
            if (source == null || !entries.TryGetValue(source, out Entry entry)) return;
            for (int i = 0; i < entry.Segments.Count; i++)
            {
                Geometry geometry = entry.Segments[i];
                Batch batch = batches[geometry.Material];
                batch.Gather();
                // Read after the gather, which places every member segment anew.
                geometry = entry.Segments[i];
                receive(batch.Segment(geometry));
            }
        }

        /// <summary>
        /// Keeps the batcher from drawing the source until the returned handle is disposed; the source's geometry
        /// can still be visited. Several holders may suppress one source.
        /// </summary>
        public IDisposable Suppress(IWorldBatchSource source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            Entry entry = EntryOf(source);
            entry.Suppressors++;
            return new Suppression(entry);
        }

        /// <summary>Whether the batcher draws the source: it has geometry, shows itself and nobody suppresses it.</summary>
        internal bool IsDrawn(IWorldBatchSource source) =>
            source != null && entries.TryGetValue(source, out Entry entry) && entry.Segments.Count > 0 &&
            entry.Suppressors == 0 && !source.RenderSuppressed;

        private static void PrepareShared() => Shared.Prepare();

        private void Prepare()
        {
            Preparing.SafeInvoke();
            // A destroyed source takes its geometry along; Unity's == null is true for a destroyed component.
            gone.Clear();
            foreach (KeyValuePair<IWorldBatchSource, Entry> pair in entries)
                if ((Component)pair.Key == null) gone.Add(pair.Key);
            for (int i = 0; i < gone.Count; i++)
            {
                Entry entry = entries[gone[i]];
                entry.Segments.Clear();
                Changed(entry);
                entries.Remove(gone[i]);
            }
            gone.Clear();
            foreach (KeyValuePair<Material, Batch> pair in batches)
            {
                pair.Value.Gather();
                // A batch whose last member left gives its buffers back.
                if (pair.Value.IsEmpty) emptied.Add(pair.Key);
            }
            for (int i = 0; i < emptied.Count; i++)
            {
                batches[emptied[i]].Dispose();
                batches.Remove(emptied[i]);
            }
            emptied.Clear();
            Prepared.SafeInvoke();
        }

        private Entry EntryOf(IWorldBatchSource source)
        {
            if (!entries.TryGetValue(source, out Entry entry)) entries.Add(source, entry = new Entry(source));
            return entry;
        }

        private Batch BatchOf(Material material)
        {
            if (!batches.TryGetValue(material, out Batch batch)) batches.Add(material, batch = new Batch(material));
            return batch;
        }

        private void Changed(Entry entry)
        {
            entry.Revision = ++revisions;
            foreach (KeyValuePair<Material, Batch> pair in batches)
                if (pair.Value.Contains(entry)) pair.Value.Dirty = true;
        }

        private static void RequireLength<T>(T[] values, int count, string name)
        {
            if (values != null && values.Length != count)
                throw new ArgumentException($"{values.Length} values for {count} vertices.", name);
        }

        /// <summary>One segment as its source wrote it, and where its batch last placed it.</summary>
        private sealed class Geometry
        {
            internal Material Material;
            internal Vector3[] Vertices;
            internal Color[] Colors;
            internal int[] Triangles;
            internal bool Tinted;
            internal Vector4[] Uvs0, Uvs1, Uvs2, Uvs3, Tangents;
            internal int VertexOffset;
            internal int TriangleOffset;
        }

        private sealed class Entry
        {
            internal readonly IWorldBatchSource Source;
            internal readonly List<Geometry> Segments = new List<Geometry>();
            internal ulong? Revision;
            internal int Suppressors;

            internal Entry(IWorldBatchSource source) => Source = source;
        }

        private sealed class Suppression : IDisposable
        {
            private Entry entry;

            internal Suppression(Entry entry) => this.entry = entry;

            /// <summary>Only the first call lets go.</summary>
            public void Dispose()
            {
                if (entry == null) return;
                entry.Suppressors--;
                entry = null;
            }
        }

        /// <summary>The segments of one material, all members' vertices and triangles back to back.</summary>
        private sealed class Batch
        {
            private static readonly Comparison<Entry> bySortingOrder = CompareMembers;

            private readonly Material material;
            private readonly List<Entry> members = new List<Entry>();
            private NativeBuffer<Vector3> vertices;
            private NativeBuffer<Color> colors;
            private NativeBuffer<Vector4> uvs0, uvs1, uvs2, uvs3, tangents;
            private NativeBuffer<int> triangles;
            internal bool Dirty;

            internal Batch(Material material) => this.material = material;

            internal bool Contains(Entry entry) => members.Contains(entry);

            internal bool IsEmpty => members.Count == 0;

            internal void Join(Entry entry)
            {
                if (!members.Contains(entry)) members.Add(entry);
                Dirty = true;
            }

            /// <summary>Lays the members' segments out again when a member changed since the last gather.</summary>
            internal void Gather()
            {
                if (!Dirty) return;
                Dirty = false;
                // Members left without a segment of this material leave the batch.
                members.RemoveAll(member => !member.Segments.Exists(segment => segment.Material == material));
                members.Sort(bySortingOrder);
                vertices.Clear();
                colors.Clear();
                uvs0.Clear();
                uvs1.Clear();
                uvs2.Clear();
                uvs3.Clear();
                tangents.Clear();
                triangles.Clear();
                for (int m = 0; m < members.Count; m++)
                {
                    List<Geometry> segments = members[m].Segments;
                    for (int s = 0; s < segments.Count; s++)
                    {
                        Geometry segment = segments[s];
                        if (segment.Material != material) continue;
                        segment.VertexOffset = vertices.count;
                        segment.TriangleOffset = triangles.count;
                        int count = segment.Vertices.Length;
                        vertices.AddRange(segment.Vertices);
                        colors.AddRange(segment.Colors);
                        // Every channel keeps one entry per vertex of the batch; a segment without the channel
                        // fills its part with zeros and is handed out without it.
                        Append(ref uvs0, segment.Uvs0, count);
                        Append(ref uvs1, segment.Uvs1, count);
                        Append(ref uvs2, segment.Uvs2, count);
                        Append(ref uvs3, segment.Uvs3, count);
                        Append(ref tangents, segment.Tangents, count);
                        triangles.AddRange(segment.Triangles);
                    }
                }
            }

            internal unsafe BatchSegment Segment(Geometry geometry) => new BatchSegment
            {
                material = material,
                vertexCount = geometry.Vertices.Length,
                vertexOffset = geometry.VertexOffset,
                triangleCount = geometry.Triangles.Length,
                triangleOffset = geometry.TriangleOffset,
                vertices = vertices.data,
                colors = colors.data,
                tinted = geometry.Tinted,
                uvs0 = geometry.Uvs0 != null ? uvs0.data : null,
                uvs1 = geometry.Uvs1 != null ? uvs1.data : null,
                uvs2 = geometry.Uvs2 != null ? uvs2.data : null,
                uvs3 = geometry.Uvs3 != null ? uvs3.data : null,
                tangents = geometry.Tangents != null ? tangents.data : null,
                triangles = triangles.data,
            };

            internal void Dispose()
            {
                vertices.Dispose();
                colors.Dispose();
                uvs0.Dispose();
                uvs1.Dispose();
                uvs2.Dispose();
                uvs3.Dispose();
                tangents.Dispose();
                triangles.Dispose();
            }

            private static unsafe void Append(ref NativeBuffer<Vector4> buffer, Vector4[] values, int count)
            {
                if (values != null)
                {
                    buffer.AddRange(values);
                    return;
                }
                int start = buffer.count;
                // SetCount leaves the new slots as they were, so they are zeroed here.
                buffer.SetCount(start + count);
                if (count > 0) new Span<Vector4>(buffer.data + start, count).Clear();
            }

            private static int CompareMembers(Entry a, Entry b)
            {
                int result = SortingLayer.GetLayerValueFromID(a.Source.SortingLayerID)
                    .CompareTo(SortingLayer.GetLayerValueFromID(b.Source.SortingLayerID));
                if (result != 0) return result;
                result = a.Source.SortingOrder.CompareTo(b.Source.SortingOrder);
                // The instance id keeps equal sorting positions in a stable order, since List.Sort is not stable.
                return result != 0 ? result : ObjectUtils.GetInstanceIdCompat((Object)a.Source).CompareTo(ObjectUtils.GetInstanceIdCompat((Object)b.Source));
            }
        }
    }
}

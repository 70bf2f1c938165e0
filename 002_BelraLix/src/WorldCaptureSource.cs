/*
 * Wraps one world batch source so a group capture can redraw it into an offscreen image.
 * Construction suppresses the source through the batcher. Snapshot rebuilds a list of reusable
 * Part meshes from the batcher's geometry, but only when the revision, opacity or tint has
 * changed. Bounds projects those meshes into a plane to size the image, and Record draws them into
 * a command buffer. Snapshot must run before Bounds and Record, because both read only the first
 * count parts it left filled. Dispose releases the suppression and every Part's mesh and capture
 * material.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace BelraLix
    {
    /// <summary>
    /// Transform-based actor for one prepared world source.
    /// </summary>
    internal sealed class WorldCaptureSource : IDisposable
        {
        private readonly WorldBatcher batcher;
        private readonly Action<BatchSegment> receive;
        private readonly IDisposable suppression;
        /// <summary>
        /// Geometry revision seen by the last rebuild; null when the batcher reported none, in
        /// which case no parts are kept.
        /// </summary>
        private ulong? revision;
        /// <summary>
        /// Number of leading entries in parts filled by the last rebuild; Snapshot disposes the
        /// parts past it.
        /// </summary>
        private int count;
        private readonly List<Part> parts = new List<Part>();
        /// <summary>
        /// Opacity and tint baked into the part vertex colors; Snapshot rebuilds when either
        /// differs from the source's current value.
        /// </summary>
        private float opacity = 1f;
        private Color tint = Color.white;

        internal WorldCaptureSource(WorldBatcher batcher, IWorldBatchSource source)
            {
            this.batcher = batcher;
            Source = source;
            Transform = ((Component)source).transform;
            // Receive is bound once here, so each Snapshot passes the same delegate to
            // VisitGeometry instead of creating a new one.
            receive = Receive;
            suppression = batcher.Suppress(source);
            }

        internal IWorldBatchSource Source { get; }

        internal Transform Transform { get; }

        internal int MembershipRevision { get; set; }

        /// <summary>
        /// False when the last rebuild produced no segments or the source is currently
        /// render-suppressed; Record then draws nothing.
        /// </summary>
        internal bool HasContent => count > 0 && !Source.RenderSuppressed;

        internal void Snapshot()
            {
            ulong? nextRevision = batcher.GeometryRevision(Source);
            float nextOpacity = Mathf.Clamp01(Source.Opacity);
            Color nextTint = Source.Tint;
            // Nothing to do when geometry revision, clamped opacity and tint all match the last
            // rebuild. Two null revisions compare equal, so a source with no geometry stays at
            // zero parts.
            if (revision == nextRevision && opacity == nextOpacity && tint == nextTint) return;

            opacity = nextOpacity;
            tint = nextTint;
            // Resetting count before the visit makes Receive overwrite parts from index 0, reusing
            // their meshes. With no revision no segments arrive and count stays 0.
            count = 0;
            if (nextRevision != null) batcher.VisitGeometry(Source, receive);
            // Parts the visit did not refill are the trailing ones, and removing from the end
            // keeps the indices valid. Example: with 5 parts and 3 segments received, parts 4 and
            // 3 are disposed and removed.
            for (int part = parts.Count - 1; part >= count; part--)
                {
                parts[part].Dispose();
                parts.RemoveAt(part);
                }
            revision = nextRevision;
            }

        private void Receive(BatchSegment segment)
            {
            // The part list grows by one only when every existing part is already in use in this
            // visit.
            if (count == parts.Count) parts.Add(new Part());
            parts[count++].Update(segment, opacity, tint);
            }

        /// <summary>
        /// Returns the 2D rectangle covering every filled part after mapping its mesh bounds
        /// through the source's local-to-world matrix and then worldToPlane, with z dropped. With
        /// count 0 the result stays Rect.zero.
        /// </summary>
        internal Rect Bounds(Matrix4x4 worldToPlane)
            {
            Rect result = Rect.zero;
            Matrix4x4 worldToLocal = worldToPlane * Transform.localToWorldMatrix;
            for (int part = 0; part < count; part++)
                {
                Bounds bounds = parts[part].Mesh.bounds;
                Vector2 min = new Vector2(float.PositiveInfinity, float.PositiveInfinity);
                Vector2 max = new Vector2(float.NegativeInfinity, float.NegativeInfinity);
                // Bits 0, 1 and 2 of corner choose min or max on x, y and z, so the eight values
                // cover every box corner. For example, corner 5 is (max.x, min.y, max.z).
                for (int corner = 0; corner < 8; corner++)
                    {
                    Vector3 point = new Vector3(
                        (corner & 1) == 0 ? bounds.min.x : bounds.max.x,
                        (corner & 2) == 0 ? bounds.min.y : bounds.max.y,
                        (corner & 4) == 0 ? bounds.min.z : bounds.max.z);
                    // Assigning the Vector3 result to a Vector2 keeps only x and y.
                    Vector2 mapped = worldToLocal.MultiplyPoint3x4(point);
                    min = Vector2.Min(min, mapped);
                    max = Vector2.Max(max, mapped);
                    }
                result = ImageBounds.Union(result, new Rect(min, max - min));
                }
            return result;
            }

        internal void Record(CommandBuffer commands, Matrix4x4 worldToPlane, MaterialPropertyBlock properties)
            {
            if (!HasContent) return;
            Matrix4x4 worldToLocal = worldToPlane * Transform.localToWorldMatrix;
            for (int part = 0; part < count; part++)
                {
                Part value = parts[part];
                CanvasCaptureMaterialKey captureKey = new CanvasCaptureMaterialKey(value.Material, 255, false);
                // Bind obtains this part's capture material from the shared pool through
                // CaptureMaterial; Part.Dispose releases that reference.
                Material material = value.CaptureMaterial.Bind(CanvasCaptureMaterialPool.Instance, captureKey, value.Material);
                // The pass lookup runs only when the bound material's shader differs from the last
                // one resolved; otherwise the cached CapturePass is reused.
                if (value.CaptureShader != material.shader)
                    {
                    // The BelraLix/UI shader uses pass 0. Any other shader must have the named
                    // pass, and FindPass returns -1 when it is missing.
                    value.CapturePass = material.shader.name == "BelraLix/UI"
                        ? 0
                        : material.FindPass("BelraLixCapture");
                    // A missing pass throws out of Record instead of skipping the part.
                    if (value.CapturePass < 0) throw new NotSupportedException(
                        $"World material '{value.Material.name}' requires a BelraLixCapture pass that outputs premultiplied surface color before lighting.");
                    value.CaptureShader = material.shader;
                    }
                // Update builds only submesh 0, and every draw shares the same property block.
                commands.DrawMesh(value.Mesh, worldToLocal, material, 0, value.CapturePass, properties);
                }
            }

        /// <summary>
        /// Ends the suppression taken in the constructor and frees every part, including those past
        /// count.
        /// </summary>
        public void Dispose()
            {
            suppression.Dispose();
            for (int part = 0; part < parts.Count; part++) parts[part].Dispose();
            parts.Clear();
            }

        /// <summary>
        /// One rebuilt draw: a mesh owned by this object, plus the source material and its cached
        /// capture material, shader and pass.
        /// </summary>
        private sealed class Part : IDisposable
            {
            internal readonly Mesh Mesh;
            internal Material Material;
            internal MaterialCloneRef<CanvasCaptureMaterialKey> CaptureMaterial;
            internal Shader CaptureShader;
            internal int CapturePass;
            private readonly List<Color> colors = new List<Color>();
            /// <summary>
            /// Holds vertexCount zero vectors, which are used for any UV channel whose source
            /// pointer is null.
            /// </summary>
            private readonly List<Vector4> empty = new List<Vector4>();

            public Part()
                {
                Mesh = new Mesh
                    {
                    name = "World capture geometry",
                    hideFlags = HideFlags.HideAndDontSave
                    };
                }

            /// <summary>
            /// Rebuilds the mesh from one segment's vertex window [vertexOffset, vertexOffset +
            /// vertexCount) and index window [triangleOffset, triangleOffset + triangleCount).
            /// </summary>
            internal unsafe void Update(in BatchSegment segment, float opacity, Color tint)
                {
                Material = segment.material;
                Mesh.Clear();
                // 16-bit indices address at most 65535 vertices, so a segment of 70000 vertices
                // switches to 32-bit indices.
                Mesh.indexFormat = segment.vertexCount > ushort.MaxValue ? IndexFormat.UInt32 : IndexFormat.UInt16;
                // The view spans from the buffer start to the segment end; SetVertices copies only
                // the segment's range, and the view is released right after.
                var vertices = NativeBuffer.View<Vector3>(segment.vertices, segment.vertexOffset + segment.vertexCount);
                Mesh.SetVertices(vertices, segment.vertexOffset, segment.vertexCount);
                NativeBuffer.ReleaseNativeArray(ref vertices);
                colors.Clear();
                bool linear = QualitySettings.activeColorSpace == ColorSpace.Linear;
                // Tint scales RGB only for tinted segments. The result moves to linear space when
                // the project uses it, and then opacity scales alpha. Example: color (1, 0.5, 0.5,
                // 1), tint (0.5, 1, 1) and opacity 0.5 give (0.5, 0.5, 0.5, 0.5) before the linear
                // conversion.
                for (int vertex = 0; vertex < segment.vertexCount; vertex++)
                    {
                    Color color = segment.colors[segment.vertexOffset + vertex];
                    if (segment.tinted)
                        {
                        color.r *= tint.r;
                        color.g *= tint.g;
                        color.b *= tint.b;
                        }
                    if (linear) color = color.linear;
                    color.a *= opacity;
                    colors.Add(color);
                    }
                Mesh.SetColors(colors);
                empty.Clear();
                for (int vertex = 0; vertex < segment.vertexCount; vertex++) empty.Add(Vector4.zero);
                SetUv(0, segment.uvs0, segment);
                SetUv(1, segment.uvs1, segment);
                SetUv(2, segment.uvs2, segment);
                SetUv(3, segment.uvs3, segment);
                // Without tangents the mesh keeps none, because Clear removed the previous ones.
                if (segment.tangents != null)
                    {
                    var tangents = NativeBuffer.View<Vector4>(segment.tangents, segment.vertexOffset + segment.vertexCount);
                    Mesh.SetTangents(tangents, segment.vertexOffset, segment.vertexCount);
                    NativeBuffer.ReleaseNativeArray(ref tangents);
                    }
                var triangles = NativeBuffer.View<int>(segment.triangles, segment.triangleOffset + segment.triangleCount);
                // calculateBounds set to true recomputes Mesh.bounds, which Bounds reads; a base
                // vertex of 0 applies the indices as given.
                Mesh.SetIndices(triangles, segment.triangleOffset, segment.triangleCount,
                    MeshTopology.Triangles, 0, true, 0);
                NativeBuffer.ReleaseNativeArray(ref triangles);
                }

            private unsafe void SetUv(int channel, Vector4* values, in BatchSegment segment)
                {
                // A null channel pointer still gets a zero-filled channel of vertexCount entries.
                if (values == null)
                    {
                    Mesh.SetUVs(channel, empty);
                    return;
                    }
                var uvs = NativeBuffer.View<Vector4>(values, segment.vertexOffset + segment.vertexCount);
                Mesh.SetUVs(channel, uvs, segment.vertexOffset, segment.vertexCount);
                NativeBuffer.ReleaseNativeArray(ref uvs);
                }

            public void Dispose()
                {
                CaptureMaterial.Release();
                ObjectUtils.SafeDestroy(Mesh);
                }
            }
        }
    }

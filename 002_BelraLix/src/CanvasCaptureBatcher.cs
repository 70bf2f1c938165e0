/*
 * Merges a canvas's draws into as few draw calls as the data allows. Begin resets the run count
 * and stores the target size; each Add either extends the last open batch or starts the next one;
 * Record issues one DrawMesh per batch and then drops batches left over from a longer earlier
 * frame. Batches and their part lists persist between frames, so a combined mesh is rebuilt only
 * when its parts differ from last time.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace BelraLix
{
    /// <summary>
    /// Coalesces a canvas's commands into as few <see cref="CommandBuffer.DrawMesh"/> calls as it can: one per
    /// run of consecutive draws that share a style, a topology, a single-pass material and a 16-bit
    /// index range, each being one combined mesh.
    ///
    /// The style's state travels in a <see cref="MaterialPropertyBlock"/> rather than separate materials,
    /// which is what lets a long run of clipped content draw in one call. The block is copied when
    /// recorded, so it is rewritten per run.
    /// </summary>
    internal sealed class CanvasCaptureBatcher : System.IDisposable
    {
        /// <summary>
        /// A batch member, compared slot by slot against the previous frame to decide whether the
        /// combined mesh must be rebuilt.
        /// </summary>
        private readonly struct Part : System.IEquatable<Part>
        {
            internal readonly Mesh Mesh;
            internal readonly int SubMesh;
            private readonly int revision;

            internal Part(Mesh mesh, int revision, int subMesh)
            {
                Mesh = mesh;
                this.revision = revision;
                SubMesh = subMesh;
            }

            /// <summary>
            /// The revision lets the same Mesh object with different contents count as a change.
            /// </summary>
            public bool Equals(Part other) =>
                ReferenceEquals(Mesh, other.Mesh) && revision == other.revision && SubMesh == other.SubMesh;
        }

        private sealed class Batch : System.IDisposable
        {
            private readonly MaterialPropertyBlock properties = new();
            private PooledBuffer<Part> parts;
            private CanvasCaptureStyle style;
            private Mesh combined;
            private CombineInstance[] inputs;
            private int count;
            private int vertices;
            private MeshTopology topology;
            private bool changed;

            /// <summary>
            /// The vertex bound keeps a combined mesh addressable by 16-bit indices: a batch
            /// holding 65000 vertices accepts a 500-vertex mesh but not a 600-vertex one.
            /// </summary>
            internal bool Matches(in CanvasCaptureStyle next, int addedVertices, MeshTopology nextTopology) =>
                vertices + addedVertices <= 65535 && style.Equals(next) && topology == nextTopology;

            /// <summary>
            /// Parts are deliberately kept, so Add can compare this frame's sequence against the
            /// last one.
            /// </summary>
            internal void Begin(in CanvasCaptureStyle next, MeshTopology nextTopology)
            {
                style = next;
                topology = nextTopology;
                count = 0;
                vertices = 0;
            }

            internal void Add(Mesh mesh, int revision, int subMesh)
            {
                var part = new Part(mesh, revision, subMesh);
                // Slots past last frame's length are new, so they always force a rebuild.
                if (count == parts.count)
                {
                    PooledBuffer.Add(ref parts, part);
                    changed = true;
                }
                else if (!parts[count].Equals(part))
                {
                    parts[count] = part;
                    changed = true;
                }
                count++;
                vertices += mesh.vertexCount;
            }

            internal void Record(CommandBuffer commands, int width, int height)
            {
                // Leftover parts from a longer earlier run also count as a change.
                if (parts.count != count)
                {
                    PooledBuffer.RemoveRange(ref parts, count, parts.count - count);
                    changed = true;
                }
                Mesh mesh;
                int subMesh;
                // A single part needs no combining and is drawn straight from its source mesh.
                if (count == 1)
                {
                    mesh = parts[0].Mesh;
                    subMesh = parts[0].SubMesh;
                }
                else
                {
                    if (combined == null)
                    {
                        combined = new Mesh { name = "Canvas capture batch", hideFlags = HideFlags.HideAndDontSave };
                        combined.MarkDynamic();
                        // Forces the first build even if the parts happen to match.
                        changed = true;
                    }
                    if (changed)
                    {
                        if (inputs == null || inputs.Length != count)
                            inputs = new CombineInstance[count];
                        for (var i = 0; i < count; i++)
                        {
                            var part = parts[i];
                            inputs[i] = new CombineInstance
                            {
                                mesh = part.Mesh, subMeshIndex = part.SubMesh, transform = Matrix4x4.identity
                            };
                        }
                        // The mesh is cleared before the index format is set, then the parts are
                        // merged into one submesh with no transforms applied.
                        combined.Clear();
                        combined.indexFormat = IndexFormat.UInt16;
                        combined.CombineMeshes(inputs, true, false, false);
                        changed = false;
                    }
                    mesh = combined;
                    subMesh = 0;
                }
                style.Apply(properties, width, height);
                // A shader pass of -1 draws every pass of the material.
                commands.DrawMesh(mesh, Matrix4x4.identity, style.Material, subMesh, -1, properties);
            }

            public void Dispose() => ObjectUtils.SafeDestroy(combined);
        }

        private readonly List<Batch> batches = new();

        private int count;
        private int width;
        private int height;

        internal void Begin(int targetWidth, int targetHeight)
        {
            count = 0;
            width = targetWidth;
            height = targetHeight;
        }

        internal void Add(Mesh mesh, int revision, int subMesh, in CanvasCaptureStyle style)
        {
            Batch batch;
            var topology = mesh.GetTopology(subMesh);
            // A multi-pass material never joins an existing batch, so it always starts its own.
            if (count > 0 && style.Material.passCount == 1 &&
                batches[count - 1].Matches(in style, mesh.vertexCount, topology))
                batch = batches[count - 1];
            else
            {
                // A batch object from an earlier frame is reused when one exists at this index.
                if (count == batches.Count)
                    batches.Add(new Batch());
                batch = batches[count++];
                batch.Begin(in style, topology);
            }
            batch.Add(mesh, revision, subMesh);
        }

        internal void Record(CommandBuffer commands)
        {
            for (var i = 0; i < count; i++)
                batches[i].Record(commands, width, height);
            // Batches beyond this frame's count are disposed so their combined meshes do not
            // linger.
            for (var i = batches.Count - 1; i >= count; i--)
            {
                batches[i].Dispose();
                batches.RemoveAt(i);
            }
        }

        public void Dispose()
        {
            for (var i = 0; i < batches.Count; i++)
                batches[i].Dispose();
            batches.Clear();
        }
    }
}

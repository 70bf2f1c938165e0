using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace BelraLix {
    /// <summary>
    /// Image-space shader passes that share one command stream, recorded
    /// between a begin and an execute. Surfaces are retained under
    /// caller-chosen stable identities and a per-group index, so each operation
    /// reads a distinct surface and changing the operation list leaves the
    /// survivors rendering into their established surfaces.
    /// </summary>
    public sealed class ImageRenderContext : System.IDisposable {
        private static readonly int sourceId = Shader.PropertyToID("_ImageSource");
        private static readonly int sourceUvId = Shader.PropertyToID("_ImagePlaneToUv");
        private static readonly int sourceRectId = Shader.PropertyToID("_ImageSourceUvRect");
        private static readonly int outputBoundsId = Shader.PropertyToID("_ImageOutputBounds");
        private readonly Mesh quad;
        private readonly CommandBuffer own = new CommandBuffer { name = "Image processing" };
        /// <summary>
        /// Keys are compared by reference, so two identities that compare Equal still get separate
        /// surfaces.
        /// </summary>
        private readonly Dictionary<object, SurfaceGroup> groups = new Dictionary<object, SurfaceGroup>(ReferenceIdentityComparer<object>.Instance);
        private readonly List<object> retired = new List<object>();
        private CommandBuffer commands;
        private SurfaceGroup group;
        private int cursor, passes;
        private bool recording;

        public ImageRenderContext() {
            quad = new Mesh { name = "Image processing quad", hideFlags = HideFlags.HideAndDontSave };
            // A unit quad from 0 to 1, matching the Ortho(0,1,0,1) projection in Draw, so each
            // pass covers its whole target.
            quad.vertices = new[] {
                Vector3.zero, Vector3.up,
                new Vector3(1.0f, 1.0f), Vector3.right
            };
            quad.SetTriangles(new[] { 0, 1, 2, 2, 3, 0 }, 0);
            // Passing true drops the CPU-side copy; the quad cannot be read or edited afterwards.
            quad.UploadMeshData(true);
        }

        /// <summary>
        /// Whether surfaces are ensured in an HDR format when drawn into.
        /// </summary>
        internal bool Hdr { get; set; }

        /// <summary>
        /// Passes recorded since the last <see cref="Begin()"/>.
        /// </summary>
        public int PassCount => passes;

        /// <summary>Bytes across every group's surfaces.</summary>
        public long AllocatedBytes {
            get {
                long bytes = 0;
                foreach (var entry in groups) foreach (RenderSurface surface in entry.Value.Surfaces.Values) bytes += surface.AllocatedBytes;
                return bytes;
            }
        }

        public void Begin() => Begin(null);

        internal void Begin(CommandBuffer target) {
            // The context's own buffer is cleared even when a caller's stream is used, so nothing
            // stale is executed later.
            own.Clear();
            commands = target ?? own;
            passes = 0;
            recording = true;
            // Used is reset here, and Execute releases every group that was not entered again
            // before it ends.
            foreach (var entry in groups) {
                entry.Value.Used = false;
                entry.Value.Recorded.Clear();
            }
            // The context itself is the default group, so passes drawn before any BeginGroup still
            // get stable slots.
            BeginGroup(this);
        }

        public void BeginGroup(object identity) {
            RequireRecording();
            if (identity == null) throw new System.ArgumentNullException(nameof(identity));
            if (!groups.TryGetValue(identity, out group)) groups.Add(identity, group = new SurfaceGroup());
            // A second entry would restart the cursor and rewrite the same slots in one sequence.
            if (group.Used) throw new System.InvalidOperationException("An image pass group cannot be recorded twice in one sequence.");
            group.Used = true;
            // Slots count from zero per group, so the same operation order reaches the same
            // surfaces in every sequence.
            cursor = 0;
        }

        /// <summary>Consecutive surface slots one operation claims; returns the first.</summary>
        public int Reserve(int count) {
            RequireRecording();
            if (count < 0) throw new System.ArgumentOutOfRangeException(nameof(count));
            int first = cursor;
            // Overflow throws instead of wrapping to negative slot numbers.
            cursor = checked(cursor + count);
            return first;
        }

        /// <summary>
        /// Records one pass into a surface in <paramref name="layout"/> and
        /// returns the resulting frame. Slot -1 claims the next slot; otherwise
        /// the slot must have been reserved in the current group. The material
        /// and properties are read when the stream executes.
        /// </summary>
        public ImageFrame Draw(in ImageFrame source, in RasterLayout layout, Material material, MaterialPropertyBlock properties, int pass = 0, int slot = -1) {
            RequireRecording();
            if (source.Texture == null) throw new System.ArgumentException("An image pass requires a populated source image.", nameof(source));
            if (material == null) throw new System.ArgumentNullException(nameof(material));
            if (properties == null) throw new System.ArgumentNullException(nameof(properties));
            if (slot == -1) { slot = Reserve(1); }
            else if (slot < 0 || slot >= cursor) throw new System.ArgumentOutOfRangeException(nameof(slot));
            if (!group.Recorded.Add(slot)) throw new System.InvalidOperationException("An image pass slot cannot be written twice in one sequence.");
            if (!group.Surfaces.TryGetValue(slot, out RenderSurface surface)) group.Surfaces.Add(slot, surface = new RenderSurface("Image processing surface", 0));
            if (surface.Ensure(layout, Hdr) && commands != own && !RenderSurface.Recording) surface.Clear();
            passes++;
            properties.SetTexture(sourceId, source.Texture);
            properties.SetMatrix(sourceUvId, source.PlaneToTexture);
            // The source UV rect is packed as xMin, yMin, xMax, yMax, while the output bounds
            // below are packed as x, y, width, height.
            Rect uv = source.Layout.UvRect;
            properties.SetVector(sourceRectId, new Vector4(uv.xMin, uv.yMin, uv.xMax, uv.yMax));
            Rect b = layout.Bounds;
            properties.SetVector(outputBoundsId, new Vector4(b.x, b.y, b.width, b.height));
            surface.BeginPass(commands, Matrix4x4.Ortho(0f, 1f, 0f, 1f, -1f, 1f));
            commands.DrawMesh(quad, Matrix4x4.identity, material, 0, pass, properties);
            // Resets the scissor after each pass, so later commands in a shared stream are not
            // clipped.
            commands.DisableScissorRect();
            return new ImageFrame(surface);
        }

        /// <summary>
        /// Ends recording. The stream is executed here only when this context
        /// owns it; a stream passed to Begin is left to its owner. Groups not
        /// used in this sequence are released.
        /// </summary>
        public void Execute() {
            RequireRecording();
            recording = false;
            // A caller's stream is not executed here; its owner runs it.
            if (commands == own) RenderSurface.Execute(own, QualitySettings.activeColorSpace == ColorSpace.Linear);
            commands = null;
            // Members that could not record vanish immediately rather than
            // holding texture memory until some other context is disposed.
            retired.Clear();
            // Keys are collected first, because removing from a Dictionary during enumeration
            // throws.
            foreach (var entry in groups) {
                entry.Value.Recorded.Clear();
                if (!entry.Value.Used) retired.Add(entry.Key);
            }
            for (int i = 0; i < retired.Count; i++) {
                groups[retired[i]].Dispose();
                groups.Remove(retired[i]);
            }
        }

        /// <summary>
        /// Allowed in any state; it ends any recording in progress.
        /// </summary>
        public void Dispose() {
            recording = false;
            foreach (var entry in groups) entry.Value.Dispose();
            groups.Clear();
            own.Dispose();
            ObjectUtils.SafeDestroy(quad);
        }

        private sealed class SurfaceGroup : System.IDisposable {
            internal bool Used;
            internal readonly Dictionary<int, RenderSurface> Surfaces = new Dictionary<int, RenderSurface>();
            internal readonly HashSet<int> Recorded = new HashSet<int>();
            public void Dispose() {
                foreach (RenderSurface surface in Surfaces.Values) surface.Dispose();
                Surfaces.Clear();
            }
        }

        private void RequireRecording() {
            if (!recording) throw new System.InvalidOperationException("Image passes must be recorded between Begin and Execute.");
        }
    }
}

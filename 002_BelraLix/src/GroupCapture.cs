using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace BelraLix {
    /// <summary>
    /// One group snapshot: the rendered region as a texture and the affine map
    /// from a caller's plane into its texture coordinates. Bounds is the region
    /// in the caller's plane.
    /// </summary>
    public readonly struct ImageFrame {
        public readonly RenderTexture Texture;
        public readonly RasterLayout Layout;
        public readonly Rect Bounds;
        public readonly Matrix4x4 PlaneToTexture;

        public ImageFrame(RenderSurface surface) {
            Texture = surface.Texture;
            Layout = surface.Layout;
            Bounds = Layout.Bounds;
            PlaneToTexture = Layout.PlaneToTexture;
        }

        private ImageFrame(in ImageFrame source, in Matrix4x4 imageToPlane) {
            Texture = source.Texture;
            Layout = source.Layout;
            // Only the x/y part of the map is used. Bounds becomes the bounding box of the old
            // bounds in the new plane.
            Matrix4x4 planar = ImageBounds.PlaneTransform(imageToPlane);
            Bounds = ImageBounds.Transform(planar, source.Bounds);
            // New plane points are mapped back through the inverse into the old plane, then into
            // the texture, so the texture coordinates stay the same.
            PlaneToTexture = source.PlaneToTexture * planar.inverse;
        }

        /// <summary>
        /// This frame re-parameterized by an affine map from image to plane
        /// coordinates, of which only the planar part is used. The texture and
        /// rendered layout are unchanged.
        /// </summary>
        public ImageFrame Transformed(in Matrix4x4 imageToPlane) => new ImageFrame(this, imageToPlane);
    }

    /// <summary>
    /// Base of one group capture: renders a region into a retained surface,
    /// exposed as <see cref="Frame"/>, and tracks the requested output and the
    /// required input bounds. Disposing releases the surface and its command
    /// buffer.
    /// </summary>
    public abstract class GroupCapture : IDisposable {
        private static readonly List<GroupCapture> active = new List<GroupCapture>();

        /// <summary>
        /// The static constructor subscribes once per domain, so every open capture is disposed on
        /// quit.
        /// </summary>
        static GroupCapture() => Application.quitting += DisposeAll;

        private readonly string kind;
        private protected readonly RenderSurface surface;
        private protected readonly Func<Rect> bounds;
        private protected readonly Func<Rect, Rect> requiredInput;
        private protected CommandBuffer commands;
        private protected bool disposed;
        private protected Rect outputBounds;
        private protected Rect requestedOutput;
        private protected Rect inputBounds;
        private protected Vector2 pixelDensity;
        private protected bool refresh = true;

        private protected abstract Transform Owner { get; }
        private protected abstract void Release();

        /// <summary>
        /// Bounds is required. A null requiredInput means the input equals the output, as
        /// ResolveInput applies.
        /// </summary>
        private protected GroupCapture(string kind, Func<Rect> bounds, Func<Rect, Rect> requiredInput) {
            this.kind = kind;
            this.bounds = bounds ?? throw new ArgumentNullException(nameof(bounds));
            this.requiredInput = requiredInput;
            surface = new RenderSurface(kind + " surface", 24);
        }

        public ImageFrame Frame => new ImageFrame(surface);

        public Rect SourceBounds { get; private protected set; }

        /// <summary>
        /// The output rectangle in the current plane, taken from the requested
        /// output when input is resolved. Kept after disposal.
        /// </summary>
        public Rect OutputRect { get; private set; }

        /// <summary>
        /// While true and a ready snapshot exists with no pending refresh, the
        /// group keeps its last snapshot instead of resolving new input.
        /// </summary>
        public bool Frozen { get; set; }

        /// <summary>
        /// Incremented each time the composition is rebuilt, so a consumer can
        /// cache across frames and invalidate on change.
        /// </summary>
        public ulong Revision { get; private protected set; }

        public bool IsReady { get; private protected set; }

        /// <summary>
        /// Forces re-composition next frame, for instance when animating a
        /// parameter that content change detection cannot observe.
        /// </summary>
        public void Refresh() => refresh = true;

        /// <summary>
        /// Bytes the surface occupies.
        /// </summary>
        internal long AllocatedBytes => surface.AllocatedBytes;

        /// <summary>
        /// A snapshot counts only while the texture is still created; a lost texture forces a new
        /// resolve even when frozen.
        /// </summary>
        private protected bool HasSnapshot => Frozen && IsReady && !refresh
            && surface.Texture != null && surface.Texture.IsCreated();

        private protected void Open() {
            commands = new CommandBuffer { name = kind + " composition" };
            active.Add(this);
        }

        private protected void RequireBounds(Rect value, string role) {
            if (!float.IsFinite(value.x) || !float.IsFinite(value.y)
                    || !float.IsFinite(value.width) || !float.IsFinite(value.height)) {
                throw new InvalidOperationException(
                    $"{kind} '{Owner.name}' returned non-finite {role} bounds.");
            }
        }

        private protected bool ResolveInput() {
            // Returns false without touching OutputRect when the request is empty, so the last
            // output rectangle stays in place.
            if (HasSnapshot || requestedOutput.width <= 0.0f || requestedOutput.height <= 0.0f) return false;
            OutputRect = requestedOutput;
            inputBounds = requiredInput?.Invoke(OutputRect) ?? OutputRect;
            // Checked after the callback, because disposal during it leaves no surface to render
            // into.
            if (disposed) return false;
            RequireBounds(inputBounds, "required input");
            return inputBounds.width > 0.0f && inputBounds.height > 0.0f;
        }

        public void Dispose() {
            // Repeated calls do nothing, so disposal on quit and by hand can both happen.
            if (disposed) return;
            disposed = true;
            active.Remove(this);
            Release();
            commands.Dispose();
            surface.Dispose();
            // Cleared last, so HasSnapshot is false after disposal.
            IsReady = false;
        }

        private static void DisposeAll() {
            // Each Dispose removes from the list.
            while (active.Count > 0) active[active.Count - 1].Dispose();
        }
    }
}

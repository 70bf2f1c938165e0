/*
 * Owns one pooled render texture for a plane's raster image and records the commands that draw
 * into it. Allocate obtains or recreates the texture when its size or HDR format changes.
 * BeginPass appends a clear, the viewport, the content scissor and the matrices to the caller's
 * buffer. Execute runs such a buffer and afterwards restores sRGB writing, the GL matrix and the
 * GUI z-test global. Dispose returns the texture to the pool and resets Layout.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

namespace BelraLix
{
    /// <summary>
    /// A render-texture target for one plane's raster image, sized to its layout.
    /// </summary>
    public sealed partial class RenderSurface : IDisposable
    {
        readonly string name;
        readonly int depth;   // depth bits: 0, 16 or 24
        RenderTexture texture;
        bool hdrTexture;

        public RenderSurface(string name, int depth = 0)
        {
            // Any other depth is rejected here, before a texture exists.
            if (depth is not (0 or 16 or 24)) throw new ArgumentOutOfRangeException(nameof(depth));
            (this.name, this.depth) = (name, depth);
        }

        public RenderTexture Texture => texture;

        public RasterLayout Layout { get; private set; }

        /// <summary>
        /// Counts 8 bytes per texel for ARGBHalf or 4 for ARGB32, plus depth / 8, or 4 for 24-bit
        /// depth. A 256 by 128 HDR surface with 16-bit depth reports 256 × 128 × 10 = 327680.
        /// </summary>
        internal long AllocatedBytes => texture == null
            ? 0 : (long)texture.width * texture.height * ((hdrTexture ? 8 : 4) + (depth == 24 ? 4 : depth / 8));

        internal static bool Recording { get; set; }

        public void Ensure(in RasterLayout layout) => Ensure(in layout, false);

        /// <summary>
        /// Returns true whenever the pool supplied a different texture or the GPU resource had to
        /// be created, both of which leave the contents undefined.
        /// </summary>
        internal bool Allocate(Vector2Int size, bool hdr)
        {
            bool allocated = false;
            if (texture == null || texture.width != size.x || texture.height != size.y || hdrTexture != hdr)
            {
                var format = hdr ? RenderTextureFormat.ARGBHalf : RenderTextureFormat.ARGB32;
                // Checked before Dispose, so an unsupported HDR request throws while the current
                // texture and Layout stay intact.
                if (hdr && !SystemInfo.SupportsRenderTextureFormat(format))
                    throw new NotSupportedException($"Surface '{name}' needs half-float render textures, which this graphics device does not support.");

                // Releases the old texture to the pool and also resets Layout to default.
                Dispose();
                // A depth face stays memoryless; the color buffer persists for sampling.
                texture = RenderTexture.GetTemporary(size.x, size.y, depth, format, RenderTextureReadWrite.Default, 1, depth == 0 ? RenderTextureMemoryless.None : RenderTextureMemoryless.Depth);
                texture.name = name;
                texture.filterMode = FilterMode.Bilinear;
                texture.wrapMode = TextureWrapMode.Clamp;
                hdrTexture = hdr;
                allocated = true;
            }

            // A pooled texture can come back uncreated. A failed Create releases it and throws.
            if (!texture.IsCreated())
            {
                if (!texture.Create())
                {
                    Dispose();
                    throw new InvalidOperationException(
                        $"Surface '{name}' could not create its {size.x} by {size.y} GPU allocation.");
                }

                allocated = true;
            }
            return allocated;
        }

        /// <summary>Completes clearing the plane before user content records.</summary>
        internal void Clear()
        {
            using var commands = new CommandBuffer { name = "BelraLix surface clear" };
            RecordClear(commands);
            Graphics.ExecuteCommandBuffer(commands);
        }

        /// <summary>
        /// SetRenderTarget inside RecordClear resets the viewport to the whole texture, so the
        /// viewport and the content scissor must follow it. The scissor keeps drawing off the
        /// border.
        /// </summary>
        internal void BeginPass(CommandBuffer commands, Matrix4x4 projection)
        {
            RecordClear(commands);
            commands.SetViewport(Layout.Viewport);
            commands.EnableScissorRect(Layout.ContentViewport);
            commands.SetViewProjectionMatrices(Matrix4x4.identity, projection);
        }

        void RecordClear(CommandBuffer commands)
        {
            // Nothing is loaded because the clear that follows overwrites color, depth and
            // stencil; only color is stored.
            commands.SetRenderTarget(texture, RenderBufferLoadAction.DontCare, RenderBufferStoreAction.Store,
                RenderBufferLoadAction.DontCare, RenderBufferStoreAction.DontCare);
            commands.ClearRenderTarget(RTClearFlags.All, Color.clear, 1f, 0);
        }

        internal static void Execute(CommandBuffer commands, bool srgb)
        {
            // Both values are captured before the buffer runs. The finally block restores them and
            // pops the GL matrix even when execution throws.
            bool wasSrgb = GL.sRGBWrite;
            float zTestMode = Shader.GetGlobalFloat(CanvasShaderIds.GuiZTestMode);
            GL.PushMatrix();
            try
            {
                GL.sRGBWrite = srgb;
                Graphics.ExecuteCommandBuffer(commands);
            }
            finally
            {
                GL.PopMatrix();
                GL.sRGBWrite = wasSrgb;
                Shader.SetGlobalFloat(CanvasShaderIds.GuiZTestMode, zTestMode);
            }
        }

        public void Dispose()
        {
            // Reset before the null check, so an unallocated surface also forgets its layout.
            Layout = default;
            if (texture == null) return;

            var released = texture;
            texture = null;
            RenderTexture.ReleaseTemporary(released);
        }
    }
}

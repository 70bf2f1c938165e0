// Stand-in for UnityEngine.ComputeBuffer, ComputeBufferType and Graphics (Unity engine core module); written from
// Unity's documentation and this project's callers, not Unity's code. A buffer keeps a copy of its data in
// memory; a blit has no GPU to run on and does nothing, and a region copy moves the textures' device memory; an
// executed command buffer carries out its commands at once (UnityEngine.Rendering.CommandBuffer).
using System;

namespace UnityEngine
{
    public enum ComputeBufferType { Default = 0, Raw = 1, Append = 2, Counter = 4, Constant = 8, Structured = 16 }

    public sealed class ComputeBuffer : IDisposable
    {
        public int count { get; }
        public int stride { get; }
        internal Array data;

        public ComputeBuffer(int count, int stride, ComputeBufferType type)
        {
            this.count = count;
            this.stride = stride;
        }

        public void SetData(Array data) => this.data = (Array)data.Clone();

        public void Dispose() => data = null;
    }

    public static class Graphics
    {
        /// <summary>Carries out the buffer's commands now, outside any camera, starting on RenderTexture.active.</summary>
        public static void ExecuteCommandBuffer(Rendering.CommandBuffer buffer)
        {
            if (buffer == null) throw new ArgumentNullException(nameof(buffer));
            buffer.Execute(RenderTexture.active, null);
        }

        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1) { }

        public static void CopyTexture(Texture src, int srcElement, int srcMip, Texture dst, int dstElement, int dstMip) { }

        // Copies a region of mip 0 between the textures' device memory (StandIn.Gpu); same-format textures only.
        public static void CopyTexture(Texture src, int srcElement, int srcMip, int srcX, int srcY, int srcWidth, int srcHeight,
            Texture dst, int dstElement, int dstMip, int dstX, int dstY)
        {
            if (src.graphicsFormat != dst.graphicsFormat || srcMip != 0 || dstMip != 0)
                throw new ArgumentException("The stand-in copies mip 0 between textures of one format.");
            int block = (int)Experimental.Rendering.GraphicsFormatUtility.GetBlockSize(src.graphicsFormat);
            Span<byte> from = StandIn.Gpu.Memory(src), to = StandIn.Gpu.Memory(dst);
            for (int row = 0; row < srcHeight; row++)
                from.Slice((((srcElement * src.height) + srcY + row) * src.width + srcX) * block, srcWidth * block)
                    .CopyTo(to.Slice((((dstElement * dst.height) + dstY + row) * dst.width + dstX) * block));
        }
    }
}

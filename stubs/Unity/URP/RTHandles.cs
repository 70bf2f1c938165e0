// Stand-in for the parts of Unity's Scriptable Render Pipeline Core package that sit in UnityEngine.Rendering (RTHandle,
// RTHandles, Blitter, UnsafeCommandBuffer, CommandBufferHelpers, ContextContainer and ContextItem); written from
// Unity's documentation and this project's callers, not Unity's code. A handle wraps a render texture (none: the back
// buffer); a camera-texture blit records a blit into the command buffer; a context container keeps one item of each
// type, made on first request.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    /// <summary>A render texture as the render pipelines pass it around.</summary>
    public class RTHandle
    {
        internal RTHandle(RenderTexture texture) => rt = texture;

        /// <summary>The texture; null for the back buffer.</summary>
        public RenderTexture rt { get; }
    }

    public static class RTHandles
    {
        /// <summary>A handle over an existing render texture, which stays the caller's to release.</summary>
        public static RTHandle Alloc(RenderTexture texture, bool transferOwnership = false)
        {
            if (texture == null) throw new ArgumentNullException(nameof(texture));
            return new RTHandle(texture);
        }
    }

    /// <summary>A command buffer as an unsafe render graph pass records into it.</summary>
    public class UnsafeCommandBuffer
    {
        internal readonly CommandBuffer m_WrappedCommandBuffer;

        internal UnsafeCommandBuffer(CommandBuffer wrapped) => m_WrappedCommandBuffer = wrapped;
    }

    public static class CommandBufferHelpers
    {
        /// <summary>The command buffer an unsafe pass's buffer records into.</summary>
        public static CommandBuffer GetNativeCommandBuffer(UnsafeCommandBuffer baseBuffer) => baseBuffer.m_WrappedCommandBuffer;
    }

    public static class Blitter
    {
        /// <summary>Copies a camera texture into another; the back buffer (a handle without a texture) is the camera target.</summary>
        public static void BlitCameraTexture(CommandBuffer cmd, RTHandle source, RTHandle destination)
        {
            if (cmd == null) throw new ArgumentNullException(nameof(cmd));
            cmd.Blit(Identifier(source), Identifier(destination));
        }

        static RenderTargetIdentifier Identifier(RTHandle handle) =>
            handle?.rt != null ? new RenderTargetIdentifier(handle.rt) : new RenderTargetIdentifier(BuiltinRenderTextureType.CameraTarget);
    }

    /// <summary>One piece of a frame's data that a render pipeline shares with its passes.</summary>
    public abstract class ContextItem
    {
    }

    /// <summary>A frame's data, one item of each type.</summary>
    public class ContextContainer
    {
        readonly Dictionary<Type, ContextItem> m_Items = new Dictionary<Type, ContextItem>();

        public T Get<T>() where T : ContextItem, new()
        {
            if (!m_Items.TryGetValue(typeof(T), out ContextItem item)) m_Items.Add(typeof(T), item = new T());
            return (T)item;
        }
    }
}

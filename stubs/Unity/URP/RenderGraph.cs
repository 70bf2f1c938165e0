// Stand-in for the render graph of Unity's Scriptable Render Pipeline Core package (UnityEngine.Rendering.RenderGraphModule:
// RenderGraph, TextureHandle, AccessFlags, IUnsafeRenderGraphBuilder, UnsafeGraphContext, BaseRenderFunc); written from
// Unity's documentation and this project's callers, not Unity's code. A graph records the passes added to it, with the
// textures each declares and its render function; the renderer that owns the graph then executes the passes in the
// order they were added, each render function recording into a command buffer that is carried out at once on the
// camera's colour target (UnityEngine.Rendering.CommandBuffer). A pass that may be culled and writes no texture is
// culled; a pass without a render function is an error, as in Unity.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering.RenderGraphModule
{
    /// <summary>How a pass uses a texture.</summary>
    [Flags]
    public enum AccessFlags { None = 0, Read = 1, Write = 2, ReadWrite = 3, Discard = 4, WriteAll = 6 }

    /// <summary>A texture as the graph knows it; the default handle names none.</summary>
    public readonly struct TextureHandle
    {
        internal readonly RTHandle m_Handle;

        internal TextureHandle(RTHandle handle) => m_Handle = handle;

        /// <summary>The handle the texture was imported from.</summary>
        public static implicit operator RTHandle(TextureHandle texture) => texture.m_Handle;
    }

    /// <summary>The function that records a pass's commands when the graph executes it.</summary>
    public delegate void BaseRenderFunc<PassData, ContextType>(PassData data, ContextType renderGraphContext) where PassData : class, new();

    /// <summary>What an unsafe pass's render function records into.</summary>
    public class UnsafeGraphContext
    {
        public UnsafeCommandBuffer cmd;
    }

    /// <summary>Declares what an unsafe pass uses; disposing it adds the pass to the graph.</summary>
    public interface IUnsafeRenderGraphBuilder : IDisposable
    {
        void UseTexture(in TextureHandle input, AccessFlags flags = AccessFlags.Read);
        void AllowPassCulling(bool value);
        void AllowGlobalStateModification(bool value);
        void SetRenderFunc<PassData>(BaseRenderFunc<PassData, UnsafeGraphContext> renderFunc) where PassData : class, new();
    }

    public class RenderGraph
    {
        readonly List<Pass> m_Passes = new List<Pass>();

        internal RenderGraph() { }

        /// <summary>Makes a texture from outside the graph known to it.</summary>
        public TextureHandle ImportTexture(RTHandle rt)
        {
            if (rt == null) throw new ArgumentNullException(nameof(rt));
            return new TextureHandle(rt);
        }

        /// <summary>Starts a pass whose render function may record any command; passData is made here for it.</summary>
        public IUnsafeRenderGraphBuilder AddUnsafePass<PassData>(string passName, out PassData passData) where PassData : class, new()
        {
            passData = new PassData();
            return new Builder(this, new Pass(passName, passData));
        }

        /// <summary>Executes the recorded passes in order on the camera's colour target (null: the back buffer), then forgets them.</summary>
        internal void Execute(RenderTexture colorTarget, Camera camera)
        {
            try
            {
                foreach (Pass pass in m_Passes)
                {
                    if (pass.render == null)
                        throw new InvalidOperationException("Render graph pass '" + pass.name + "' has no render function.");
                    if (pass.allowCulling && !pass.writes) continue;
                    var commands = new CommandBuffer { name = pass.name };
                    pass.render(new UnsafeGraphContext { cmd = new UnsafeCommandBuffer(commands) });
                    commands.Execute(colorTarget, camera);
                }
            }
            finally { m_Passes.Clear(); }
        }

        sealed class Pass
        {
            internal readonly string name;
            internal readonly object data;
            internal Action<UnsafeGraphContext> render;
            internal bool allowCulling = true;
            internal bool writes;
            internal bool modifiesGlobalState;

            internal Pass(string name, object data)
            {
                this.name = name;
                this.data = data;
            }
        }

        sealed class Builder : IUnsafeRenderGraphBuilder
        {
            readonly RenderGraph m_Graph;
            Pass m_Pass;

            internal Builder(RenderGraph graph, Pass pass)
            {
                m_Graph = graph;
                m_Pass = pass;
            }

            public void UseTexture(in TextureHandle input, AccessFlags flags = AccessFlags.Read)
            {
                if (input.m_Handle == null) throw new ArgumentException("The texture handle names no texture.", nameof(input));
                Current.writes |= (flags & AccessFlags.Write) != 0;
            }

            public void AllowPassCulling(bool value) => Current.allowCulling = value;

            public void AllowGlobalStateModification(bool value) => Current.modifiesGlobalState = value;

            public void SetRenderFunc<PassData>(BaseRenderFunc<PassData, UnsafeGraphContext> renderFunc) where PassData : class, new()
            {
                if (renderFunc == null) throw new ArgumentNullException(nameof(renderFunc));
                Pass pass = Current;
                var data = (PassData)pass.data;
                pass.render = context => renderFunc(data, context);
            }

            public void Dispose()
            {
                if (m_Pass == null) return;
                m_Graph.m_Passes.Add(m_Pass);
                m_Pass = null;
            }

            Pass Current => m_Pass ?? throw new InvalidOperationException("The pass was already added to the graph.");
        }
    }
}

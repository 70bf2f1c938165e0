// Part of the stand-in for the Unity engine (not Unity's code, and no Unity API): what a host or test reads of the
// rendering commands the code records. A command buffer keeps its commands as they were recorded (Of); executing
// them keeps each draw on the render texture it went into, until a colour clear of that texture or a blit into it
// (DrawnInto).
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.StandIn
{
    public static class Commands
    {
        /// <summary>The commands recorded into the buffer since it was last cleared, in order.</summary>
        public static IReadOnlyList<Command> Of(CommandBuffer buffer) => buffer.m_Commands.AsReadOnly();

        /// <summary>The draws executed into the texture since its colour was last cleared or blitted over, in order.</summary>
        public static IReadOnlyList<Draw> DrawnInto(RenderTexture texture) => texture.m_Draws.AsReadOnly();

        /// <summary>One recorded command: the CommandBuffer method's name and the arguments that method takes.</summary>
        public sealed class Command
        {
            internal Command(string name) => Name = name;

            public string Name { get; }
            /// <summary>SetRenderTarget's target, or Blit's destination.</summary>
            public RenderTargetIdentifier Target { get; internal set; }
            /// <summary>Blit's source.</summary>
            public RenderTargetIdentifier Source { get; internal set; }
            public RTClearFlags ClearFlags { get; internal set; }
            public Color Color { get; internal set; }
            /// <summary>SetViewport's or EnableScissorRect's rect, in pixels.</summary>
            public Rect Rect { get; internal set; }
            public Matrix4x4 View { get; internal set; }
            public Matrix4x4 Projection { get; internal set; }
            public Mesh Mesh { get; internal set; }
            public Matrix4x4 Matrix { get; internal set; }
            public Material Material { get; internal set; }
            public int SubMesh { get; internal set; }
            public int Pass { get; internal set; }
            /// <summary>A copy of DrawMesh's property block as it was when recorded; null without one.</summary>
            public MaterialPropertyBlock Properties { get; internal set; }
            public int NameID { get; internal set; }
            public float Value { get; internal set; }

            public override string ToString() => Name;
        }

        /// <summary>A draw as it was executed: the recorded DrawMesh and the state it ran under.</summary>
        public readonly struct Draw
        {
            internal Draw(Command command, Rect viewport, Rect? scissor, Matrix4x4 view, Matrix4x4 projection)
            {
                Command = command;
                Viewport = viewport;
                Scissor = scissor;
                View = view;
                Projection = projection;
            }

            public Command Command { get; }
            public Rect Viewport { get; }
            /// <summary>The scissor rect in pixels; null while scissoring was off.</summary>
            public Rect? Scissor { get; }
            public Matrix4x4 View { get; }
            public Matrix4x4 Projection { get; }
        }
    }
}

// Stand-in for UnityEngine.Rendering.CommandBuffer, RenderTargetIdentifier, BuiltinRenderTextureType, CameraEvent,
// RTClearFlags and the render buffer load and store actions (Unity engine core module); written from Unity's
// documentation and this project's callers, not Unity's code. A buffer records its commands in order
// (StandIn.Commands.Of reads them); executing it (Graphics.ExecuteCommandBuffer, or a camera it is attached to when
// the camera renders) carries them out on the stand-in's texture memory: a colour clear fills the target's texels and
// forgets what was drawn into it, a blit copies texels (StandIn.Gpu), forgets what was drawn into its destination and
// makes the destination the target, a draw
// is kept on its target render texture with the viewport, scissor and matrices it was drawn with
// (StandIn.Commands.DrawnInto), and a global value is set. The back buffer has no texels: nothing reaches a screen,
// a draw into it is dropped and a blit from it reads transparent black.
using System;
using System.Collections.Generic;
using UnityEngine.Experimental.Rendering;
using UnityEngine.StandIn;

namespace UnityEngine.Rendering
{
    /// <summary>Render targets the engine names rather than a texture.</summary>
    public enum BuiltinRenderTextureType
    {
        /// <summary>The render target active when the command runs.</summary>
        CurrentActive = 1,
        /// <summary>The target of the camera rendering: its target texture, or the back buffer.</summary>
        CameraTarget = 2,
    }

    /// <summary>Where in a built-in pipeline camera's rendering a command buffer attached to it runs.</summary>
    public enum CameraEvent
    {
        /// <summary>After the opaque geometry and skybox, before the transparent geometry.</summary>
        BeforeForwardAlpha = 16,
        /// <summary>After everything the camera renders, image effects included.</summary>
        AfterEverything = 20,
    }

    [Flags]
    public enum RTClearFlags { None = 0, Color = 1, Depth = 2, Stencil = 4, DepthStencil = 6, ColorDepth = 3, ColorStencil = 5, All = 7 }

    public enum RenderBufferLoadAction { Load = 0, Clear = 1, DontCare = 2 }

    public enum RenderBufferStoreAction { Store = 0, Resolve = 1, StoreAndResolve = 2, DontCare = 3 }

    /// <summary>A render target: a texture, or one the engine names.</summary>
    public readonly struct RenderTargetIdentifier
    {
        internal readonly Texture m_Texture;
        internal readonly BuiltinRenderTextureType m_Type;

        public RenderTargetIdentifier(Texture tex)
        {
            m_Texture = tex;
            m_Type = 0;
        }

        public RenderTargetIdentifier(BuiltinRenderTextureType type)
        {
            m_Texture = null;
            m_Type = type;
        }

        public static implicit operator RenderTargetIdentifier(Texture tex) => new RenderTargetIdentifier(tex);
        public static implicit operator RenderTargetIdentifier(BuiltinRenderTextureType type) => new RenderTargetIdentifier(type);
    }

    /// <summary>A list of rendering commands, recorded now and carried out when the buffer is executed.</summary>
    public class CommandBuffer : IDisposable
    {
        internal readonly List<Commands.Command> m_Commands = new List<Commands.Command>();

        public string name { get; set; } = string.Empty;

        public void Clear() => m_Commands.Clear();

        public void Release() => m_Commands.Clear();

        public void Dispose() => Release();

        public void SetRenderTarget(RenderTargetIdentifier rt) =>
            Add(new Commands.Command("SetRenderTarget") { Target = rt });

        public void SetRenderTarget(RenderTargetIdentifier rt, RenderBufferLoadAction colorLoadAction, RenderBufferStoreAction colorStoreAction,
            RenderBufferLoadAction depthLoadAction, RenderBufferStoreAction depthStoreAction) =>
            Add(new Commands.Command("SetRenderTarget") { Target = rt });

        /// <summary>Clears the active target's buffers named by the flags: the colour to backgroundColor, depth and stencil to their values.</summary>
        public void ClearRenderTarget(RTClearFlags clearFlags, Color backgroundColor, float depth = 1f, uint stencil = 0) =>
            Add(new Commands.Command("ClearRenderTarget") { ClearFlags = clearFlags, Color = backgroundColor });

        /// <summary>Copies the source's texels into dest, which then becomes the active target.</summary>
        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest) =>
            Add(new Commands.Command("Blit") { Source = source, Target = dest });

        public void SetViewport(Rect pixelRect) => Add(new Commands.Command("SetViewport") { Rect = pixelRect });

        public void EnableScissorRect(Rect scissor) => Add(new Commands.Command("EnableScissorRect") { Rect = scissor });

        public void DisableScissorRect() => Add(new Commands.Command("DisableScissorRect"));

        public void SetViewProjectionMatrices(Matrix4x4 view, Matrix4x4 proj) =>
            Add(new Commands.Command("SetViewProjectionMatrices") { View = view, Projection = proj });

        /// <summary>
        /// Draws a submesh with the material's pass (-1: every pass). The property block is copied as it is now, so
        /// later changes to it do not reach this draw.
        /// </summary>
        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int submeshIndex = 0, int shaderPass = -1,
            MaterialPropertyBlock properties = null)
        {
            if (mesh == null) throw new ArgumentNullException(nameof(mesh));
            if (material == null) throw new ArgumentNullException(nameof(material));
            if (submeshIndex < 0 || submeshIndex >= Math.Max(1, mesh.subMeshCount))
                throw new ArgumentOutOfRangeException(nameof(submeshIndex), "Mesh '" + mesh.name + "' has no submesh " + submeshIndex + ".");
            Add(new Commands.Command("DrawMesh")
            {
                Mesh = mesh, Matrix = matrix, Material = material, SubMesh = submeshIndex, Pass = shaderPass,
                Properties = properties != null ? new MaterialPropertyBlock(properties) : null,
            });
        }

        public void SetGlobalFloat(int nameID, float value) =>
            Add(new Commands.Command("SetGlobalFloat") { NameID = nameID, Value = value });

        internal void Add(Commands.Command command) => m_Commands.Add(command);

        /// <summary>
        /// Carries the commands out in order. currentActive is the target active when execution starts (null: the back
        /// buffer); camera, when a camera runs the buffer, gives the camera target.
        /// </summary>
        internal void Execute(RenderTexture currentActive, Camera camera)
        {
            RenderTexture target = currentActive;
            Rect viewport = FullViewport(target);
            Rect? scissor = null;
            Matrix4x4 view = camera != null ? camera.worldToCameraMatrix : Matrix4x4.identity;
            Matrix4x4 projection = camera != null ? camera.projectionMatrix : Matrix4x4.identity;
            for (int i = 0; i < m_Commands.Count; i++)
            {
                Commands.Command command = m_Commands[i];
                switch (command.Name)
                {
                    case "SetRenderTarget":
                        target = TargetOf(command.Target, target, camera);
                        viewport = FullViewport(target);
                        break;
                    case "ClearRenderTarget":
                        if (target != null && (command.ClearFlags & RTClearFlags.Color) != 0)
                        {
                            Texels.Fill(target, command.Color);
                            target.m_Draws.Clear();
                        }
                        break;
                    case "Blit":
                        Texture source = SourceOf(command.Source, target, camera);
                        target = TargetOf(command.Target, target, camera);
                        viewport = FullViewport(target);
                        if (target != null)
                        {
                            Texels.Copy(source, target);
                            // The copy replaces every texel, and with them what was drawn before.
                            target.m_Draws.Clear();
                        }
                        break;
                    case "SetViewport":
                        viewport = command.Rect;
                        break;
                    case "EnableScissorRect":
                        scissor = command.Rect;
                        break;
                    case "DisableScissorRect":
                        scissor = null;
                        break;
                    case "SetViewProjectionMatrices":
                        view = command.View;
                        projection = command.Projection;
                        break;
                    case "DrawMesh":
                        target?.m_Draws.Add(new Commands.Draw(command, viewport, scissor, view, projection));
                        break;
                    case "SetGlobalFloat":
                        Shader.SetGlobalFloat(command.NameID, command.Value);
                        break;
                }
            }
        }

        static Rect FullViewport(RenderTexture target) =>
            target != null ? new Rect(0f, 0f, target.width, target.height) : new Rect(0f, 0f, Screen.width, Screen.height);

        static Texture SourceOf(RenderTargetIdentifier id, RenderTexture active, Camera camera)
        {
            if (id.m_Texture is not null) return id.m_Texture ? id.m_Texture : null;
            return id.m_Type == BuiltinRenderTextureType.CameraTarget ? camera != null ? camera.targetTexture : null : active;
        }

        static RenderTexture TargetOf(RenderTargetIdentifier id, RenderTexture active, Camera camera)
        {
            if (id.m_Texture is not null)
            {
                if (!id.m_Texture) throw new InvalidOperationException("The render target was destroyed.");
                return id.m_Texture as RenderTexture ??
                       throw new InvalidOperationException("Texture '" + id.m_Texture.name + "' is not a render texture and cannot be rendered into.");
            }
            return SourceOf(id, active, camera) as RenderTexture;
        }
    }

    /// <summary>The texel arithmetic of executed commands, over the stand-in's texture memory.</summary>
    static class Texels
    {
        /// <summary>Sets every texel to the colour, given in linear values; an sRGB texture stores it converted.</summary>
        internal static void Fill(Texture target, Color color)
        {
            Span<byte> memory = Gpu.Memory(target);
            int block = (int)GraphicsFormatUtility.GetBlockSize(target.graphicsFormat);
            Span<byte> texel = stackalloc byte[block];
            Encode(target.graphicsFormat, color, texel);
            for (int at = 0; at < memory.Length; at += block) texel.CopyTo(memory.Slice(at, block));
        }

        /// <summary>
        /// Copies the source's texels into the target, point sampled where the sizes differ and converted where the
        /// formats do; a missing source (the back buffer) gives transparent black.
        /// </summary>
        internal static void Copy(Texture source, Texture target)
        {
            if (source == null)
            {
                Fill(target, Color.clear);
                return;
            }
            if (ReferenceEquals(source, target)) return;
            Span<byte> from = Gpu.Memory(source), to = Gpu.Memory(target);
            if (source.graphicsFormat == target.graphicsFormat && source.width == target.width && source.height == target.height)
            {
                from.Slice(0, source.width * source.height * (int)GraphicsFormatUtility.GetBlockSize(source.graphicsFormat)).CopyTo(to);
                return;
            }
            int fromBlock = (int)GraphicsFormatUtility.GetBlockSize(source.graphicsFormat);
            int toBlock = (int)GraphicsFormatUtility.GetBlockSize(target.graphicsFormat);
            for (int y = 0; y < target.height; y++)
            {
                int sy = Math.Min(source.height - 1, (int)((y + 0.5f) * source.height / target.height));
                for (int x = 0; x < target.width; x++)
                {
                    int sx = Math.Min(source.width - 1, (int)((x + 0.5f) * source.width / target.width));
                    Color color = Decode(source.graphicsFormat, from.Slice((sy * source.width + sx) * fromBlock, fromBlock));
                    Encode(target.graphicsFormat, color, to.Slice((y * target.width + x) * toBlock, toBlock));
                }
            }
        }

        /// <summary>A texel's colour in linear values: an sRGB texel is converted, a 16-bit or 32-bit float one read as it is.</summary>
        internal static Color Decode(GraphicsFormat format, ReadOnlySpan<byte> texel)
        {
            switch (format)
            {
                case GraphicsFormat.R8G8B8A8_SRGB:
                    return new Color(texel[0] / 255f, texel[1] / 255f, texel[2] / 255f, texel[3] / 255f).linear;
                case GraphicsFormat.R8G8B8A8_UNorm:
                    return new Color(texel[0] / 255f, texel[1] / 255f, texel[2] / 255f, texel[3] / 255f);
                case GraphicsFormat.R16_SFloat:
                    return new Color(Mathf.HalfToFloat(BitConverter.ToUInt16(texel)), 0f, 0f, 1f);
                case GraphicsFormat.R16G16B16A16_SFloat:
                    return new Color(Mathf.HalfToFloat(BitConverter.ToUInt16(texel)), Mathf.HalfToFloat(BitConverter.ToUInt16(texel.Slice(2))),
                        Mathf.HalfToFloat(BitConverter.ToUInt16(texel.Slice(4))), Mathf.HalfToFloat(BitConverter.ToUInt16(texel.Slice(6))));
                case GraphicsFormat.R32G32B32A32_SFloat:
                    return new Color(BitConverter.ToSingle(texel), BitConverter.ToSingle(texel.Slice(4)),
                        BitConverter.ToSingle(texel.Slice(8)), BitConverter.ToSingle(texel.Slice(12)));
                default:
                    throw new ArgumentException("The stand-in knows no texel layout for the graphics format " + format + ".");
            }
        }

        internal static void Encode(GraphicsFormat format, Color color, Span<byte> texel)
        {
            switch (format)
            {
                case GraphicsFormat.R8G8B8A8_SRGB:
                    Color gamma = new Color(Mathf.LinearToGammaSpace(color.r), Mathf.LinearToGammaSpace(color.g), Mathf.LinearToGammaSpace(color.b), color.a);
                    Bytes(gamma, texel);
                    break;
                case GraphicsFormat.R8G8B8A8_UNorm:
                    Bytes(color, texel);
                    break;
                case GraphicsFormat.R16_SFloat:
                    BitConverter.TryWriteBytes(texel, Mathf.FloatToHalf(color.r));
                    break;
                case GraphicsFormat.R16G16B16A16_SFloat:
                    BitConverter.TryWriteBytes(texel, Mathf.FloatToHalf(color.r));
                    BitConverter.TryWriteBytes(texel.Slice(2), Mathf.FloatToHalf(color.g));
                    BitConverter.TryWriteBytes(texel.Slice(4), Mathf.FloatToHalf(color.b));
                    BitConverter.TryWriteBytes(texel.Slice(6), Mathf.FloatToHalf(color.a));
                    break;
                case GraphicsFormat.R32G32B32A32_SFloat:
                    BitConverter.TryWriteBytes(texel, color.r);
                    BitConverter.TryWriteBytes(texel.Slice(4), color.g);
                    BitConverter.TryWriteBytes(texel.Slice(8), color.b);
                    BitConverter.TryWriteBytes(texel.Slice(12), color.a);
                    break;
                default:
                    throw new ArgumentException("The stand-in knows no texel layout for the graphics format " + format + ".");
            }
        }

        static void Bytes(Color color, Span<byte> texel)
        {
            texel[0] = (byte)Mathf.RoundToInt(Mathf.Clamp01(color.r) * 255f);
            texel[1] = (byte)Mathf.RoundToInt(Mathf.Clamp01(color.g) * 255f);
            texel[2] = (byte)Mathf.RoundToInt(Mathf.Clamp01(color.b) * 255f);
            texel[3] = (byte)Mathf.RoundToInt(Mathf.Clamp01(color.a) * 255f);
        }
    }
}

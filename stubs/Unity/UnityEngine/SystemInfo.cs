// Stand-in for UnityEngine.SystemInfo and UnityEngine.Rendering.GraphicsDeviceType (Unity engine core module);
// written from Unity's documentation and this project's callers, not Unity's code. The stand-in simulates a graphics
// device: textures keep a device copy (StandIn.Gpu) that uploads and executed command buffers write and code reads
// back. So it reports the device a Linux player runs on, Vulkan, not Null, the value of a player without a device,
// under which code rightly refuses GPU work. Its textures live in memory, up to the common limit of 16384 texels a
// side, in the render texture formats the stand-in stores (ARGB32 and ARGBHalf).
using UnityEngine.Rendering;

namespace UnityEngine
{
    public static class SystemInfo
    {
        public static GraphicsDeviceType graphicsDeviceType => GraphicsDeviceType.Vulkan;

        /// <summary>The largest width or height of a texture.</summary>
        public static int maxTextureSize => 16384;

        public static bool SupportsRenderTextureFormat(RenderTextureFormat format) =>
            format == RenderTextureFormat.ARGB32 || format == RenderTextureFormat.ARGBHalf || format == RenderTextureFormat.Default;
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType { Direct3D11 = 2, Null = 4, Vulkan = 21 }
}

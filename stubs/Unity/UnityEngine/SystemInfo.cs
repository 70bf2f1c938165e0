// Stand-in for UnityEngine.SystemInfo and UnityEngine.Rendering.GraphicsDeviceType (Unity engine core module);
// written from Unity's documentation and this project's callers, not Unity's code. The stand-in has no graphics
// device, as a player started with the null graphics API.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public static class SystemInfo
    {
        public static GraphicsDeviceType graphicsDeviceType => GraphicsDeviceType.Null;
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType { Direct3D11 = 2, Null = 4, Vulkan = 21 }
}

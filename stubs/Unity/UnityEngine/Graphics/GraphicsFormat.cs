// Stand-in for UnityEngine.Experimental.Rendering.GraphicsFormat, TextureCreationFlags and GraphicsFormatUtility
// (Unity engine core module); written from Unity's documentation and this project's callers, not Unity's code.
// Only the formats the project's texture formats translate to are listed, with Unity's documented values.
namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat
    {
        None = 0,
        R8G8B8A8_SRGB = 4,
        R8G8B8A8_UNorm = 8,
        R16_SFloat = 45,
        R16G16B16A16_SFloat = 48,
        R32G32B32A32_SFloat = 52,
    }

    [System.Flags]
    public enum TextureCreationFlags { None = 0, MipChain = 1, DontInitializePixels = 4, DontUploadUponCreate = 1024 }

    public static class GraphicsFormatUtility
    {
        /// <summary>
        /// The graphics format of a texture format. Only the 8-bit formats have an sRGB variant, and isSRGB counts
        /// only in linear colour space (a gamma project gets the linear format). ARGB32 translates like RGBA32: the
        /// stand-in keeps no channel order. A format without a translation gives None.
        /// </summary>
        public static GraphicsFormat GetGraphicsFormat(TextureFormat format, bool isSRGB)
        {
            bool srgb = isSRGB && QualitySettings.activeColorSpace == ColorSpace.Linear;
            switch (format)
            {
                case TextureFormat.RGBA32:
                case TextureFormat.ARGB32: return srgb ? GraphicsFormat.R8G8B8A8_SRGB : GraphicsFormat.R8G8B8A8_UNorm;
                case TextureFormat.RHalf: return GraphicsFormat.R16_SFloat;
                case TextureFormat.RGBAHalf: return GraphicsFormat.R16G16B16A16_SFloat;
                case TextureFormat.RGBAFloat: return GraphicsFormat.R32G32B32A32_SFloat;
                default: return GraphicsFormat.None;
            }
        }

        /// <summary>Bytes per texel (every listed format has 1×1 blocks); 0 for None.</summary>
        public static uint GetBlockSize(GraphicsFormat format)
        {
            switch (format)
            {
                case GraphicsFormat.R8G8B8A8_SRGB:
                case GraphicsFormat.R8G8B8A8_UNorm: return 4;
                case GraphicsFormat.R16_SFloat: return 2;
                case GraphicsFormat.R16G16B16A16_SFloat: return 8;
                case GraphicsFormat.R32G32B32A32_SFloat: return 16;
                default: return 0;
            }
        }

        /// <summary>The texture format a graphics format comes from; RGBA32 for the 8-bit ones.</summary>
        internal static TextureFormat GetTextureFormat(GraphicsFormat format)
        {
            switch (format)
            {
                case GraphicsFormat.R16_SFloat: return TextureFormat.RHalf;
                case GraphicsFormat.R16G16B16A16_SFloat: return TextureFormat.RGBAHalf;
                case GraphicsFormat.R32G32B32A32_SFloat: return TextureFormat.RGBAFloat;
                default: return TextureFormat.RGBA32;
            }
        }
    }
}

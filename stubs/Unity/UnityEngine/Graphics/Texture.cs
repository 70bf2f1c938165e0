// Stand-in for UnityEngine.Texture, Texture2D, Texture2DArray, RenderTexture and their enums (Unity engine core
// module); written from Unity's documentation and this project's callers, not Unity's code. Textures keep
// their size and, where the code writes them, their pixels in memory; Apply uploads nothing and nothing is
// drawn. The stand-in's device copy of a texture, which a native upload path writes, is UnityEngine.StandIn.Gpu;
// a render texture's texels live there too, where an executed command buffer clears and blits them
// (UnityEngine.Rendering.CommandBuffer). Temporary render textures come from a pool keyed by their description: a
// released one is handed out again, texels and all, to the next request that matches it.
using System;
using System.Collections.Generic;
using UnityEngine.Experimental.Rendering;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }
    public enum TextureFormat { RGBA32 = 4, ARGB32 = 5, RHalf = 15, RGBAHalf = 17, RGBAFloat = 20 }
    public enum RenderTextureFormat { ARGB32 = 0, ARGBHalf = 2, Default = 7 }
    public enum RenderTextureReadWrite { Default = 0, Linear = 1, sRGB = 2 }

    /// <summary>Buffers of a render texture that live only in on-chip tile memory and are never stored.</summary>
    [Flags]
    public enum RenderTextureMemoryless { None = 0, Color = 1, Depth = 2, MSAA = 4 }

    public class Texture : Object
    {
        /// <summary>The device copy (StandIn.Gpu.Memory), made on first use.</summary>
        internal byte[] m_Device;

        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public virtual TextureDimension dimension { get; set; } = TextureDimension.Tex2D;
        public GraphicsFormat graphicsFormat { get; internal set; }
        /// <summary>Whether scripts can read and write the pixels; Apply(makeNoLongerReadable: true) ends it.</summary>
        public bool isReadable { get; internal set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }

        /// <summary>Layers of device memory: a texture array's depth, otherwise 1.</summary>
        internal virtual int layers => 1;

        internal override void AfterClone() => m_Device = (byte[])m_Device?.Clone();
    }

    public sealed class Texture2D : Texture
    {
        Color[] m_Pixels;

        public TextureFormat format { get; }

        /// <summary>A linear texture has the format's non-sRGB graphics format.</summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
            : this(width, height, textureFormat, GraphicsFormatUtility.GetGraphicsFormat(textureFormat, !linear)) { }

        /// <summary>The flags change nothing here: pixels start clear and nothing is uploaded anyway.</summary>
        public Texture2D(int width, int height, GraphicsFormat format, TextureCreationFlags flags)
            : this(width, height, GraphicsFormatUtility.GetTextureFormat(format), format)
        {
            if (GraphicsFormatUtility.GetBlockSize(format) == 0)
                throw new ArgumentException("The stand-in knows no texel size for the graphics format " + format + ".", nameof(format));
        }

        Texture2D(int width, int height, TextureFormat textureFormat, GraphicsFormat graphicsFormat)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
            this.graphicsFormat = graphicsFormat;
            isReadable = true;
            m_Pixels = new Color[width * height];
        }

        internal override void AfterClone()
        {
            base.AfterClone();
            m_Pixels = (Color[])m_Pixels?.Clone();
        }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            CheckReadable();
            if (x < 0 || y < 0 || x + blockWidth > width || y + blockHeight > height || colors.Length < blockWidth * blockHeight)
                throw new ArgumentException("The block and the colour array must fit inside the texture.");
            for (int row = 0; row < blockHeight; row++)
                Array.Copy(colors, row * blockWidth, m_Pixels, (y + row) * width + x, blockWidth);
        }

        /// <summary>
        /// The pixels bilinearly filtered at normalized (u, v), (0, 0) being the lower left corner. Texel (i, j) has
        /// its centre at ((i + 0.5) / width, (j + 0.5) / height); addressing clamps at the edges.
        /// </summary>
        public Color GetPixelBilinear(float u, float v)
        {
            CheckReadable();
            float x = Mathf.Clamp(u * width - 0.5f, -1f, width), y = Mathf.Clamp(v * height - 0.5f, -1f, height);
            int x0 = Mathf.FloorToInt(x), y0 = Mathf.FloorToInt(y);
            float fx = x - x0, fy = y - y0;
            Color bottom = Color.LerpUnclamped(Texel(x0, y0), Texel(x0 + 1, y0), fx);
            Color top = Color.LerpUnclamped(Texel(x0, y0 + 1), Texel(x0 + 1, y0 + 1), fx);
            return Color.LerpUnclamped(bottom, top, fy);
        }

        Color Texel(int x, int y) => m_Pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];

        /// <summary>Uploads nothing; making the texture no longer readable drops its pixels.</summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
        {
            CheckReadable();
            if (!makeNoLongerReadable) return;
            isReadable = false;
            m_Pixels = null;
        }

        void CheckReadable()
        {
            if (!isReadable)
                throw new InvalidOperationException("Texture '" + name + "' is not readable: Apply(makeNoLongerReadable: true) dropped its pixels.");
        }
    }

    public sealed class Texture2DArray : Texture
    {
        public int depth { get; }

        public Texture2DArray(int width, int height, int depth, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            dimension = TextureDimension.Tex2DArray;
            graphicsFormat = GraphicsFormatUtility.GetGraphicsFormat(textureFormat, !linear);
            isReadable = true;
        }

        internal override int layers => depth;
    }

    public sealed class RenderTexture : Texture
    {
        /// <summary>Temporary textures handed back by ReleaseTemporary, waiting for a request that matches them.</summary>
        static readonly List<RenderTexture> s_Released = new List<RenderTexture>();

        bool m_Created;
        bool m_Temporary;
        (int, int, int, RenderTextureFormat, RenderTextureReadWrite, int, RenderTextureMemoryless) m_Description;

        /// <summary>The draws executed into the texture since its colour was last cleared or blitted over (StandIn.Commands.DrawnInto).</summary>
        internal readonly List<StandIn.Commands.Draw> m_Draws = new List<StandIn.Commands.Draw>();

        public static RenderTexture active { get; set; }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            this.width = width;
            this.height = height;
            bool half = format == RenderTextureFormat.ARGBHalf;
            // The 8-bit format is stored as sRGB when asked for, or by default in a linear colour space project.
            sRGB = !half && (readWrite == RenderTextureReadWrite.sRGB ||
                readWrite == RenderTextureReadWrite.Default && QualitySettings.activeColorSpace == ColorSpace.Linear);
            graphicsFormat = half ? GraphicsFormat.R16G16B16A16_SFloat : sRGB ? GraphicsFormat.R8G8B8A8_SRGB : GraphicsFormat.R8G8B8A8_UNorm;
        }

        /// <summary>Whether the colour buffer is stored in sRGB, so writes convert linear values to it.</summary>
        public bool sRGB { get; }

        public bool Create() => m_Created = true;
        public bool IsCreated() => m_Created;
        public void Release() => m_Created = false;

        /// <summary>
        /// A created render texture for temporary use: one released earlier with the same description if there is
        /// one (its texels are what it last held), a new one otherwise. Default asks for ARGB32.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0,
            RenderTextureFormat format = RenderTextureFormat.Default, RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default,
            int antiAliasing = 1, RenderTextureMemoryless memorylessMode = RenderTextureMemoryless.None)
        {
            if (width <= 0 || height <= 0)
                throw new ArgumentException("A render texture needs a width and height of at least 1, not " + width + " by " + height + ".");
            var description = (width, height, depthBuffer, format, readWrite, antiAliasing, memorylessMode);
            for (int i = 0; i < s_Released.Count; i++)
            {
                RenderTexture released = s_Released[i];
                if (!released)
                {
                    s_Released.RemoveAt(i--);
                    continue;
                }
                if (released.m_Description != description) continue;
                s_Released.RemoveAt(i);
                released.m_Temporary = true;
                released.Create();
                return released;
            }
            var texture = new RenderTexture(width, height, depthBuffer, format, readWrite)
            {
                m_Description = description,
                m_Temporary = true,
            };
            texture.Create();
            return texture;
        }

        /// <summary>Hands a temporary texture back for reuse; a texture that is not a held temporary one is ignored.</summary>
        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (!temp || !temp.m_Temporary) return;
            temp.m_Temporary = false;
            s_Released.Add(temp);
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum TextureDimension { Unknown = -1, None = 0, Any = 1, Tex2D = 2, Tex3D = 3, Cube = 4, Tex2DArray = 5, CubeArray = 6 }
}

// Stand-in for UnityEngine.Texture, Texture2D, Texture2DArray, RenderTexture and their enums (Unity engine core
// module); written from Unity's documentation and this project's callers, not Unity's code. Textures keep
// their size and, where the code writes them, their pixels in memory; Apply uploads nothing and nothing is
// drawn. The stand-in's device copy of a texture, which a native upload path writes, is UnityEngine.StandIn.Gpu.
using System;
using UnityEngine.Experimental.Rendering;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }
    public enum TextureFormat { RGBA32 = 4, ARGB32 = 5, RHalf = 15, RGBAHalf = 17, RGBAFloat = 20 }
    public enum RenderTextureFormat { ARGB32 = 0 }
    public enum RenderTextureReadWrite { Default = 0, Linear = 1, sRGB = 2 }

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
        bool m_Created;

        public static RenderTexture active { get; set; }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            this.width = width;
            this.height = height;
        }

        public bool Create() => m_Created = true;
        public bool IsCreated() => m_Created;
        public void Release() => m_Created = false;
    }
}

namespace UnityEngine.Rendering
{
    public enum TextureDimension { Unknown = -1, None = 0, Any = 1, Tex2D = 2, Tex3D = 3, Cube = 4, Tex2DArray = 5, CubeArray = 6 }
}

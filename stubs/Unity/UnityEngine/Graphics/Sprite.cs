// Stand-in for UnityEngine.Sprite and its packing enums (Unity engine core module);
// written from Unity's documentation and this project's callers, not Unity's code. A sprite keeps the footing
// it was created with; Sprite.Create makes an unpacked one whose mesh is its rect's quad.
using System;

namespace UnityEngine
{
    public enum SpritePackingMode { Tight = 0, Rectangle = 1 }

    public enum SpritePackingRotation { None = 0, FlipHorizontal = 1, FlipVertical = 2, Rotate180 = 3, Any = 15 }

    public sealed class Sprite : Object
    {
        Vector2[] m_Uv;
        Vector2[] m_Vertices;
        ushort[] m_Triangles;

        Sprite() { }

        public Texture2D texture { get; private set; }
        public Texture2D associatedAlphaSplitTexture => null;
        public Rect rect { get; private set; }
        public Rect textureRect { get; private set; }
        public Vector2 textureRectOffset { get; private set; }
        public bool packed { get; private set; }
        public SpritePackingMode packingMode { get; private set; }
        public SpritePackingRotation packingRotation { get; private set; }
        public Vector4 border { get; private set; }
        public float pixelsPerUnit { get; private set; }
        /// <summary>In texels from the rect's bottom-left corner.</summary>
        public Vector2 pivot { get; private set; }

        /// <summary>Texture coordinates of the mesh, parallel to <see cref="vertices"/>; a copy.</summary>
        public Vector2[] uv => (Vector2[])m_Uv.Clone();
        /// <summary>Mesh corners in world units around the pivot; a copy.</summary>
        public Vector2[] vertices => (Vector2[])m_Vertices.Clone();
        public ushort[] triangles => (ushort[])m_Triangles.Clone();

        /// <summary>An unpacked sprite over <paramref name="rect"/> (texels) of the texture; the pivot is given normalized.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            if (texture == null) throw new ArgumentNullException(nameof(texture));
            if (rect.xMin < 0f || rect.yMin < 0f || rect.xMax > texture.width || rect.yMax > texture.height)
                throw new ArgumentException("The sprite's rect must lie inside the texture.", nameof(rect));
            if (!(pixelsPerUnit > 0f)) throw new ArgumentOutOfRangeException(nameof(pixelsPerUnit));

            var sprite = new Sprite
            {
                texture = texture,
                rect = rect,
                textureRect = rect,
                textureRectOffset = Vector2.zero,
                packingMode = SpritePackingMode.Rectangle,
                packingRotation = SpritePackingRotation.None,
                pixelsPerUnit = pixelsPerUnit,
                pivot = Vector2.Scale(pivot, rect.size),
            };
            // Corners bottom-left, top-left, top-right, bottom-right; two clockwise triangles.
            Vector2[] corners = { rect.min, new Vector2(rect.xMin, rect.yMax), rect.max, new Vector2(rect.xMax, rect.yMin) };
            sprite.m_Uv = new Vector2[4];
            sprite.m_Vertices = new Vector2[4];
            for (int i = 0; i < 4; i++)
            {
                sprite.m_Uv[i] = new Vector2(corners[i].x / texture.width, corners[i].y / texture.height);
                sprite.m_Vertices[i] = (corners[i] - rect.min - sprite.pivot) / pixelsPerUnit;
            }
            sprite.m_Triangles = new ushort[] { 0, 1, 2, 2, 3, 0 };
            return sprite;
        }
    }
}

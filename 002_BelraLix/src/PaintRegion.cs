using System;
using UnityEngine;
using UnityEngine.U2D;

namespace BelraLix
{
    /// <summary>
    /// A sprite's footing: the texture that holds it, the rectangle it is stored in there, and where that stored rectangle sits in the sprite's own
    /// rectangle.
    /// </summary>
    /// <remarks>
    /// Tightly packed sprites share their atlas rectangle with other sprites, so only their outline is carried for them.
    /// </remarks>
    public readonly struct PaintRegion
    {
        /// <summary>How many texels one region row holds.</summary>
        public const int RowTexels = 5;

        /// <summary>The texture that holds the painted image.</summary>
        public readonly Texture Texture;

        /// <summary>The sprite's size in texels.</summary>
        public readonly Vector2 Size;

        /// <summary>The sprite's nine-slice border in texels, left, bottom, right, top.</summary>
        public readonly Vector4 Border;
        /// <summary>
        /// UV rect: for a texture 256 wide, texels 64 to 96 give x from 0.25 to 0.375.
        /// </summary>
        readonly Rect stored;
        readonly Rect placement;
        readonly Vector2[] maskPositions;
        readonly ushort[] maskTriangles;

        /// <summary>Where the stored rectangle sits in the texture, in UV.</summary>
        internal Rect StoredUv => stored;

        /// <summary>
        /// Where the stored rectangle sits in the sprite's own rectangle, as fractions of that rectangle. In an unpacked texture it is the whole
        /// rectangle.
        /// </summary>
        internal Rect Placement => placement;

        /// <summary>
        /// A tightly packed sprite's outline, normalized across its stored rectangle, or null when the sprite is drawn as a plain rectangle.
        /// </summary>
        internal Vector2[] MaskPositions => maskPositions;

        /// <summary>The indices into <see cref="MaskPositions"/> that triangulate the outline.</summary>
        internal ushort[] MaskTriangles => maskTriangles;

        PaintRegion(Texture texture, Vector2 size, Vector4 border, Rect stored, Rect placement, Vector2[] maskPositions = null, ushort[] maskTriangles = null)
        {
            Texture = texture;
            Size = size;
            Border = border;
            this.stored = stored;
            this.placement = placement;
            this.maskPositions = maskPositions;
            this.maskTriangles = maskTriangles;
        }

        // A Sprite Atlas that registers can change which sprites it binds, so its answer is handed on to whoever watches.
        static PaintRegion()
        {
            SpriteAtlasManager.atlasRegistered += atlas => SourcesChanged?.Invoke(atlas.CanBindTo);
        }

        /// <summary>
        /// Raised when anything that decides a sprite's bindability changes its answer: a Sprite Atlas registers.
        /// </summary>
        internal static event Action<Func<Sprite, bool>> SourcesChanged;

        /// <summary>
        /// Reads the sprite's footing, or nothing when its texture is not loaded yet.
        /// </summary>
        public static bool TryOf(Sprite sprite, out PaintRegion region)
        {
            return TryResolve(sprite, outline: false, out region);
        }

        /// <summary>
        /// Reads the footing for the sprite's own outline rather than its texture: a tightly packed sprite is accepted too, with its
        /// <see cref="MaskPositions"/> carried across it.
        /// </summary>
        public static bool TryOfOutline(Sprite sprite, out PaintRegion region)
        {
            return TryResolve(sprite, outline: true, out region);
        }

        /// <summary>
        /// A null sprite throws rather than returning false, so false always means the texture is
        /// not loaded yet.
        /// </summary>
        static bool TryResolve(Sprite sprite, bool outline, out PaintRegion region)
        {
            if (sprite == null)
            {
                throw new ArgumentNullException(nameof(sprite));
            }

            region = default;
            Texture2D texture = sprite.texture;
            if (texture == null)
            {
                return false;
            }

            if (sprite.associatedAlphaSplitTexture != null)
            {
                // The alpha channel lives in a second texture the atlas made of it. Reading only the stored one below is then a silent miss, not a wrong
                // answer: the shader sees none of the sprite's alpha.
                throw new InvalidOperationException("Sprite '" + sprite.name + "' keeps its alpha in a second texture its Sprite Atlas splits off (ETC1 with Split Alpha Channel). Turn alpha splitting off, or compress the atlas as ETC2 or ASTC, to draw with it.");
            }

            Rect rect = sprite.rect;
            Rect texel;
            Vector2 offset;
            // A packed sprite may have had transparent edges trimmed by the atlas. textureRect is
            // its trimmed place in the atlas, and textureRectOffset is where that trim sits inside
            // the sprite's rect.
            if (sprite.packed)
            {
                bool tight = sprite.packingMode == SpritePackingMode.Tight;
                if (tight && !outline)
                {
                    throw new InvalidOperationException("Sprite '" + sprite.name + "' is packed tightly into its atlas, where other sprites share its rect. Turn off Tight Packing in the Sprite Atlas to draw with it.");
                }

                // Rotation is checked before the tight branch, so a rotated tight sprite throws
                // even when only its outline is asked for.
                if (sprite.packingRotation != SpritePackingRotation.None)
                {
                    throw new InvalidOperationException("Sprite '" + sprite.name + "' is rotated in its atlas. Turn off Allow Rotation in the Sprite Atlas to draw with it.");
                }

                if (tight)
                {
                    region = Meshed(sprite, texture);
                    return true;
                }

                texel = sprite.textureRect;
                offset = sprite.textureRectOffset;
            }
            else
            {
                // Unpacked, the stored rect is the sprite's rect, so the placement below comes out
                // as 0, 0, 1, 1.
                texel = rect;
                offset = Vector2.zero;
            }

            float width = texture.width;
            float height = texture.height;
            // Example: texture 256 by 128, sprite rect 40 by 40, trimmed to 32 by 32 at texel 64,
            // 32 with offset 4, 4. Stored UV is 0.25 to 0.375 by 0.25 to 0.5, and placement is
            // 0.1, 0.1, 0.8, 0.8.
            region = new PaintRegion(
                texture,
                rect.size,
                sprite.border,
                Rect.MinMaxRect(
                    texel.xMin / width,
                    texel.yMin / height,
                    texel.xMax / width,
                    texel.yMax / height),
                new Rect(
                    offset.x / rect.width,
                    offset.y / rect.height,
                    texel.width / rect.width,
                    texel.height / rect.height),
                null,
                null);
            return true;
        }

        static PaintRegion Meshed(Sprite sprite, Texture texture)
        {
            // uv and vertices are parallel, so index i names the same corner in both. Vertices are
            // in world units around the pivot.
            Vector2[] uvs = sprite.uv;
            Vector2[] vertices = sprite.vertices;

            // Bounds start inverted so the first vertex sets both ends. With no vertices they stay
            // infinite.
            Vector2 uvMin = new Vector2(float.PositiveInfinity, float.PositiveInfinity);
            Vector2 uvMax = -uvMin;
            Vector2 worldMin = uvMin;
            Vector2 worldMax = uvMax;
            for (int i = 0; i < uvs.Length; i++)
            {
                uvMin = Vector2.Min(uvMin, uvs[i]);
                uvMax = Vector2.Max(uvMax, uvs[i]);
                worldMin = Vector2.Min(worldMin, vertices[i]);
                worldMax = Vector2.Max(worldMax, vertices[i]);
            }

            Rect rect = sprite.rect;
            float perUnit = sprite.pixelsPerUnit;
            Vector2 pivot = sprite.pivot;
            // Back to texels of the sprite rect: pivot 16, 16 at 100 pixels per unit turns vertex
            // -0.16, -0.16 into 0, 0.
            worldMin = worldMin * perUnit + pivot;
            worldMax = worldMax * perUnit + pivot;

            Vector2 uvSpan = uvMax - uvMin;
            var maskPositions = new Vector2[uvs.Length];
            for (int i = 0; i < uvs.Length; i++)
            {
                // A zero span would divide by zero, so a flat axis maps every position to 0.
                maskPositions[i] = new Vector2(
                    uvSpan.x > 0f ? (uvs[i].x - uvMin.x) / uvSpan.x : 0f,
                    uvSpan.y > 0f ? (uvs[i].y - uvMin.y) / uvSpan.y : 0f);
            }

            return new PaintRegion(
                texture,
                rect.size,
                sprite.border,
                Rect.MinMaxRect(uvMin.x, uvMin.y, uvMax.x, uvMax.y),
                Rect.MinMaxRect(worldMin.x / rect.width, worldMin.y / rect.height, worldMax.x / rect.width, worldMax.y / rect.height),
                maskPositions,
                sprite.triangles);
        }
    }
}

/*
 * Encodes paint forms as float discriminators, with texture region rows packed above the base
 * kind.
 */
using UnityEngine;

namespace BelraLix
{
    /// <summary>Names the shaded form in the renderer's hidden paint discriminator.</summary>
    public static class PaintKind
    {
        public const float Solid = 0f;
        public const float Linear = 1f;
        public const float Radial = 2f;
        public const float Angular = 3f;
        public const float Texture = 4f;
        public const float TiledTexture = 5f;
        public const float Distance = 6f;
        public const float Pattern = 7f;

        /// <summary>
        /// A projection enum value k becomes k + 1, so value 0 lands on Linear.
        /// </summary>
        public static float OfProjection(PaintProjectionKind kind) => (float)kind + 1f;

        /// <summary>
        /// Rows step by 256: Tile with row 2 gives 5 + 768 = 773, and a negative row adds nothing.
        /// </summary>
        public static float OfTexture(PaintFit fit, int regionRow) =>
            (fit == PaintFit.Tile ? TiledTexture : Texture) + 256f * (regionRow < 0 ? 0 : regionRow + 1);
    }
}

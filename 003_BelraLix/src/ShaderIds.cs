using UnityEngine;

namespace BelraLix
{
    /// <summary>Shader property ids UniText sets globally.</summary>
    internal static class ShaderIds
    {
        /// <summary>The glyph atlases' page arrays, by render mode, and their texel sizes.</summary>
        internal static readonly int[] GlyphAtlas = { Shader.PropertyToID("_UniTextGlyphAtlasSDF"), Shader.PropertyToID("_UniTextGlyphAtlasMSDF") };
        internal static readonly int[] GlyphAtlasTexelSize =
            { Shader.PropertyToID("_UniTextGlyphAtlasSDF_TexelSize"), Shader.PropertyToID("_UniTextGlyphAtlasMSDF_TexelSize") };

        internal static class GlyphTable
        {
            /// <summary>The glyph union records' row texture.</summary>
            internal static readonly int Union = Shader.PropertyToID("_UniTextGlyphUnion");
        }
    }
}

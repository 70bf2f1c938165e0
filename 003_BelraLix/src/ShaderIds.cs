using UnityEngine;

namespace BelraLix
{
    /// <summary>Shader property ids UniText sets globally.</summary>
    internal static class ShaderIds
    {
        internal static class GlyphTable
        {
            /// <summary>The glyph union records' row texture.</summary>
            internal static readonly int Union = Shader.PropertyToID("_UniTextGlyphUnion");
        }
    }
}

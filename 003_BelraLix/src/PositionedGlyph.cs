using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// A glyph placed in layout space: its font and glyph, the code point index of its cluster,
    /// its pen position (left) and baseline, its offset from them, its advance and size in pixels,
    /// its colour and how it is styled beyond its font (bold or slant made up when the face lacks them).
    /// </summary>
    public struct PositionedGlyph
    {
        public int fontId;
        public uint glyphId;
        public int cluster;
        public int line;
        public float left;
        public float baseline;
        public float offsetX;
        public float offsetY;
        public float advance;
        public float fontSize;
        public Color32 color;
        public bool syntheticBold;
        public bool syntheticItalic;
        /// <summary>A glyph that takes room but shows nothing (white space, controls).</summary>
        public bool invisible;
    }
}

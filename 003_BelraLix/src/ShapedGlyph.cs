namespace BelraLix
{
    /// <summary>
    /// One glyph out of the shaper: the font it comes from, its glyph index, the code point index
    /// of the cluster it renders, and its advance and offset in ems of the font size (with the
    /// font's normalization scale applied).
    /// </summary>
    internal struct ShapedGlyph
    {
        public int fontId;
        public uint glyphId;
        public int cluster;
        public float advanceX;
        public float offsetX;
        public float offsetY;
    }
}

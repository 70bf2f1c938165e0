namespace BelraLix
{
    /// <summary>
    /// A run shaped with one font, one direction and one script: the code points it covers and
    /// its slice of the glyph array, in visual order (right to left runs come reversed).
    /// </summary>
    internal struct ShapedRun
    {
        public TextRange range;
        public int fontId;
        public byte level;
        public UnicodeScript script;
        public int glyphStart;
        public int glyphCount;
    }
}

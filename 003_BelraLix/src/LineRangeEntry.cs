namespace BelraLix
{
    /// <summary>The part of one line a range of text covers: the line, its first and last glyph and its box.</summary>
    public struct LineRangeEntry
    {
        public int lineIdx;
        public int firstGlyphIdx;
        public int lastGlyphIdx;
        public float minX;
        public float maxX;
        public float minY;
        public float maxY;
    }
}

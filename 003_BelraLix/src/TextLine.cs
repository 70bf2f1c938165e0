namespace BelraLix
{
    /// <summary>
    /// One laid-out line: the code points it holds, the frame it sits in, its box in layout space
    /// (x right from the content box's left edge, y down from its top), its baseline, the width of
    /// its glyphs with and without trailing white space, and its glyphs' slice of the positioned
    /// glyphs, in visual order.
    /// </summary>
    public struct TextLine
    {
        public TextRange range;
        public int frame;
        public int paragraph;
        public byte level;
        public float left;
        public float width;
        public float trailingWhitespace;
        public float top;
        public float bottom;
        public float baseline;
        /// <summary>Space added below the line, as a line gap asked for it.</summary>
        public float gapAfter;
        public int glyphStart;
        public int glyphCount;

        /// <summary>Whether its paragraph runs right to left.</summary>
        public bool IsRtl => (level & 1) != 0;
    }
}

namespace BelraLix
{
    /// <summary>
    /// A glyph's box and advance in font design units: width and height of its outline's box, the
    /// box's left edge from the pen position (bearingX) and its top above the baseline (bearingY).
    /// </summary>
    public readonly struct GlyphMetrics
    {
        public readonly float width;
        public readonly float height;
        public readonly float bearingX;
        public readonly float bearingY;
        public readonly float advance;

        public GlyphMetrics(float width, float height, float bearingX, float bearingY, float advance)
        {
            this.width = width;
            this.height = height;
            this.bearingX = bearingX;
            this.bearingY = bearingY;
            this.advance = advance;
        }
    }
}

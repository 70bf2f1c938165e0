namespace BelraLix
{
    /// <summary>
    /// How a text is laid out: its base font size in pixels, the box it lays out in, whether lines
    /// wrap, their alignment and spacing, and the paragraphs' direction (0 left to right, 1 right to
    /// left, 2 from their first strong character).
    /// </summary>
    public struct TextProcessSettings
    {
        public float fontSize;
        public float width;
        public float height;
        public bool wordWrap;
        public HorizontalAlignment alignment;
        public VerticalAlignment verticalAlignment;
        public float lineSpacing;
        public float letterSpacingEm;
        public int direction;
    }
}

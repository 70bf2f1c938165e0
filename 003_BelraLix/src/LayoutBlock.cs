namespace BelraLix
{
    /// <summary>
    /// A stretch of text laid out as a unit of its own, such as a table: the code points it
    /// holds, its box in layout space, its frames' slice of the frames, its direction and line
    /// alignment, and the owner that sizes and arranges its frames. The text's own lines are in no block.
    /// </summary>
    public struct LayoutBlock
    {
        public int cpStart;
        public int cpEnd;
        public float left;
        public float top;
        public float width;
        public float height;
        public int frameStart;
        public int frameCount;
        public bool rtl;
        public HorizontalAlignment? alignment;
        public ILayoutBlockOwner owner;
    }
}

namespace BelraLix
{
    /// <summary>
    /// A box lines flow in: the code points it holds, its block, its edges and top in layout space,
    /// the lines laid out in it and the widths its content needs (widest unbreakable piece, and all
    /// on one line). boxY and boxHeight are the box its owner gave it and y is where its lines start, both
    /// from its block's top; the owner arranges left and right from its block's left, and layout moves them.
    /// </summary>
    public struct LayoutFrame
    {
        public int block;
        public int cpStart;
        public int cpEnd;
        public float left;
        public float right;
        public float top;
        public float y;
        public float boxY;
        public float boxHeight;
        public int lineStart;
        public int lineCount;
        public float minContent;
        public float maxContent;
    }
}

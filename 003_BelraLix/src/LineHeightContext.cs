namespace BelraLix
{
    /// <summary>
    /// A line being sized, handed to <see cref="TextProcessor.OnCalculateLineHeight"/>: its index
    /// and code points, the largest font size on it, and its ascent, descent and height in pixels,
    /// which handlers may change (or add room through AddLineGap and ReserveLineSpace).
    /// </summary>
    public struct LineHeightContext
    {
        public int lineIndex;
        public int startCluster;
        public int endCluster;
        public float fontSize;
        public float ascent;
        public float descent;
        public float height;
    }
}

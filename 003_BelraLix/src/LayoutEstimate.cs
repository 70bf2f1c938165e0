namespace BelraLix
{
    /// <summary>
    /// The guess a <see cref="Rope"/> sizes blocks it has not measured with: pixels per line and
    /// per code point, and code points per wrapped line (infinite when nothing wraps).
    /// </summary>
    public struct LayoutEstimate
    {
        public float lineHeight;
        public float codepointsPerLine;
        public float codepointWidth;
    }
}

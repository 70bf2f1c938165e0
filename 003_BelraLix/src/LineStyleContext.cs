namespace BelraLix
{
    /// <summary>A line's style before it is placed, handed to <see cref="TextProcessor.OnResolveLineStyle"/>: handlers may change its alignment.</summary>
    public struct LineStyleContext
    {
        public int lineIndex;
        public int startCluster;
        public int endCluster;
        public HorizontalAlignment alignment;
    }
}

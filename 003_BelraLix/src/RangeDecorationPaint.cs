namespace BelraLix
{
    /// <summary>The fill of a decoration and the cluster whose glyph colour it follows (-1: none, the paint as given).</summary>
    public readonly struct RangeDecorationPaint
    {
        public readonly TextPaint paint;
        public readonly int colorCluster;

        public RangeDecorationPaint(TextPaint paint, int colorCluster)
        {
            this.paint = paint;
            this.colorCluster = colorCluster;
        }
    }
}

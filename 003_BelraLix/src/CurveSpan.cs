namespace BelraLix
{
    /// <summary>What a curve is stretched across: the text it bends, or the text's box.</summary>
    public enum CurveSpan : byte
    {
        Range,
        Box,
    }
}

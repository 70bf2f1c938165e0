namespace BelraLix
{
    /// <summary>The font metric mixed fonts are scaled to match. None leaves every font at its own size.</summary>
    public enum FontNormalizeMetric : byte
    {
        None = 0,
        XHeight = 1,
        CapHeight = 2,
    }
}

namespace BelraLix
{
    /// <summary>Base direction of a paragraph: the parity of its embedding level.</summary>
    internal enum BidiDirection : byte
    {
        LeftToRight = 0,
        RightToLeft = 1,
    }
}

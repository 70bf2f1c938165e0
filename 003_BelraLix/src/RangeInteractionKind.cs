namespace BelraLix
{
    /// <summary>What happened to a range.</summary>
    public enum RangeInteractionKind : byte
    {
        Enter,
        Exit,
        Press,
        Release,
        Activate,
    }
}

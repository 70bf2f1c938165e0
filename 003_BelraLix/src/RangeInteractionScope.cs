namespace BelraLix
{
    /// <summary>Which target must match the press origin when an activation resolves.</summary>
    public enum RangeInteractionScope : byte
    {
        Entity,
        Segment,
        None,
    }
}

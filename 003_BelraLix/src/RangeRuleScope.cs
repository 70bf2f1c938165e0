namespace BelraLix
{
    /// <summary>Whether a rule plays back once for a whole range or for each of its segments.</summary>
    public enum RangeRuleScope : byte
    {
        Entity,
        Segment,
    }
}

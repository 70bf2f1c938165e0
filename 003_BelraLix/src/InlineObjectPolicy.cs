namespace BelraLix
{
    /// <summary>Whether inline object clusters are part of a range's target.</summary>
    public enum InlineObjectPolicy : byte
    {
        Include,
        Exclude,
    }
}

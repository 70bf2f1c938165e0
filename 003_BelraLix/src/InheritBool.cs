namespace BelraLix
{
    /// <summary>A flag an override sets, or leaves to what it overrides.</summary>
    public enum InheritBool
    {
        Inherit,
        False,
        True,
    }
}

namespace BelraLix
{
    /// <summary>Whether navigation inside a text crosses channel boundaries.</summary>
    public enum RangeNavigationGroup : byte
    {
        Channel,
        All,
    }
}

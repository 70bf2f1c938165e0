namespace BelraLix
{
    /// <summary>The order keyboard and gamepad navigation visits ranges in.</summary>
    public enum RangeNavigationOrder : byte
    {
        Logical,
        Visual,
    }
}

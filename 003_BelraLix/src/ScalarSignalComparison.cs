namespace BelraLix
{
    /// <summary>How a scalar selector compares its signal with the threshold.</summary>
    public enum ScalarSignalComparison : byte
    {
        Less,
        LessOrEqual,
        Equal,
        GreaterOrEqual,
        Greater,
    }
}

namespace BelraLix
{
    /// <summary>One signal a range reports: a flag of its interaction state or one of its progress values.</summary>
    public readonly struct RangeSignal
    {
        internal readonly RangeState state;
        internal readonly int scalar;

        internal RangeSignal(RangeState state, int scalar)
        {
            this.state = state;
            this.scalar = scalar;
        }

        internal bool IsScalar => scalar >= 0;
    }
}

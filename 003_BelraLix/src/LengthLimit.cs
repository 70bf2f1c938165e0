namespace BelraLix
{
    /// <summary>A field's length in code points against its limit; a limit of 0 or less is none.</summary>
    public readonly struct LengthLimit
    {
        public readonly int Length;
        public readonly int Limit;

        public LengthLimit(int length, int limit)
        {
            Length = length;
            Limit = limit;
        }

        public bool IsLimited => Limit > 0;
        public bool IsReached => IsLimited && Length >= Limit;
        public int Remaining => IsLimited ? System.Math.Max(0, Limit - Length) : int.MaxValue;
    }
}

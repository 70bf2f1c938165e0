namespace BelraLix
{
    /// <summary>Identifies a markup source (a parse rule instance) for the ranges it produced, stable for the rule's lifetime.</summary>
    public readonly struct RangeSourceId
    {
        public readonly int value;

        public RangeSourceId(int value) => this.value = value;

        public bool IsValid => value != 0;
    }
}

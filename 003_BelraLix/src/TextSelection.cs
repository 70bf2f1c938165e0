namespace BelraLix
{
    /// <summary>A selection in code points: Start is the anchor, End the caret (End may lie before Start).</summary>
    public readonly struct TextSelection
    {
        public int Start { get; }
        public int End { get; }

        public TextSelection(int start, int end)
        {
            Start = start;
            End = end;
        }

        public bool IsCollapsed => Start == End;
        public int Min => Start < End ? Start : End;
        public int Max => Start < End ? End : Start;
        public int Length => Max - Min;

        public static bool operator ==(TextSelection a, TextSelection b) => a.Start == b.Start && a.End == b.End;
        public static bool operator !=(TextSelection a, TextSelection b) => !(a == b);
        public override bool Equals(object obj) => obj is TextSelection other && this == other;
        public override int GetHashCode() => (Start * 397) ^ End;
    }
}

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
    }
}

namespace BelraLix
{
    /// <summary>A span of code points: start and length, End exclusive.</summary>
    public readonly struct TextRange
    {
        public readonly int start;
        public readonly int length;

        public TextRange(int start, int length)
        {
            this.start = start;
            this.length = length;
        }

        public int End => start + length;
    }
}

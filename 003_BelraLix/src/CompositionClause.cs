namespace BelraLix
{
    /// <summary>One clause of the composition text: its UTF-16 span and how it is marked.</summary>
    public struct CompositionClause
    {
        public int startOffset;
        public int endOffset;
        public CompositionClauseStyle style;

        public CompositionClause(int startOffset, int endOffset, CompositionClauseStyle style)
        {
            this.startOffset = startOffset;
            this.endOffset = endOffset;
            this.style = style;
        }
    }
}

namespace BelraLix
{
    /// <summary>The text an input method is composing, shown in the field before it is committed, with its clauses.</summary>
    public struct CompositionOverlay
    {
        public char[] textBuffer;
        public int textLength;
        public int codepointCount;
        public CompositionClause[] clauses;
        public int clauseCount;
    }
}

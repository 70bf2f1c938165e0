namespace BelraLix
{
    /// <summary>An edit a filter judges before it is applied: Inserted replaces ReplacedRange (code points) of Document.</summary>
    public readonly struct EditProposal
    {
        public ITextDocument Document { get; }
        public string Inserted { get; }
        public TextRange ReplacedRange { get; }

        public EditProposal(ITextDocument document, string inserted, TextRange replacedRange)
        {
            Document = document;
            Inserted = inserted ?? string.Empty;
            ReplacedRange = replacedRange;
        }
    }
}

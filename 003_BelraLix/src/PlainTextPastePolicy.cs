namespace BelraLix
{
    /// <summary>How pasted plain text is taken: Auto (parsed when tags show Raw, else literal), Literal, Parse.</summary>
    public enum PlainTextPastePolicy
    {
        Auto,
        Literal,
        Parse,
    }
}

namespace BelraLix
{
    /// <summary>How hand-typed markup is taken: Parse (a typed &lt;b&gt; styles), Literal (it stays text).</summary>
    public enum TypingMarkupPolicy
    {
        Parse,
        Literal,
    }
}

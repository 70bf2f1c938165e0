namespace BelraLix
{
    /// <summary>The source text a rule last parsed, with the text's version at that time.</summary>
    public readonly struct TextSnapshot
    {
        public readonly string text;
        public readonly int version;

        public TextSnapshot(string text, int version)
        {
            this.text = text;
            this.version = version;
        }
    }
}

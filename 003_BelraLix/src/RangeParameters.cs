namespace BelraLix
{
    /// <summary>The parameter a markup range hands its modifiers, read slot by slot.</summary>
    public readonly struct RangeParameters
    {
        public readonly string text;

        public RangeParameters(string text) => this.text = text;

        public ParameterReader GetReader() => new ParameterReader(text);
    }
}

namespace BelraLix
{
    /// <summary>Whether range decorations draw under the text's glyphs (highlights) or over them (underlines).</summary>
    public enum RangeDecorationOrder : byte
    {
        Below,
        Above,
    }
}

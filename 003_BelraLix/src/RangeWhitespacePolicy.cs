namespace BelraLix
{
    /// <summary>Whether a range's layout whitespace or only its drawn glyphs are targetable.</summary>
    public enum RangeWhitespacePolicy : byte
    {
        Layout,
        Glyphs,
    }
}

namespace BelraLix
{
    /// <summary>
    /// How an italic request is met. None is the upright default; Synthetic slants the glyphs by
    /// an angle, FontSlant takes the font's own italic or oblique face where there is one, and
    /// RealOnly takes only a real italic face.
    /// </summary>
    public enum ItalicMode : byte
    {
        None = 0,
        Synthetic = 1,
        FontSlant = 2,
        RealOnly = 3,
    }
}

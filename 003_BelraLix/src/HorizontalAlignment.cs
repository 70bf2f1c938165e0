namespace BelraLix
{
    /// <summary>
    /// Where a line sits in its box. Start and End follow the paragraph's direction (Start is left
    /// in left-to-right text); Justified stretches the spaces of every line but a paragraph's last.
    /// </summary>
    public enum HorizontalAlignment : byte
    {
        Start = 0,
        Center = 1,
        End = 2,
        Left = 3,
        Right = 4,
        Justified = 5,
        Justify = Justified,
    }
}

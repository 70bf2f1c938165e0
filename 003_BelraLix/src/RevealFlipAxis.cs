namespace BelraLix
{
    /// <summary>The axis a flip reveal turns glyphs about.</summary>
    public enum RevealFlipAxis : byte
    {
        Horizontal,
        Vertical,
    }
}

namespace BelraLix
{
    /// <summary>Where an inline sprite's color comes from.</summary>
    public enum SpriteColorSource
    {
        Original,
        Inherit,
        Override,
    }
}

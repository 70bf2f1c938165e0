namespace BelraLix
{
    /// <summary>Named inline sprites for the <c>&lt;sprite&gt;</c> tag.</summary>
    public interface ISpriteProvider : INamedCatalog<InlineSprite>
    {
    }
}

namespace BelraLix
{
    /// <summary>Named inline objects for the <c>&lt;obj&gt;</c> tag.</summary>
    public interface IObjProvider : INamedCatalog<InlineObject>
    {
    }
}

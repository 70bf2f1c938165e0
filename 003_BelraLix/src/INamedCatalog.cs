namespace BelraLix
{
    /// <summary>A source of media entries looked up by name, as inline media tags name them.</summary>
    public interface INamedCatalog<T> where T : class
    {
        /// <summary>The entry of that name (case-insensitive), or false when there is none.</summary>
        bool TryGet(string name, out T entry);
    }
}

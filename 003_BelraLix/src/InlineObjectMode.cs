namespace BelraLix
{
    /// <summary>How an inline object shows: a clone of its source, or the scene object itself moved into the line.</summary>
    public enum InlineObjectMode
    {
        Prefab,
        Existing,
    }
}

namespace BelraLix
{
    /// <summary>
    /// The folder a <see cref="FileDocumentSource"/> path is relative to. Absolute has no folder:
    /// the path is used whole, a file path or a URL.
    /// </summary>
    public enum DocumentPathRoot : byte
    {
        StreamingAssets = 0,
        PersistentData = 1,
        Data = 2,
        TemporaryCache = 3,
        Absolute = 4,
    }
}

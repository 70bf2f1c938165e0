namespace BelraLix
{
    /// <summary>How <see cref="FileTextSource"/> reads a file. Auto maps it and reads in chunks where mapping fails.</summary>
    public enum FileTextBackend : byte
    {
        Auto = 0,
        ChunkedRead = 1,
        MemoryMapped = 2,
    }
}

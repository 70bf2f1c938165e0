namespace BelraLix
{
    // What a GPU atlas keeps of every entry: where its tile lies and how many claims hold it.
    public interface IGpuAtlasEntry
    {
        int EncodedTile { get; set; }
        int PageIndex { get; set; }
        int RefCount { get; set; }
    }
}

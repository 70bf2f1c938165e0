namespace BelraLix
{
    /// <summary>What UniTextLineBreakBurst allows at one boundary, stored one byte per boundary.</summary>
    internal enum LineBreakType : byte
    {
        None = 0,
        Optional = 1,
        Mandatory = 2,
    }
}

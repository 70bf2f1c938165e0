namespace BelraLix
{
    /// <summary>
    /// Grapheme_Cluster_Break (UAX #29). Other is zero, so a zeroed value reads as Other.
    /// </summary>
    internal enum GraphemeClusterBreak : byte
    {
        Other = 0,
        CR = 1,
        LF = 2,
        Control = 3,
        Extend = 4,
        ZWJ = 5,
        Regional_Indicator = 6,
        Prepend = 7,
        SpacingMark = 8,
        L = 9,
        V = 10,
        T = 11,
        LV = 12,
        LVT = 13,
    }
}

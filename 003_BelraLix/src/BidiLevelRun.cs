namespace BelraLix
{
    /// <summary>
    /// BD7: a maximal run of one embedding level, start..end inclusive, with the BN characters
    /// between its neighbours folded in.
    /// </summary>
    internal struct BidiLevelRun
    {
        public int start;
        public int end;
        public byte level;
    }
}

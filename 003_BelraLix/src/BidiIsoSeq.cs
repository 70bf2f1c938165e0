namespace BelraLix
{
    /// <summary>
    /// BD13: one isolating run sequence, a slice of the sequence index buffer, with its sos and eos
    /// (L or R, as BidiClass bytes) and its embedding level.
    /// </summary>
    internal struct BidiIsoSeq
    {
        public int indexStart;
        public int indexLength;
        public byte sos;
        public byte eos;
        public byte level;
    }
}

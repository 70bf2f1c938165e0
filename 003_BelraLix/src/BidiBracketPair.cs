namespace BelraLix
{
    /// <summary>BD16: a bracket pair, as positions within its isolating run sequence.</summary>
    internal struct BidiBracketPair
    {
        public int open;
        public int close;
    }
}

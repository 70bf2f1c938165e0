namespace BelraLix
{
    /// <summary>How a marquee moves: on without end, copies following a gap apart, or out to the text's end and back.</summary>
    public enum MarqueeMode : byte
    {
        Loop,
        PingPong,
    }
}

namespace BelraLix
{
    /// <summary>
    /// The time source a playback advances on: the game's scaled time, the unscaled real time, or
    /// none, leaving the phase to a driver, tween or code.
    /// </summary>
    public enum PlaybackClock : byte
    {
        Scaled,
        Unscaled,
        Paused,
        Manual = Paused,
    }
}

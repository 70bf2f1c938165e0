using UnityEngine;

namespace BelraLix
{
    /// <summary>The seconds a <see cref="PlaybackClock"/> advanced in the current frame.</summary>
    internal static class PlaybackTime
    {
        internal static float Delta(PlaybackClock clock) => clock switch
        {
            PlaybackClock.Scaled => Time.deltaTime,
            PlaybackClock.Unscaled => Time.unscaledDeltaTime,
            _ => 0f,
        };
    }
}

using System;
using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// A self-ticking phase driver. The owner subscribes itself while the clock runs; suspending
    /// lets go of the owner and keeps the elapsed phase, so the motion stays where it was and
    /// ticking again takes up from there. Started under a pause, there is no subscription at all,
    /// and switching the clock off wraps the phase straight back.
    /// </summary>
    internal sealed class PhasePlayback
    {
        readonly Action<StateMember> invalidate;
        readonly Action tick;

        UniTextBase driven;
        PlaybackClock clock;
        float elapsed;

        PhasePlayback(Action<StateMember> invalidate)
        {
            this.invalidate = invalidate;
            // The delegate is stored once, so every subscribe and unsubscribe reuses it instead of
            // allocating one per call.
            tick = Advance;
            clock = PlaybackClock.Paused;
        }

        /// <summary>
        /// A null driver leaves the authored phase unchanged. Otherwise elapsed is added, e.g. 1 +
        /// 0.25 = 1.25.
        /// </summary>
        internal static float Phase(PhasePlayback playback, float resolved) =>
            playback != null ? resolved + playback.elapsed : resolved;

        /// <summary>
        /// Creates the driver only when playback means something, so a modifier no one ever drives
        /// stays free: a Paused clock creates nothing. Turning the clock off zeroes the elapsed
        /// time but keeps the driver.
        /// </summary>
        internal static void Refresh(ref PhasePlayback playback, UniTextBase owner,
                                     PlaybackClock clock, Action<StateMember> invalidate)
        {
            if (playback == null)
            {
                // Under a pause nothing has elapsed yet, so no driver is needed.
                if (clock == PlaybackClock.Paused) return;
                playback = new PhasePlayback(invalidate);
            }
            playback.Engage(owner, clock);
        }

        /// <summary>Stops driving the owner while keeping the current phase.</summary>
        internal void Suspend() => Engage(null, clock);

        /// <summary>Restarts the cycle from the authored phase.</summary>
        internal void Rewind() => elapsed = 0;

        void Engage(UniTextBase owner, PlaybackClock next)
        {
            if (clock != next)
            {
                clock = next;
                if (next == PlaybackClock.Paused) elapsed = 0; // pausing returns to the authored value
            }

            var target = next == PlaybackClock.Paused ? null : owner;
            // The same target means it is already subscribed. Adding it again would tick twice per
            // frame.
            if (ReferenceEquals(driven, target)) return;

            // The previous owner is detached first, so at most one owner drives this instance at a
            // time.
            if (driven != null) driven.FrameUpdated -= tick;
            driven = target;
            if (target != null) target.FrameUpdated += tick;
        }

        void Advance()
        {
            elapsed += PlaybackTime.Delta(clock);
            invalidate(default);
        }
    }
}

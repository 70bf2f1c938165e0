using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// One rule playing on one range: its weight (0 leaves the parameters as authored, 1 gives the rule's
    /// values) and the transition moving it. The playback drives it; the ranges registry advances it each
    /// frame and layers its changes onto the range's parameters while it holds contributions.
    /// </summary>
    public sealed class RangeRuleInstance
    {
        private float from;
        private float to;
        private float duration;
        private float elapsed;
        private Ease ease;
        private PlaybackClock clock;
        private bool releaseOnComplete;
        private bool transitioning;
        // A pulse's second half: after reaching 1 it falls back over this many seconds, then releases.
        private float pulseExit = -1f;
        private int holdFrames;

        internal RangeRuleInstance(RangeStateRule rule, in InteractiveRange range)
        {
            Rule = rule;
            Range = range;
        }

        public RangeStateRule Rule { get; }
        public InteractiveRange Range { get; internal set; }
        public float Weight { get; private set; }
        /// <summary>Whether the rule's values layer onto the range (also at weight 0, until released).</summary>
        public bool Contributes { get; private set; }
        /// <summary>Whether the instance is done: it contributes nothing and the registry drops it once the selector no longer holds it.</summary>
        public bool Released { get; private set; }
        internal bool Matched { get; set; }

        public void SetWeight(float weight)
        {
            transitioning = false;
            Weight = weight;
            Contributes = true;
            Released = false;
        }

        /// <summary>Eases the weight to target over the seconds on the clock; zero seconds sets it at once.</summary>
        public void TransitionTo(float target, float seconds, Ease easing, PlaybackClock playbackClock, bool releaseOnComplete = false)
        {
            Contributes = true;
            Released = false;
            pulseExit = -1f;
            this.releaseOnComplete = releaseOnComplete;
            from = Weight;
            to = target;
            duration = seconds;
            elapsed = 0f;
            ease = easing;
            clock = playbackClock;
            transitioning = true;
            if (seconds <= 0f) Finish();
        }

        /// <summary>Eases up to 1 over enter seconds and back to 0 over exit seconds, then releases.</summary>
        public void TriggerPulse(float enter, float exit, Ease easing, PlaybackClock playbackClock)
        {
            TransitionTo(1f, enter, easing, playbackClock);
            if (transitioning) pulseExit = exit;
            else TransitionTo(0f, exit, easing, playbackClock, releaseOnComplete: true);
        }

        /// <summary>Gives the rule's values for one frame, then releases.</summary>
        public void HoldOneFrame()
        {
            SetWeight(1f);
            holdFrames = 2;
        }

        public void Release()
        {
            transitioning = false;
            Weight = 0f;
            Contributes = false;
            Released = true;
        }

        /// <summary>Drops the values the rule layers on, keeping the instance.</summary>
        public void ReleaseContributions() => Contributes = false;

        /// <summary>Advances the transition; true while the weight moved.</summary>
        internal bool Advance()
        {
            if (holdFrames > 0 && --holdFrames == 0)
            {
                Release();
                return true;
            }
            if (!transitioning) return false;
            float dt = clock == PlaybackClock.Scaled ? Time.deltaTime : clock == PlaybackClock.Unscaled ? Time.unscaledDeltaTime : 0f;
            elapsed += dt;
            if (elapsed >= duration) Finish();
            else Weight = Mathf.LerpUnclamped(from, to, ease.Evaluate(elapsed / duration));
            return true;
        }

        private void Finish()
        {
            transitioning = false;
            Weight = to;
            if (pulseExit >= 0f)
            {
                float exit = pulseExit;
                pulseExit = -1f;
                TransitionTo(0f, exit, ease, clock, releaseOnComplete: true);
                return;
            }
            if (releaseOnComplete) Release();
        }
    }
}

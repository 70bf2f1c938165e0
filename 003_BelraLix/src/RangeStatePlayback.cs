/*
 * Decides how a range rule's weight changes on enter, exit and trigger. The abstract base requires
 * Enter and Exit. By default, Trigger reuses Enter, Update does nothing and Cancel releases the
 * rule. InstantPlayback writes weight 1 or 0 directly. TransitionPlayback hands a target,
 * duration, easing and clock to the rule, which animates the change.
 */
using System;
using UnityEngine;

namespace BelraLix
{
    [Serializable]
    public abstract class RangeStatePlayback : RangeConfigurationObject
    {
        protected internal abstract void Enter(RangeRuleInstance rule, in RangeRuleContext context);
        protected internal abstract void Exit(RangeRuleInstance rule, in RangeRuleContext context);

        /// <summary>
        /// A subclass that does not override this treats a trigger exactly like an enter.
        /// </summary>
        protected internal virtual void Trigger(RangeRuleInstance rule, in RangeRuleContext context)
        {
            Enter(rule, context);
        }

        protected internal virtual void Update(RangeRuleInstance rule, in RangeRuleContext context)
        {
        }

        /// <summary>
        /// Cancel receives no context, so the base can only release the rule.
        /// </summary>
        protected internal virtual void Cancel(RangeRuleInstance rule)
        {
            rule.Release();
        }
    }

    [Serializable]
    [TypeDescription("Instant: switch to the target value without interpolation")]
    public sealed class InstantPlayback : RangeStatePlayback
    {
        protected internal override void Enter(RangeRuleInstance rule, in RangeRuleContext context)
        {
            rule.SetWeight(1f);
        }

        protected internal override void Exit(RangeRuleInstance rule, in RangeRuleContext context)
        {
            rule.SetWeight(0f);
            // Exit zeroes the weight and then releases contributions immediately, with no fade.
            rule.ReleaseContributions();
        }

        protected internal override void Trigger(RangeRuleInstance rule, in RangeRuleContext context)
        {
            // Overriding this keeps a trigger from calling Enter, so the weight is not set to 1
            // here.
            rule.HoldOneFrame();
        }
    }

    [Serializable]
    [TypeDescription("Parameter transition: duration, easing, scaled/unscaled/manual clock")]
    public sealed partial class TransitionPlayback : RangeStatePlayback
    {
        [Tooltip("Seconds the transition takes when the selector starts matching.")]
        [SerializeField, Min(0), NumberStateProperty(Min = 0)] private float enterDuration = 0.12f;
        [Tooltip("Seconds the transition takes when the selector stops matching.")]
        [SerializeField, Min(0), NumberStateProperty(Min = 0)] private float exitDuration = 0.1f;
        [Tooltip("Easing curve applied to the enter and exit transitions.")]
        [SerializeField, StateProperty] private Ease easing = Ease.Of(EasingType.InOutQuad);
        [Tooltip("Time source driving the transition: scaled game time, unscaled time or manual ticks.")]
        [SerializeField, StateProperty] private PlaybackClock clock = PlaybackClock.Unscaled;
        [Tooltip("Whether a range already matching when the rule starts animates in instead of snapping.")]
        [SerializeField, StateProperty] private bool animateInitialMatch;

        protected internal override void Enter(RangeRuleInstance rule, in RangeRuleContext context)
        {
            // The duration is 0 under reduced motion, or on the initial evaluation unless
            // animateInitialMatch is set. For example, an initial match with animateInitialMatch
            // false snaps in 0 seconds instead of 0.12.
            rule.TransitionTo(1f, context.PrefersReducedMotion || (context.IsInitialEvaluation && !animateInitialMatch) ? 0f : enterDuration, easing, clock);
        }

        protected internal override void Exit(RangeRuleInstance rule, in RangeRuleContext context)
        {
            // Exit ignores IsInitialEvaluation, so only reduced motion skips the exit duration.
            // releaseOnComplete asks the rule to release itself once the weight reaches 0.
            rule.TransitionTo(0f, context.PrefersReducedMotion ? 0f : exitDuration, easing, clock, releaseOnComplete: true);
        }

        protected internal override void Trigger(RangeRuleInstance rule, in RangeRuleContext context)
        {
            // Reduced motion zeroes both the rise and fall durations of the pulse.
            rule.TriggerPulse(context.PrefersReducedMotion ? 0f : enterDuration, context.PrefersReducedMotion ? 0f : exitDuration, easing, clock);
        }
    }
}

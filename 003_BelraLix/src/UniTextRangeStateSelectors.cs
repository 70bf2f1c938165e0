/*
 * Two serializable selectors decide whether a range's signals satisfy a state. The first inverts
 * one child selector, binding and unbinding that child together with its own configuration and
 * passing child replacements to the base class. The second turns four boolean interaction signals
 * into a bit mask and compares it with configured required and excluded masks.
 */
using System;
using BelraLix;
using BelraLix.GeneratedPropertyValues;
using UnityEngine;

namespace BelraLix
{
    [Serializable]
    [TypeDescription("Not: logical negation of one selector")]
    public sealed partial class NotRangeStateSelector : RangeStateSelector, IStateOwnershipContainer
    {
        [Tooltip("Selector whose result is inverted.")]
        [SerializeReference]
        [TypeSelector]
        [StateProperty(nameof(ApplySelectorChange))]
        private RangeStateSelector selector;

        private void ApplySelectorChange(RangeStateSelector previous, RangeStateSelector current)
        {
            ApplyConfigurationChildChange(previous, current);
        }

        protected override void OnConfigurationBound()
        {
            BindConfigurationChild(selector);
        }

        protected override void OnConfigurationUnbound()
        {
            UnbindConfigurationChild(selector);
        }

        protected internal override bool Matches(in RangeSignalReader signals)
        {
            // A missing child throws instead of yielding a result, so an unconfigured Not never
            // silently matches.
            RangeStateSelector child = selector ?? throw new InvalidOperationException("Not selector requires a child.");
            return !child.Matches(signals);
        }
    }

    [Serializable]
    [TypeDescription("Interaction signals: required/excluded Hovered, Pressed, Focused, Disabled")]
    public sealed partial class InteractionRangeStateSelector : RangeStateSelector, IStateOwnershipContainer
    {
        [Tooltip("Signals that must all be true.")]
        [SerializeField]
        [StateProperty(nameof(NotifyConfigurationChanged))]
        private InteractionSignalMask required;

        [Tooltip("Signals that must all be false.")]
        [SerializeField]
        [StateProperty(nameof(NotifyConfigurationChanged))]
        private InteractionSignalMask excluded;

        protected internal override bool Matches(in RangeSignalReader signals)
        {
            InteractionSignalMask active = InteractionSignalMask.None;
            if (signals.Get<bool>(RangeSignals.Hovered)) active |= InteractionSignalMask.Hovered;
            if (signals.Get<bool>(RangeSignals.Pressed)) active |= InteractionSignalMask.Pressed;
            if (signals.Get<bool>(RangeSignals.Focused)) active |= InteractionSignalMask.Focused;
            if (signals.Get<bool>(RangeSignals.Disabled)) active |= InteractionSignalMask.Disabled;
            // Example: signals Hovered and Pressed, required Hovered, excluded Disabled; Hovered
            // is present and no excluded bit is set, so this matches. With both masks empty, every
            // signal combination matches.
            return (active & required) == required && (active & excluded) == 0;
        }
    }
}

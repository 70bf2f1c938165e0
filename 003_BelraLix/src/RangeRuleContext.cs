using BelraLix;
using BelraLix.GeneratedPropertyValues;
using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// Signals and flags supplied to every rule in one evaluation.
    /// </summary>
    public readonly struct RangeRuleContext
    {
        /// <summary>Signals of the evaluated range.</summary>
        public RangeSignalReader Signals { get; }

        /// <summary>Current interaction of the range.</summary>
        public RangeInteraction Interaction { get; }

        /// <summary>True when reduced motion is preferred.</summary>
        public bool PrefersReducedMotion { get; }

        /// <summary>True during the initial evaluation.</summary>
        public bool IsInitialEvaluation { get; }

        /// <summary>
        /// Internal, so only code in this assembly builds a context. As a readonly struct, every
        /// value stays fixed for the whole evaluation, and all rules in it see the same flags.
        /// </summary>
        internal RangeRuleContext(
            in RangeSignalReader signals,
            RangeInteraction interaction,
            bool prefersReducedMotion,
            bool isInitialEvaluation)
        {
            Signals = signals;
            Interaction = interaction;
            PrefersReducedMotion = prefersReducedMotion;
            IsInitialEvaluation = isInitialEvaluation;
        }
    }
}

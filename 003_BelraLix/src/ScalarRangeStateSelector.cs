#nullable enable
using System;
using UnityEngine;

/// <summary>
/// Scalar signal: compare progress with a threshold
/// </summary>
namespace BelraLix
{
    [Serializable]
    [TypeDescription("Scalar signal: compare progress with a threshold")]
    public sealed partial class ScalarRangeStateSelector : RangeStateSelector
    {
        /// <summary>
        /// How the signal value is compared with the threshold.
        /// </summary>
        [Tooltip("How the signal value is compared with the threshold.")]
        [SerializeField]
        [StateProperty(nameof(NotifyConfigurationChanged))]
        private ScalarSignalComparison comparison = ScalarSignalComparison.Greater;

        /// <summary>
        /// Progress signal compared with the threshold: long press, loading, drag or voice.
        /// </summary>
        [Tooltip("Progress signal compared with the threshold: long press, loading, drag or voice.")]
        [SerializeField]
        [StateProperty(nameof(NotifyConfigurationChanged))]
        private BuiltInScalarSignal signal;

        /// <summary>
        /// Value the signal is compared against. Built-in progress signals run from 0 to 1.
        /// </summary>
        [Tooltip("Value the signal is compared against. Built-in progress signals run from 0 to 1.")]
        [SerializeField]
        [StateProperty(nameof(NotifyConfigurationChanged))]
        private float threshold;

        protected internal override bool Matches(in RangeSignalReader signals)
        {
            // The signal is read again on every call, so the result follows the signal's current
            // value.
            float value = signals.Get<float>(RangeSignals.Of(signal));
            // Equal uses Mathf.Approximately rather than ==, so a computed progress such as 0.1f +
            // 0.2f still matches a threshold of 0.3f. The other comparisons are exact and strict,
            // so Greater with a threshold of 1 never matches a value of exactly 1. An undefined
            // comparison value throws instead of quietly reporting no match.
            return comparison switch
            {
                ScalarSignalComparison.Less => value < threshold,
                ScalarSignalComparison.LessOrEqual => value <= threshold,
                ScalarSignalComparison.Equal => Mathf.Approximately(value, threshold),
                ScalarSignalComparison.GreaterOrEqual => value >= threshold,
                ScalarSignalComparison.Greater => value > threshold,
                _ => throw new ArgumentOutOfRangeException(),
            };
        }
    }
}
#nullable restore

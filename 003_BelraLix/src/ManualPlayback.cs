using System;

namespace BelraLix
{
    /// <summary>
    /// Playback that leaves parameter values and their lifetime to external code.
    /// </summary>
    [Serializable]
    [TypeDescription("Manual: external code owns parameter values and lifetime")]
    public sealed class ManualPlayback : RangeStatePlayback
    {
        /// <summary>
        /// Empty because external code sets the parameter values.
        /// </summary>
        protected internal override void Enter(RangeRuleInstance rule, in RangeRuleContext context)
        {
        }

        /// <summary>
        /// Values stay as set on exit; external code ends them.
        /// </summary>
        protected internal override void Exit(RangeRuleInstance rule, in RangeRuleContext context)
        {
        }
    }
}

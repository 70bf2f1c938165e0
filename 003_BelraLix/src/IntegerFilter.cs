/*
 * Rejects an edit proposal as soon as one inserted character is neither a digit nor an approved
 * minus sign, so separators, spaces and letters all fail the whole insertion. An empty insertion,
 * as from a deletion, passes because the loop never runs. The allowNegative flag both enables the
 * sign and switches the preferred keyboard to one with a minus key.
 */
using System;
using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// Accepts digits, with an optional leading minus sign when <see cref="AllowNegative"/> is enabled. No
    /// decimal separator is admitted, and a minus sign only at the start.
    /// </summary>
    [Serializable]
    [TypeGroup("Filtering", 0)]
    public sealed partial class IntegerFilter : InputFilterBase, IStateOwnershipContainer, IStateMemberReplay, IStateAccessSource, IPropertySource, IStateCopyable
    {
        public override KeyboardType PreferredKeyboardType => this.allowNegative ? KeyboardType.NumbersAndPunctuation : KeyboardType.NumberPad;

        [SerializeField]
        [StateProperty(nameof(NotifyChanged))]
        [Tooltip("Accept a leading minus sign. Also selects a mobile keyboard that has a minus key.")]
        private bool allowNegative;

        public override bool Allows(in EditProposal proposal)
        {
            var inserted = proposal.Inserted;
            for (var index = 0; index < inserted.Length; index++)
            {
                var character = inserted[index];
                if (character >= '0' && character <= '9')
                {
                    continue;
                }

                if (character == '-')
                {
                    // With negatives off, the sign is rejected without consulting
                    // AcceptsLeadingSign; otherwise that call, given the sign's index in the
                    // insertion, decides whether its placement is acceptable.
                    if (!this.allowNegative || !AcceptsLeadingSign(proposal, index, '-'))
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }

            return true;
        }
    }
}

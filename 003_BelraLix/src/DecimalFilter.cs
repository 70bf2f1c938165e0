/*
 * Decides whether an edit proposal's inserted text may enter a decimal field by scanning it
 * character by character and rejecting at the first failure. Period, comma and the current
 * culture's separator all count as one separator, and at most one may exist across the document
 * and the insertion together. A minus sign passes only when allowNegative is set and
 * AcceptsLeadingSign approves its place.
 */
using System;
using System.Globalization;
using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// Accepts digits with at most one decimal separator, where the culture's separator as well as the comma
    /// and period count as a separator, and an optional leading minus sign when <see cref="AllowNegative"/>
    /// is enabled.
    /// </summary>
    [Serializable]
    [TypeGroup("Filtering", 0)]
    public sealed partial class DecimalFilter : InputFilterBase, IStateOwnershipContainer, IStateMemberReplay, IStateAccessSource, IPropertySource, IStateCopyable
    {
        public override KeyboardType PreferredKeyboardType => this.allowNegative ? KeyboardType.NumbersAndPunctuation : KeyboardType.DecimalPad;

        [SerializeField]
        [StateProperty(nameof(NotifyChanged))]
        [Tooltip("Accept a leading minus sign. Also selects a mobile keyboard that has a minus key.")]
        private bool allowNegative;

        public override bool Allows(in EditProposal proposal)
        {
            var separator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            // An empty culture separator falls back to a period, so the checks below never index
            // an empty string.
            var cultureSeparator = separator.Length > 0 ? separator[0] : '.';

            // Seeding from the document rejects a later second separator: with "3.5" present,
            // typing "," returns false.
            var hasSeparator = DocumentContains(proposal, '.') || DocumentContains(proposal, ',') || DocumentContains(proposal, cultureSeparator);
            var inserted = proposal.Inserted;
            for (var index = 0; index < inserted.Length; index++)
            {
                var character = inserted[index];
                if (character >= '0' && character <= '9')
                {
                    continue;
                }

                if (character == '.' || character == ',' || character == cultureSeparator)
                {
                    if (hasSeparator)
                    {
                        return false;
                    }

                    // Marked here so a pasted "1.2.3" fails at its second period.
                    hasSeparator = true;
                }
                else if (character == '-')
                {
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

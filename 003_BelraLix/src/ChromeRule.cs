using System;
using System.Collections.Generic;
using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// How a field shows the characters of its visible markup (under RevealActiveRange or Raw):
    /// the selector picks the markup, the most specific matching rule gives its colour.
    /// </summary>
    [Serializable]
    [TypeDescription("Colour of visible markup characters")]
    public sealed partial class ChromeRule : IStateOwnershipContainer, IStateMemberReplay, IStateAccessSource, IPropertySource, IStateCopyable
    {
        [SerializeReference, TypeSelector, StateProperty(nameof(NotifyChanged), Owned = true), Tooltip("Which markup the rule styles; none styles all markup.")]
        private IMarkupSelector selector;
        [SerializeField, StateProperty(nameof(NotifyChanged)), Tooltip("Colour of the markup characters.")]
        private Color color = new Color(1f, 1f, 1f, 0.5f);

        [NonSerialized] private Action changed;

        public int Specificity => selector?.Specificity ?? 0;

        public bool Matches(ParseRule rule, BaseModifier modifier) => selector == null || selector.Matches(rule, modifier);

        /// <summary>
        /// Of the rules, the most specific whose selector matches the markup of the parse rule (alone or with a modifier a
        /// style pairs it with), the first of equally specific ones; null when none matches.
        /// </summary>
        internal static ChromeRule MostSpecific(IReadOnlyList<ChromeRule> rules, ParseRule rule, IReadOnlyList<UniTextStyle> styles)
        {
            ChromeRule best = null;
            foreach (ChromeRule chrome in rules)
            {
                if (chrome == null || (best != null && chrome.Specificity <= best.Specificity)) continue;
                bool matches = chrome.Matches(rule, null);
                foreach (UniTextStyle style in styles)
                    if (rule != null && style?.rule == rule && style.modifiers != null)
                        foreach (BaseModifier modifier in style.modifiers) matches |= chrome.Matches(rule, modifier);
                if (matches) best = chrome;
            }
            return best;
        }

        /// <summary>The one callback the rule's owner hears changes through; null clears it.</summary>
        internal void SetChangeCallback(Action callback) => changed = callback;

        internal bool HasChangeCallback(Action callback) => changed != null && changed == callback;

        private void NotifyChanged() => changed?.Invoke();
    }
}

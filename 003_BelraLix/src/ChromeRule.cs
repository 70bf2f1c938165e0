using System;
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

        /// <summary>The one callback the rule's owner hears changes through; null clears it.</summary>
        internal void SetChangeCallback(Action callback) => changed = callback;

        internal bool HasChangeCallback(Action callback) => changed != null && changed == callback;

        private void NotifyChanged() => changed?.Invoke();
    }
}

using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BelraLix
{
    /// <summary>Disabled, Focused and Selected read from a sibling uGUI Selectable or Toggle.</summary>
    /// <remarks>
    /// uGUI raises no event for any of this, so this source polls, and says so: <see cref="Polls"/>
    /// is true, which is why this chain re-reads every frame.
    /// </remarks>
    [Serializable]
    [TypeDescription("Disabled, Focused and Selected read from a sibling uGUI Selectable or Toggle.")]
    [StateRoot]
    public sealed partial class SelectableStateSource : InteractionStateSource, IPropertySource
    {
        [Tooltip("Selectable to read; empty finds one on this object or above it.")]
        [SerializeField]
        [StateProperty(nameof(InvalidateSelectable))]
        private Selectable selectable;

        [NonSerialized] private Selectable resolved;
        [NonSerialized] private Toggle toggle;
        [NonSerialized] private bool searched;
        /// <summary>
        /// These two latch how focus arrived: it is judged once, when focus changes, and held until
        /// focus changes again.
        /// </summary>
        [NonSerialized] private bool wasFocused;
        [NonSerialized] private bool focusFromKey;

        public override bool Polls => true;

        private void InvalidateSelectable()
        {
            // Cleared with the search so focus on the newly chosen Selectable counts as a fresh
            // arrival, not a comparison with the old one.
            searched = false;
            wasFocused = false;
            focusFromKey = false;
            Invalidate();
        }

        protected override void OnBound() => searched = false;   // find it where it now lives

        protected override void OnUnbound()
        {
            // Dropped on unbind so nothing found under the previous host carries into the next
            // binding.
            resolved = null;
            toggle = null;
            searched = false;
            wasFocused = false;
            focusFromKey = false;
        }

        protected override void Contribute(ref InteractionStateSet states, in InteractionSignals signals)
        {
            if (!searched)
            {
                // Set before the lookup, so a failed search is not repeated every frame; only
                // OnBound or InvalidateSelectable clears it.
                searched = true;
                // An assigned field wins; otherwise the nearest Selectable on the host object or
                // its ancestors. With neither, resolved stays null.
                resolved = selectable != null ? selectable : Host?.HostObject != null ? Host.HostObject.GetComponentInParent<Selectable>() : null;
                toggle = resolved as Toggle;
            }

            // Without a Selectable every state is left as the chain has it, not cleared.
            if (resolved == null)
                return;

            states.Set(InteractionStates.Disabled, !resolved.IsInteractable());

            // A plain Selectable has no on state, so Selected is written only for a Toggle and
            // otherwise left untouched.
            if (toggle != null)
                states.Set(InteractionStates.Selected, toggle.isOn);

            // A Selectable is focused while the event system has it selected; there is no narrower
            // question to ask than that, so this is focus state and nothing else.
            var current = EventSystem.current;
            var focused = current != null && current.currentSelectedGameObject == resolved.gameObject;

            if (focused != wasFocused)
            {
                wasFocused = focused;
                // Focus that arrives while the pointer is neither inside nor pressed is treated as
                // not pointer-driven, and keeps FocusVisible until focus leaves.
                focusFromKey = focused && !signals.PointerInside && !signals.PointerDown;
            }

            states.Set(InteractionStates.Focused, focused);
            states.Set(InteractionStates.FocusVisible, focused && focusFromKey);
        }
    }

    /// <summary>Focused and Focus Visible while the selection is this surface or anything under it.</summary>
    /// <remarks>
    /// There is no view of focus on a host, so this asks EventSystem for the selected object and
    /// checks it against the hierarchy. A host with no GameObject can hold no selection and is never
    /// focused.
    /// </remarks>
    [Serializable]
    [TypeDescription("Focused and Focus Visible while the selection is this surface or anything under it.")]
    public sealed class FocusWithinStateSource : InteractionStateSource
    {
        [NonSerialized] private GameObject observed;
        [NonSerialized] private GameObject observedHost;
        [NonSerialized] private bool within;
        [NonSerialized] private bool focusFromKey;

        // Cached delegate, so the handler removed in OnUnbound is the one added in OnBound.
        [NonSerialized] private Action<GameObject> focusChanged;

        protected override void OnBound() => FocusNavigation.FocusChanged += focusChanged ??= OnFocusChanged;

        protected override void OnUnbound()
        {
            FocusNavigation.FocusChanged -= focusChanged;
            observed = null;
            observedHost = null;
            within = false;
            focusFromKey = false;
        }

        protected override void Contribute(ref InteractionStateSet states, in InteractionSignals signals)
        {
            var current = EventSystem.current;
            var selected = current != null ? current.currentSelectedGameObject : null;
            var host = Host?.HostObject;

            // Re-asked only when the selection or the host changed, so this stays cheap while
            // nothing moved; the last test catches the selection or the host being destroyed
            // while focus was within.
            if (!ReferenceEquals(selected, observed) || !ReferenceEquals(host, observedHost) || (within && (selected == null || host == null)))
            {
                observed = selected;
                observedHost = host;
                // IsChildOf is also true for the host's own transform, so selecting the host
                // itself counts as within.
                within = selected != null && host != null && selected.transform.IsChildOf(host.transform);
                // How focus arrived is judged only when the answer is recomputed, then held while
                // the selection and host stay put.
                focusFromKey = within && !signals.PointerInside && !signals.PointerDown;
            }

            states.Set(InteractionStates.Focused, within);
            states.Set(InteractionStates.FocusVisible, within && focusFromKey);
        }

        /// <summary>
        /// The event only invalidates; Contribute reads EventSystem itself, so the argument is
        /// unused.
        /// </summary>
        private void OnFocusChanged(GameObject _) => Invalidate();

        /// <summary>
        /// The copy starts with no cached selection or subscription; this type has no serialized
        /// settings to carry over.
        /// </summary>
        protected override InteractionStateSource __LS_CreateStateCopyCore() => new FocusWithinStateSource();
    }

    /// <summary>One named state raised and cleared from code.</summary>
    [Serializable]
    [TypeDescription("One named state raised and cleared from code.")]
    [StateRoot]
    public sealed partial class ManualStateSource : InteractionStateSource, IPropertySource
    {
        [Tooltip("State this source raises while it is on; a name this project has not used before is registered.")]
        [SerializeField]
        [StateProperty(nameof(ResolveState))]
        private string state = "Custom";

        [Tooltip("Whether the state is raised right now.")]
        [SerializeField]
        [StateProperty(nameof(Invalidate))]
        private bool on;

        [NonSerialized] private InteractionState resolved;

        private void ResolveState()
        {
            // Register returns the existing state for a known name and adds an unknown one, so
            // editing the name can grow the project's set of states.
            resolved = InteractionStates.Register(state);
            Invalidate();
        }

        protected override void OnBound() => ResolveState();   // resolved is not serialized, so it is looked up here

        protected override void Contribute(ref InteractionStateSet states, in InteractionSignals signals) =>
            states.Set(resolved, on);
    }
}

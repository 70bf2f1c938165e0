using System;
using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// A piece of a field's behavior, held by a <see cref="UniTextEditable"/>: while enabled it
    /// hooks into the field's key resolvers, input filters and events. A change of its settings
    /// reaches the change sink (the field), which re-enables it so the new settings apply.
    /// </summary>
    [Serializable]
    [StateHierarchy]
    public abstract class InputBehavior
    {
        [SerializeField, Tooltip("Whether the behavior takes part while its field is enabled.")]
        private bool enabled = true;

        [NonSerialized] protected UniTextEditable editable;
        [NonSerialized] private IInputBehaviorChangeSink changeSink;
        [NonSerialized] private bool active;

        /// <summary>Whether the behavior is hooked into its field now.</summary>
        public bool IsEnabled => active;

        public bool Enabled
        {
            get => enabled;
            set
            {
                if (enabled == value) return;
                enabled = value;
                Refresh();
            }
        }

        protected bool HasChangeSink => changeSink != null;

        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { }

        /// <summary>Called when the sink that hears of this behavior's changes is set or cleared.</summary>
        internal virtual void OnChangeSinkChanged(IInputBehaviorChangeSink previous, IInputBehaviorChangeSink current) { }

        /// <summary>Hands an edit of a nested item of the authored behavior on to this copy's item; false when none takes it.</summary>
        internal virtual bool ReplayNestedStateMember(InputBehavior authoredBehavior, IStateMemberReplay source, StateMember member) => false;

        internal void Attach(UniTextEditable owner, IInputBehaviorChangeSink sink)
        {
            editable = owner;
            SetChangeSink(sink);
            Refresh();
        }

        internal void Detach()
        {
            SetActive(false);
            SetChangeSink(null);
            editable = null;
        }

        /// <summary>Hooks the behavior in or out as its field and its own flag say.</summary>
        internal void Refresh() => SetActive(enabled && editable != null && editable.isActiveAndEnabled);

        private void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            if (value) OnEnable();
            else OnDisable();
        }

        private void SetChangeSink(IInputBehaviorChangeSink sink)
        {
            if (ReferenceEquals(changeSink, sink)) return;
            IInputBehaviorChangeSink previous = changeSink;
            changeSink = sink;
            OnChangeSinkChanged(previous, sink);
        }

        /// <summary>A setting changed: an enabled behavior is hooked out and in again so it applies.</summary>
        protected void NotifyChanged(StateMember member)
        {
            if (active)
            {
                SetActive(false);
                Refresh();
            }
            changeSink?.BehaviorChanged(this, member);
        }

        protected void NotifyChanged() => NotifyChanged(default);

        protected void NotifyStructureChanged(StateMember member) => changeSink?.BehaviorStructureChanged(this, member);

        protected void NotifyNestedChanged(object nested, StateMember member) => changeSink?.BehaviorNestedChanged(this, nested, member);
    }
}

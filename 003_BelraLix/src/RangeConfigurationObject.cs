using System;
using System.Collections.Generic;

namespace BelraLix
{
    /// <summary>
    /// A part of a range rule's configuration (rule, selector, playback, change). Whoever uses it adds
    /// a listener; while it has listeners it is bound, and binds its children so that a change anywhere
    /// in the tree reaches the listeners of its root. Changes made inside an update are told once, at its end.
    /// </summary>
    [Serializable]
    public abstract class RangeConfigurationObject : IStateOwnershipContainer
    {
        [NonSerialized] private List<Action> listeners;
        [NonSerialized] private Action childChanged;
        [NonSerialized] private int updateDepth;
        [NonSerialized] private bool changedInUpdate;

        protected bool HasConfigurationListeners => listeners != null && listeners.Count > 0;

        public void AddConfigurationListener(Action listener)
        {
            if (listener == null) throw new ArgumentNullException(nameof(listener));
            (listeners ??= new List<Action>()).Add(listener);
            if (listeners.Count == 1) OnConfigurationBound();
        }

        public void RemoveConfigurationListener(Action listener)
        {
            if (listeners == null || !listeners.Remove(listener)) return;
            if (listeners.Count == 0) OnConfigurationUnbound();
        }

        /// <summary>Tells the listeners the configuration changed, or, inside an update, at its end.</summary>
        protected void NotifyConfigurationChanged()
        {
            if (updateDepth > 0)
            {
                changedInUpdate = true;
                return;
            }
            if (!HasConfigurationListeners) return;
            foreach (Action listener in listeners.ToArray()) listener();
        }

        protected void BeginConfigurationUpdate() => updateDepth++;

        protected void EndConfigurationUpdate()
        {
            if (updateDepth == 0) throw new InvalidOperationException("EndConfigurationUpdate without BeginConfigurationUpdate.");
            if (--updateDepth > 0 || !changedInUpdate) return;
            changedInUpdate = false;
            NotifyConfigurationChanged();
        }

        protected virtual void OnConfigurationBound()
        {
        }

        protected virtual void OnConfigurationUnbound()
        {
        }

        protected void BindConfigurationChild(RangeConfigurationObject child) => child?.AddConfigurationListener(childChanged ??= NotifyConfigurationChanged);

        protected void UnbindConfigurationChild(RangeConfigurationObject child)
        {
            if (childChanged != null) child?.RemoveConfigurationListener(childChanged);
        }

        /// <summary>A child was replaced: while bound, the old one is let go and the new one bound; then the change is told.</summary>
        protected void ApplyConfigurationChildChange(RangeConfigurationObject previous, RangeConfigurationObject current)
        {
            if (HasConfigurationListeners)
            {
                UnbindConfigurationChild(previous);
                BindConfigurationChild(current);
            }
            NotifyConfigurationChanged();
        }

        void IStateOwnershipContainer.VisitOwnedState(IStateOwnershipVisitor visitor)
        {
        }
    }
}

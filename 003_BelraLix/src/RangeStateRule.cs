using System;
using System.Collections.Generic;
using System.ComponentModel;
using UnityEngine;
using UnityEngine.Serialization;

namespace BelraLix
{
    /// <summary>
    /// Couples a signal <see cref="selector"/> with a <see cref="playback"/> to drive parameter
    /// <see cref="changes"/> while it matches. A rule normally lives on its own entity
    /// (<see cref="scope"/> = <see cref="RangeRuleScope.Entity"/>).
    /// </summary>
    [Serializable]
    public sealed class RangeStateRule : RangeConfigurationObject, IStateOwnershipContainer, IStateMemberReplay,
        IStateAccessSource, IPropertySource, IStateCopyable
    {
        [Tooltip("Signal condition that keeps the rule active while it matches. Empty relies on the "
            + "Trigger event alone.")]
        [SerializeReference]
        [TypeSelector]
        [StateProperty(nameof(ApplySelectorChange))]
        private RangeStateSelector selector = new InteractionRangeStateSelector
            { Required = InteractionSignalMask.Hovered };

        [Tooltip("How the rule enters, exits and reacts to its event: instant, transition, signal "
            + "progress or manual.")]
        [SerializeReference]
        [TypeSelector]
        [FormerlySerializedAs("driver")]
        [StateProperty(nameof(ApplyPlaybackChange))]
        private RangeStatePlayback playback = new InstantPlayback();

        [Tooltip("Whether each segment of a range matches and plays back on its own or the whole "
            + "range plays back as one.")]
        [SerializeField, StateProperty(nameof(NotifyConfigurationChanged))]
        private RangeRuleScope scope = RangeRuleScope.Entity;

        [Tooltip("One-shot event that also fires the rule: activation or context request. None "
            + "uses the selector alone.")]
        [SerializeField, StateProperty(nameof(NotifyConfigurationChanged))]
        private RangeRuleEvent trigger;

        [Tooltip("Priority among rules driving the same parameter; with Replace composition the "
            + "highest wins.")]
        [SerializeField, StateProperty(nameof(NotifyConfigurationChanged))]
        private int priority;

        [Tooltip("Parameter bindings driven together by the playback. May be empty when the playback "
            + "only handles lifecycle events.")]
        [SerializeReference]
        [StateList(nameof(ApplyChangesChange))]
        private ParameterChange[]
            changes = Array.Empty<ParameterChange>();

        [NonSerialized]
        private ReferenceBinding<ParameterChange> subscribedChanges;

        private void ApplyChangesChange()
        {
            if (HasConfigurationListeners)
            {
                subscribedChanges.Reconcile(changes);
            }
            NotifyConfigurationChanged();
        }

        private void ApplySelectorChange(RangeStateSelector previous, RangeStateSelector current)
        {
            ApplyConfigurationChildChange(previous, current);
        }

        private void ApplyPlaybackChange(RangeStatePlayback previous, RangeStatePlayback current)
        {
            ApplyConfigurationChildChange(previous, current);
        }

        /// <summary>
        /// Stable members that propagate from a rule copy to its authored owner.
        /// </summary>
        public static class Members
        {
            /// <summary>
            /// Signal condition that keeps the authored rule active.
            /// </summary>
            public static readonly StateMember Selector = StateMember.Create<RangeStateRule>(1);

            /// <summary>
            /// Enter/exit playback behavior.
            /// </summary>
            public static readonly StateMember Playback = StateMember.Create<RangeStateRule>(2);

            /// <summary>
            /// Range matching scope.
            /// </summary>
            public static readonly StateMember Scope = StateMember.Create<RangeStateRule>(3);

            /// <summary>
            /// One-shot event that also fires the rule.
            /// </summary>
            public static readonly StateMember Trigger = StateMember.Create<RangeStateRule>(4);

            /// <summary>
            /// Priority among rules driving the same parameter.
            /// </summary>
            public static readonly StateMember Priority = StateMember.Create<RangeStateRule>(5);

            /// <summary>
            /// Parameter bindings applied together.
            /// </summary>
            public static readonly StateMember Changes = StateMember.Create<RangeStateRule>(6);
        }

        /// <summary>
        /// Selector available to containing objects.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("BelraLix.StateCodeGen", "1.0")]
        public RangeStateSelector Selector
        {
            get => selector;
            set => __LS_Set_selector(value);
        }

        private void __LS_Set_selector(RangeStateSelector candidate)
        {
            if (ReferenceEquals(selector, candidate))
            {
                selector = candidate;
                return;
            }

            RangeStateSelector previous = selector;
            selector = candidate;
            try
            {
                __LS_Notify_selector(previous);
            }
            catch (Exception cause)
            {
                RangeStateSelector failed = selector;
                selector = previous;
                try
                {
                    __LS_Notify_selector(failed);
                }
                catch (Exception rollbackCause)
                {
                    throw new AggregateException(
                        "State transition failed and its rollback also failed.",
                        cause,
                        rollbackCause);
                }
                throw;
            }
        }

        private void __LS_Notify_selector(RangeStateSelector previous)
        {
            ApplySelectorChange(previous, selector);
        }

        /// <summary>
        /// Playback available to containing objects.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("BelraLix.StateCodeGen", "1.0")]
        public RangeStatePlayback Playback
        {
            get => playback;
            set => __LS_Set_playback(value);
        }

        private void __LS_Set_playback(RangeStatePlayback candidate)
        {
            if (ReferenceEquals(playback, candidate))
            {
                playback = candidate;
                return;
            }

            RangeStatePlayback previous = playback;
            playback = candidate;
            try
            {
                __LS_Notify_playback(previous);
            }
            catch (Exception cause)
            {
                RangeStatePlayback failed = playback;
                playback = previous;
                try
                {
                    __LS_Notify_playback(failed);
                }
                catch (Exception rollbackCause)
                {
                    throw new AggregateException(
                        "State transition failed and its rollback also failed.",
                        cause,
                        rollbackCause);
                }
                throw;
            }
        }

        private void __LS_Notify_playback(RangeStatePlayback previous)
        {
            ApplyPlaybackChange(previous, playback);
        }

        /// <summary>
        /// Scope available to containing objects.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("BelraLix.StateCodeGen", "1.0")]
        public RangeRuleScope Scope
        {
            get => scope;
            set => __LS_Set_scope(value);
        }

        private void __LS_Set_scope(RangeRuleScope candidate)
        {
            if (ValueEquality<RangeRuleScope>.Same(scope, candidate))
            {
                scope = candidate;
                return;
            }

            RangeRuleScope previous = scope;
            scope = candidate;
            try
            {
                NotifyConfigurationChanged();
            }
            catch (Exception cause)
            {
                scope = previous;
                try
                {
                    NotifyConfigurationChanged();
                }
                catch (Exception rollbackCause)
                {
                    throw new AggregateException(
                        "State transition failed and its rollback also failed.",
                        cause,
                        rollbackCause);
                }
                throw;
            }
        }

        /// <summary>
        /// Trigger event available to containing objects.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("BelraLix.StateCodeGen", "1.0")]
        public RangeRuleEvent Trigger
        {
            get => trigger;
            set => __LS_Set_trigger(value);
        }

        private void __LS_Set_trigger(RangeRuleEvent candidate)
        {
            if (ValueEquality<RangeRuleEvent>.Same(trigger, candidate))
            {
                trigger = candidate;
                return;
            }

            RangeRuleEvent previous = trigger;
            trigger = candidate;
            try
            {
                NotifyConfigurationChanged();
            }
            catch (Exception cause)
            {
                trigger = previous;
                try
                {
                    NotifyConfigurationChanged();
                }
                catch (Exception rollbackCause)
                {
                    throw new AggregateException(
                        "State transition failed and its rollback also failed.",
                        cause,
                        rollbackCause);
                }
                throw;
            }
        }

        /// <summary>
        /// Priority available to containing objects.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("BelraLix.StateCodeGen", "1.0")]
        public int Priority
        {
            get => priority;
            set => __LS_Set_priority(value);
        }

        private void __LS_Set_priority(int candidate)
        {
            if (ValueEquality<int>.Same(priority, candidate))
            {
                priority = candidate;
                return;
            }

            int previous = priority;
            priority = candidate;
            try
            {
                NotifyConfigurationChanged();
            }
            catch (Exception cause)
            {
                priority = previous;
                try
                {
                    NotifyConfigurationChanged();
                }
                catch (Exception rollbackCause)
                {
                    throw new AggregateException(
                        "State transition failed and its rollback also failed.",
                        cause,
                        rollbackCause);
                }
                throw;
            }
        }

        /// <summary>
        /// Parameter bindings applied together by this rule.
        /// </summary>
        public StateList<ParameterChange> Changes =>
            new StateList<ParameterChange>(this, __LS_changes_StateListAccess.Instance);

        private void SetChangesState(ParameterChange[] candidate)
        {
            if (candidate == null)
            {
                candidate = Array.Empty<ParameterChange>();
            }

            bool publish = !StateCollection.ContentEquals<ParameterChange, ParameterChange,
                SameTypeStateCollectionElement<ParameterChange, IdentityStateCollectionElement<ParameterChange>>>(
                changes, candidate);
            ParameterChange[] previous = changes;
            if (previous != null) { _ = previous.Length; }
            changes = candidate;
            if (publish)
            {
                try
                {
                    ApplyChangesChange();
                }
                catch (Exception cause)
                {
                    if (changes != null) { _ = changes.Length; }
                    changes = previous;
                    try
                    {
                        ApplyChangesChange();
                    }
                    catch (Exception rollbackCause)
                    {
                        throw new AggregateException(
                            "State transition failed and its rollback also failed.",
                            cause,
                            rollbackCause);
                    }
                    throw;
                }
            }
        }

        private void CommitChangesState()
        {
            ApplyChangesChange();
        }

        private sealed class __LS_changes_StateListAccess : IStateListAccess<ParameterChange>
        {
            internal static readonly __LS_changes_StateListAccess Instance =
                new __LS_changes_StateListAccess();

            int IStateListAccess<ParameterChange>.Count(object owner)
            {
                return ((RangeStateRule)owner).changes?.Length ?? 0;
            }

            ParameterChange IStateListAccess<ParameterChange>.Get(object owner, int index)
            {
                return ((RangeStateRule)owner).changes[index];
            }

            void IStateListAccess<ParameterChange>.Mutate(
                object owner,
                in StateListMutation<ParameterChange> mutation)
            {
                RangeStateRule typedOwner = (RangeStateRule)owner;
                StateListMutation<ParameterChange> rollback = mutation.CaptureRollback();
                mutation.CaptureCommitted();
                ParameterChange[] previousItems = typedOwner.changes;
                ParameterChange[] candidate = mutation.ToArray();
                typedOwner.changes = candidate;
                try
                {
                    typedOwner.CommitChangesState();
                }
                catch (Exception cause)
                {
                    rollback.CaptureCommitted();
                    if (typedOwner.changes != null) { _ = typedOwner.changes.Length; }
                    typedOwner.changes = previousItems;
                    try
                    {
                        typedOwner.CommitChangesState();
                    }
                    catch (Exception rollbackCause)
                    {
                        throw new AggregateException(
                            "State transition failed and its rollback also failed.",
                            cause,
                            rollbackCause);
                    }
                    throw;
                }
            }
        }

        /// <summary>
        /// Stable read table generated from the type.
        /// </summary>
        public static class PropertyAccess
        {
            private static readonly IPropertyReader[] __lsOwnProperties =
            {
                StateAccess.Selector,
                StateAccess.Playback,
                StateAccess.Scope,
                StateAccess.Trigger,
                StateAccess.Priority
            };

            /// <summary>
            /// Generated IL adapters for read-only inspection.
            /// </summary>
            public static readonly IPropertyReader[] __LS_Table = __lsOwnProperties;
        }

        /// <summary>
        /// Stable access entries generated from the owner type and its components.
        /// </summary>
        public static class StateAccess
        {
            /// <summary>
            /// Selector state access.
            /// </summary>
            public static readonly StateAccessor<RangeStateRule, RangeStateSelector> Selector;

            /// <summary>
            /// Playback state access.
            /// </summary>
            public static readonly StateAccessor<RangeStateRule, RangeStatePlayback> Playback;

            /// <summary>
            /// Scope state access.
            /// </summary>
            public static readonly StateAccessor<RangeStateRule, RangeRuleScope> Scope;

            /// <summary>
            /// Trigger state access.
            /// </summary>
            public static readonly StateAccessor<RangeStateRule, RangeRuleEvent> Trigger;

            /// <summary>
            /// Priority state access.
            /// </summary>
            public static readonly StateAccessor<RangeStateRule, int> Priority;

            private static readonly StateAccessor[] __lsOwnAccess;

            /// <summary>
            /// All generated state access entries for this type.
            /// </summary>
            public static readonly StateAccessor[] All;

            private static readonly StateAccessor[] __lsOwnMarked;

            /// <summary>
            /// Marked generated state access entries for this type.
            /// </summary>
            public static readonly StateAccessor[] Marked;

            static StateAccess()
            {
                Selector = new StateAccessor<RangeStateRule, RangeStateSelector>(
                    Members.Selector, nameof(selector),
                    static __lsOwner => __lsOwner.selector, static (__lsOwner, __lsValue) => __lsOwner.__LS_Set_selector(__lsValue),
                    null,
                    GeneratedPropertyValues.__Value_BelraLix_002eRangeStateSelector.Adapter);
                Playback = new StateAccessor<RangeStateRule, RangeStatePlayback>(
                    Members.Playback, nameof(playback),
                    static __lsOwner => __lsOwner.playback, static (__lsOwner, __lsValue) => __lsOwner.__LS_Set_playback(__lsValue),
                    null,
                    GeneratedPropertyValues.__Value_BelraLix_002eRangeStatePlayback.Adapter);
                Scope = new StateAccessor<RangeStateRule, RangeRuleScope>(
                    Members.Scope, nameof(scope),
                    static __lsOwner => __lsOwner.scope, static (__lsOwner, __lsValue) => __lsOwner.__LS_Set_scope(__lsValue),
                    static __lsOwner => __lsOwner.NotifyConfigurationChanged(),
                    PropertyValueAdapters.Enum<RangeRuleScope>(
                        static value => (byte)value,
                        static value => (RangeRuleScope)(byte)value));
                Trigger = new StateAccessor<RangeStateRule, RangeRuleEvent>(
                    Members.Trigger, nameof(trigger),
                    static __lsOwner => __lsOwner.trigger, static (__lsOwner, __lsValue) => __lsOwner.__LS_Set_trigger(__lsValue),
                    static __lsOwner => __lsOwner.NotifyConfigurationChanged(),
                    PropertyValueAdapters.Enum<RangeRuleEvent>(
                        static value => (byte)value,
                        static value => (RangeRuleEvent)(byte)value));
                Priority = new StateAccessor<RangeStateRule, int>(
                    Members.Priority, nameof(priority),
                    static __lsOwner => __lsOwner.priority, static (__lsOwner, __lsValue) => __lsOwner.__LS_Set_priority(__lsValue),
                    static __lsOwner => __lsOwner.NotifyConfigurationChanged(),
                    PropertyValueAdapters.Get<int>());
                __lsOwnAccess = new StateAccessor[] { Selector, Playback, Scope, Trigger, Priority };
                All = __lsOwnAccess;
                __lsOwnMarked = StateAccessors.None;
                Marked = __lsOwnMarked;
            }
        }

        protected override void OnConfigurationBound()
        {
            BindConfigurationChild(selector);
            BindConfigurationChild(playback);
            if (subscribedChanges == null)
            {
                subscribedChanges = new ReferenceBinding<ParameterChange>(
                    BindConfigurationChild,
                    UnbindConfigurationChild);
            }
            subscribedChanges.Reconcile(changes);
        }

        protected override void OnConfigurationUnbound()
        {
            UnbindConfigurationChild(selector);
            UnbindConfigurationChild(playback);
            subscribedChanges.Clear();
        }

        StateAccessor[] IStateAccessSource.StateAccessors => StateAccess.All;
        StateAccessor[] IStateAccessSource.MarkedStateAccessors => StateAccess.Marked;
        IPropertyReader[] IPropertySource.PropertyAccessors => PropertyAccess.__LS_Table;

        internal void __LS_CaptureValueSnapshot(ref __LS_ValueSnapshot snapshot)
        {
            snapshot.value = this;
            snapshot.state_selector = selector;
            snapshot.state_playback = playback;
            snapshot.state_scope = scope;
            snapshot.state_trigger = trigger;
            snapshot.state_priority = priority;
            snapshot.state_changes.Capture(changes);
        }

        internal void __LS_RestoreValueSnapshot(in __LS_ValueSnapshot snapshot)
        {
            selector = snapshot.state_selector;
            playback = snapshot.state_playback;
            scope = snapshot.state_scope;
            trigger = snapshot.state_trigger;
            priority = snapshot.state_priority;
            changes = snapshot.state_changes.ToArray();
        }

        internal static bool __LS_ValueEquals(RangeStateRule previous, RangeStateRule current)
        {
            return ReferenceEquals(previous, current);
        }

        /// <summary>
        /// Complete structural state at one instant.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public struct __LS_ValueSnapshot
        {
            internal RangeStateRule value;
            internal RangeStateSelector state_selector;
            internal RangeStatePlayback state_playback;
            internal RangeRuleScope state_scope;
            internal RangeRuleEvent state_trigger;
            internal int state_priority;
            internal StateCollectionSnapshot<ParameterChange, ParameterChange,
                SameTypeStateCollectionElement<ParameterChange, IdentityStateCollectionElement<ParameterChange>>> state_changes;

            /// <summary>
            /// Whether this snapshot represents the current structural state.
            /// </summary>
            public bool StateEquals(RangeStateRule current)
            {
                if (current == null)
                {
                    return value == null;
                }

                if (value == null)
                {
                    return false;
                }

                if (!ReferenceEquals(value, current))
                {
                    return false;
                }

                if (!ReferenceEquals(state_selector, current.selector))
                {
                    return false;
                }

                if (!ReferenceEquals(state_playback, current.playback))
                {
                    return false;
                }

                if (!ValueEquality<RangeRuleScope>.Same(state_scope, current.scope))
                {
                    return false;
                }

                if (!ValueEquality<RangeRuleEvent>.Same(state_trigger, current.trigger))
                {
                    return false;
                }

                if (!ValueEquality<int>.Same(state_priority, current.priority))
                {
                    return false;
                }

                if (!state_changes.ContentEquals((IReadOnlyList<ParameterChange>)current.changes))
                {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Whether this snapshot and another snapshot represent the same structural state.
            /// </summary>
            public bool StateEquals(in __LS_ValueSnapshot current)
            {
                if ((value == null) != (current.value == null))
                {
                    return false;
                }
                if (value == null)
                {
                    return true;
                }
                if (!ReferenceEquals(value, current.value))
                {
                    return false;
                }

                if (!ReferenceEquals(state_selector, current.state_selector))
                {
                    return false;
                }

                if (!ReferenceEquals(state_playback, current.state_playback))
                {
                    return false;
                }

                if (!ValueEquality<RangeRuleScope>.Same(state_scope, current.state_scope))
                {
                    return false;
                }

                if (!ValueEquality<RangeRuleEvent>.Same(state_trigger, current.state_trigger))
                {
                    return false;
                }

                if (!ValueEquality<int>.Same(state_priority, current.state_priority))
                {
                    return false;
                }

                if (!state_changes.ContentEquals(in current.state_changes))
                {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Applies this state to its captured owner and returns the owner.
            /// </summary>
            public RangeStateRule Restore()
            {
                if (value == null)
                {
                    return null;
                }
                value.__LS_RestoreValueSnapshot(in this);
                value.__LS_BindStateCollectionsCore();
                return value;
            }

            /// <summary>
            /// Copies a state snapshot and detached descendant snapshots.
            /// </summary>
            public void CopyFrom(in __LS_ValueSnapshot source)
            {
                if (source.value == null)
                {
                    this = default;
                    return;
                }
                value = source.value;
                state_selector = source.state_selector;
                state_playback = source.state_playback;
                state_scope = source.state_scope;
                state_trigger = source.state_trigger;
                state_priority = source.state_priority;
                state_changes.CopyFrom(source.state_changes);
            }

        }

        /// <summary>
        /// Copies and compares the complete structural state of this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public readonly struct __LS_ValueSnapshotStrategy
            : IStateCollectionElementSnapshot<RangeStateRule, __LS_ValueSnapshot>
        {
            /// <summary>
            /// Captures the complete structural state without retaining framework identity.
            /// </summary>
            public void Capture(RangeStateRule value, ref __LS_ValueSnapshot snapshot)
            {
                if (value == null)
                {
                    snapshot = default;
                    return;
                }
                value.__LS_CaptureValueSnapshot(ref snapshot);
            }

            /// <summary>
            /// Copies a snapshot and its owned structural state.
            /// </summary>
            public void CopySnapshot(
                in __LS_ValueSnapshot source,
                ref __LS_ValueSnapshot destination)
            {
                destination.CopyFrom(in source);
            }

            /// <summary>
            /// Whether this snapshot represents the current structural state.
            /// </summary>
            public bool StateEquals(RangeStateRule value, in __LS_ValueSnapshot snapshot)
            {
                return snapshot.StateEquals(value);
            }

            /// <summary>
            /// Whether two snapshots represent the same structural state.
            /// </summary>
            public bool SnapshotEquals(in __LS_ValueSnapshot previous, in __LS_ValueSnapshot current)
            {
                return previous.StateEquals(in current);
            }

            /// <summary>
            /// Constant value identity for ordinary-value ownership checks.
            /// </summary>
            public bool SnapshotValuesEqual(in __LS_ValueSnapshot previous, in __LS_ValueSnapshot current)
            {
                return __LS_ValueEquals(previous.value, current.value);
            }

            /// <summary>
            /// Applies this state to its captured owner and returns the owner.
            /// </summary>
            public RangeStateRule Restore(in __LS_ValueSnapshot snapshot)
            {
                return snapshot.Restore();
            }

            /// <summary>
            /// Captured value-type owner without publishing active framework references.
            /// </summary>
            public RangeStateRule SnapshotValue(in __LS_ValueSnapshot snapshot)
            {
                return snapshot.value;
            }

            /// <summary>
            /// Constant value identity for ordinary-value ownership checks.
            /// </summary>
            public bool ValuesEqual(RangeStateRule previous, RangeStateRule current)
            {
                return __LS_ValueEquals(previous, current);
            }

            void IStateCollectionElementSnapshot<RangeStateRule, __LS_ValueSnapshot>.CopySnapshot(
                in __LS_ValueSnapshot source,
                ref __LS_ValueSnapshot destination)
            {
                CopySnapshot(in source, ref destination);
            }

            bool IStateCollectionElementSnapshot<RangeStateRule, __LS_ValueSnapshot>.StateEquals(
                RangeStateRule value,
                in __LS_ValueSnapshot snapshot)
            {
                return StateEquals(value, in snapshot);
            }

            bool IStateCollectionElementSnapshot<RangeStateRule, __LS_ValueSnapshot>.SnapshotEquals(
                in __LS_ValueSnapshot previous,
                in __LS_ValueSnapshot current)
            {
                return SnapshotEquals(in previous, in current);
            }

            bool IStateCollectionElementSnapshot<RangeStateRule, __LS_ValueSnapshot>.SnapshotValuesEqual(
                in __LS_ValueSnapshot previous,
                in __LS_ValueSnapshot current)
            {
                return SnapshotValuesEqual(in previous, in current);
            }

            RangeStateRule IStateCollectionElementSnapshot<RangeStateRule, __LS_ValueSnapshot>.Restore(
                in __LS_ValueSnapshot snapshot)
            {
                return Restore(in snapshot);
            }

            RangeStateRule IStateCollectionElementSnapshot<RangeStateRule, __LS_ValueSnapshot>.SnapshotValue(
                in __LS_ValueSnapshot snapshot)
            {
                return SnapshotValue(in snapshot);
            }

        }

        void IStateOwnershipContainer.VisitOwnedState(IStateOwnershipVisitor visitor)
        {
            __LS_VisitOwnedStateCore(visitor);
        }

        bool IStateMemberReplay.ReplayStateMember(IStateMemberReplay source, StateMember member)
        {
            if (source == null) { throw new ArgumentNullException(nameof(source)); }
            if (!member.IsValid)
            {
                throw new ArgumentException(
                    "A generated member token is required.",
                    nameof(member));
            }
            return __LS_ReplayStateMemberCore(source, member);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("BelraLix.StateCodeGen", "1.0")]
        private void CaptureStateAfterDeserialize()
        {
            __LS_ValidateDeserializedStateCore();
            __LS_InitializeOwnedStateCore();
            __LS_BindStateCollectionsCore();
        }

        object IStateCopyable.CreateStateCopy(StateCopyContext context)
        {
            if (context == null) { throw new ArgumentNullException(nameof(context)); }
            RangeStateRule candidate = __LS_CreateStateCopyCore();
            if (candidate != null && candidate.GetType() == GetType())
            {
                context.Register(this, candidate);
                candidate.__LS_CopyStateCore(this, context);
            }
            else
            {
                candidate = (RangeStateRule)StateCopy.CopyByReflection(this, context);
            }
            candidate.__LS_FinishStateCopyCore();
            return candidate;
        }

        void IStateCopyable.CopyStateFrom(object source, StateCopyContext context)
        {
            if (source == null) { throw new ArgumentNullException(nameof(source)); }
            if (context == null) { throw new ArgumentNullException(nameof(context)); }
            if (source.GetType() != GetType())
            {
                throw new ArgumentException(
                    "A state replay requires a source of the same runtime type.",
                    nameof(source));
            }
            __LS_ReplayStateCore(source, context);
        }

        private RangeStateRule __LS_CreateStateCopyCore()
        {
            return new RangeStateRule();
        }

        private void __LS_CopyStateCore(object source, StateCopyContext context)
        {
            RangeStateRule otherStateOwner = (RangeStateRule)source;
            selector = context.Copy(otherStateOwner.selector);
            playback = context.Copy(otherStateOwner.playback);
            scope = otherStateOwner.scope;
            trigger = otherStateOwner.trigger;
            priority = otherStateOwner.priority;
            ParameterChange[] copy = null;
            if (otherStateOwner.changes != null)
            {
                copy = new ParameterChange[otherStateOwner.changes.Length];
                for (int i = 0; i < copy.Length; i++)
                {
                    copy[i] = context.Copy(otherStateOwner.changes[i]);
                }
            }
            changes = copy;
        }

        private void __LS_ReplayStateCore(object source, StateCopyContext context)
        {
            RangeStateRule otherStateOwner = (RangeStateRule)source;
            if (!context.TryReplay(selector, otherStateOwner.selector))
            {
                Selector = context.Copy(otherStateOwner.selector);
            }
            if (!context.TryReplay(playback, otherStateOwner.playback))
            {
                Playback = context.Copy(otherStateOwner.playback);
            }
            Scope = otherStateOwner.scope;
            Trigger = otherStateOwner.trigger;
            Priority = otherStateOwner.priority;
            context.ReplayItems(Changes, otherStateOwner.changes);
        }

        private void __LS_FinishStateCopyCore()
        {
            __LS_InitializeOwnedStateCore();
            __LS_BindStateCollectionsCore();
        }

        private void __LS_InitializeOwnedStateCore()
        {
            StateOwnership.Initialize(this);
        }

        private void __LS_VisitOwnedStateCore(IStateOwnershipVisitor visitor)
        {
        }

        private void __LS_BindStateCollectionsCore()
        {

        }

        private void __LS_ValidateDeserializedStateCore()
        {
            if (changes == null)
            {
                changes = Array.Empty<ParameterChange>();
            }
        }

        private bool __LS_ReplayStateMemberCore(IStateMemberReplay source, StateMember member)
        {
            if (source is RangeStateRule __LS_source)
            {
                if (member == Members.Scope)
                {
                    Scope = __LS_source.scope;
                    return true;
                }
                if (member == Members.Trigger)
                {
                    Trigger = __LS_source.trigger;
                    return true;
                }
                if (member == Members.Priority)
                {
                    Priority = __LS_source.priority;
                    return true;
                }
            }
            return false;
        }
    }
}

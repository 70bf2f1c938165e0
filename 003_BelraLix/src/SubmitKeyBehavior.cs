using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
namespace BelraLix
{
    [Serializable, TypeGroup("Keys", 3), TypeDescription("Bind Enter / Ctrl+Enter to submit instead of newline")]
    public sealed class SubmitKeyBehavior : InputBehavior, IStateOwnershipContainer, IStateMemberReplay, IStateAccessSource, IPropertySource, IStateCopyable
    {
        [StateProperty("NotifyChanged")] [UnityEngine.SerializeField] [UnityEngine.Tooltip("Which key combination submits.")] private SubmitKey submit;
        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public SubmitKey Submit
        {
            get => submit;
            set => __LS_Set_submit(value);
        }

        private void __LS_Set_submit(SubmitKey candidate)
        {
            if (ValueEquality<SubmitKey>.Same(submit, candidate))
            {
                submit = candidate;
                return;
            }
            SubmitKey previousValue = submit;
            submit = candidate;
            try
            {
                NotifyChanged(Members.Submit);
            }
            catch (Exception causedFailure)
            {
                _ = submit;
                submit = previousValue;
                try
                {
                    NotifyChanged(Members.Submit);
                }
                catch (Exception rollbackFailure)
                {
                    throw new AggregateException("State transition failed and its rollback also failed.", causedFailure, rollbackFailure);
                }
                throw;
            }
        }

        [StateProperty("NotifyChanged")] [UnityEngine.SerializeField] [UnityEngine.Tooltip("Keep focus after submit. On (default): focus stays, composers keep typing. Off: release focus — for submit-and-close surfaces (comment forms, modal editors).")] private bool keepFocusOnSubmit = true;
        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public bool KeepFocusOnSubmit
        {
            get => keepFocusOnSubmit;
            set => __LS_Set_keepFocusOnSubmit(value);
        }

        private void __LS_Set_keepFocusOnSubmit(bool candidate)
        {
            if (ValueEquality<bool>.Same(keepFocusOnSubmit, candidate))
            {
                keepFocusOnSubmit = candidate;
                return;
            }
            bool previousValue = keepFocusOnSubmit;
            keepFocusOnSubmit = candidate;
            try
            {
                NotifyChanged(Members.KeepFocusOnSubmit);
            }
            catch (Exception causedFailure)
            {
                _ = keepFocusOnSubmit;
                keepFocusOnSubmit = previousValue;
                try
                {
                    NotifyChanged(Members.KeepFocusOnSubmit);
                }
                catch (Exception rollbackFailure)
                {
                    throw new AggregateException("State transition failed and its rollback also failed.", causedFailure, rollbackFailure);
                }
                throw;
            }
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
        }

        private bool __LS_ReplayStateMemberCore(IStateMemberReplay source, StateMember member)
        {
            if (source is SubmitKeyBehavior __lsTypedSource)
            {
                if (member == Members.Submit)
                {
                    __LS_Set_submit(__lsTypedSource.submit);
                    return true;
                }
                if (member == Members.KeepFocusOnSubmit)
                {
                    __LS_Set_keepFocusOnSubmit(__lsTypedSource.keepFocusOnSubmit);
                    return true;
                }
            }
            return false;
        }

        void IStateOwnershipContainer.VisitOwnedState(IStateOwnershipVisitor visitor)
        {
            __LS_VisitOwnedStateCore(visitor);
        }

        bool IStateMemberReplay.ReplayStateMember(IStateMemberReplay source, StateMember member)
        {
            if (source is null)
                throw new ArgumentNullException(nameof(source));
            if (!member.IsValid)
                throw new ArgumentException("A generated member token is required.", nameof(member));
            return __LS_ReplayStateMemberCore(source, member);
        }

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        private void CaptureStateAfterDeserialize()
        {
            __LS_ValidateDeserializedStateCore();
            __LS_InitializeOwnedStateCore();
            __LS_BindStateCollectionsCore();
        }

        object IStateCopyable.CreateStateCopy(StateCopyContext context)
        {
            if (context is null)
                throw new ArgumentNullException(nameof(context));
            var __lsCopy = __LS_CreateStateCopyCore();
            if (__lsCopy is not null && __lsCopy.GetType() == GetType())
            {
                context.Register(this, __lsCopy);
                __lsCopy.__LS_CopyStateCore(this, context);
            }
            else
            {
                __lsCopy = (SubmitKeyBehavior)StateCopy.CopyByReflection(this, context);
            }
            __lsCopy.__LS_FinishStateCopyCore();
            return __lsCopy;
        }

        void IStateCopyable.CopyStateFrom(object source, StateCopyContext context)
        {
            if (source is null)
                throw new ArgumentNullException(nameof(source));
            if (context is null)
                throw new ArgumentNullException(nameof(context));
            if (source.GetType() != GetType())
                throw new ArgumentException("A state replay requires a source of the same runtime type.", nameof(source));
            __LS_ReplayStateCore(source, context);
        }

        private SubmitKeyBehavior __LS_CreateStateCopyCore()
        {
            return new SubmitKeyBehavior();
        }

        private void __LS_CopyStateCore(object source, StateCopyContext context)
        {
            var __lsTypedSource = (SubmitKeyBehavior)source;
            submit = __lsTypedSource.submit;
            keepFocusOnSubmit = __lsTypedSource.keepFocusOnSubmit;
        }

        private void __LS_ReplayStateCore(object source, StateCopyContext context)
        {
            var __lsTypedSource = (SubmitKeyBehavior)source;
            __LS_Set_submit(__lsTypedSource.submit);
            __LS_Set_keepFocusOnSubmit(__lsTypedSource.keepFocusOnSubmit);
        }

        private void __LS_FinishStateCopyCore()
        {
            __LS_InitializeOwnedStateCore();
            __LS_BindStateCollectionsCore();
        }

        protected override void OnEnable()
        {
            editable.KeyResolver.Subscribe(Resolve, 0);
            editable.Submitted += OnSubmit;
        }


        protected override void OnDisable()
        {
            editable.KeyResolver.Unsubscribe(Resolve);
            editable.Submitted -= OnSubmit;
        }


        private void Resolve(ref KeyResolve key)
        {
            if (key.action != EditAction.Insert) return;
            if (key.key != NativeKeyCode.Return && key.key != NativeKeyCode.KeypadEnter) return;
            var shift = (key.modifiers & NativeModifiers.Shift) != 0;
            var chord = (key.modifiers & (NativeModifiers.Ctrl | NativeModifiers.Cmd)) != 0;
            key.action = submit == SubmitKey.ModifierEnter
                ? chord ? EditAction.Submit : EditAction.InsertNewline
                : shift ? EditAction.InsertNewline : EditAction.Submit;
        }

        private void OnSubmit(string text)
        {
            if (!keepFocusOnSubmit) editable.RequestDefocusAfterSubmit();
        }

        internal void __LS_CaptureValueSnapshot(ref __LS_ValueSnapshot snapshot)
        {
            snapshot.value = this;
            snapshot.state_submit = submit;
            snapshot.state_keepFocusOnSubmit = keepFocusOnSubmit;
        }

        internal void __LS_RestoreValueSnapshot(in __LS_ValueSnapshot snapshot)
        {
            submit = snapshot.state_submit;
            keepFocusOnSubmit = snapshot.state_keepFocusOnSubmit;
        }

        internal static bool __LS_ValueEquals(SubmitKeyBehavior previous, SubmitKeyBehavior current)
        {
            return ReferenceEquals(previous, current);
        }


        public static class Members
        {
            public static readonly StateMember Submit = StateMember.Create<SubmitKeyBehavior>(1);
            public static readonly StateMember KeepFocusOnSubmit = StateMember.Create<SubmitKeyBehavior>(2);
        }

        public static class StateAccess
        {
            static StateAccess()
            {
                Submit = new StateAccessor<SubmitKeyBehavior, SubmitKey>(Members.Submit, "submit", static __lsOwner => __lsOwner.submit, static (__lsOwner, __lsValue) => __lsOwner.__LS_Set_submit(__lsValue), static __lsOwner => __lsOwner.NotifyChanged(Members.Submit), PropertyValueAdapters.Enum(static value => (long)value, static value => (SubmitKey)(int)value));
                KeepFocusOnSubmit = new StateAccessor<SubmitKeyBehavior, bool>(Members.KeepFocusOnSubmit, "keepFocusOnSubmit", static __lsOwner => __lsOwner.keepFocusOnSubmit, static (__lsOwner, __lsValue) => __lsOwner.__LS_Set_keepFocusOnSubmit(__lsValue), static __lsOwner => __lsOwner.NotifyChanged(Members.KeepFocusOnSubmit), PropertyValueAdapters.Get<bool>());
                __lsOwnAccess = new StateAccessor[] { Submit, KeepFocusOnSubmit };
                All = __lsOwnAccess;
                __lsOwnMarked = StateAccessors.None;
                Marked = __lsOwnMarked;
            }

            public static readonly StateAccessor<SubmitKeyBehavior, SubmitKey> Submit;
            public static readonly StateAccessor<SubmitKeyBehavior, bool> KeepFocusOnSubmit;
            private static readonly StateAccessor[] __lsOwnAccess;
            public static readonly StateAccessor[] All;
            private static readonly StateAccessor[] __lsOwnMarked;
            public static readonly StateAccessor[] Marked;
        }

        StateAccessor[] IStateAccessSource.StateAccessors => StateAccess.All;
        StateAccessor[] IStateAccessSource.MarkedStateAccessors => StateAccess.Marked;

        public static class PropertyAccess
        {
            private static readonly IPropertyReader[] __lsOwnProperties = new IPropertyReader[] { StateAccess.Submit, StateAccess.KeepFocusOnSubmit };
            public static readonly IPropertyReader[] __LS_Table = __lsOwnProperties;
        }

        IPropertyReader[] IPropertySource.PropertyAccessors => PropertyAccess.__LS_Table;

        [EditorBrowsable(EditorBrowsableState.Never)] public struct __LS_ValueSnapshot
        {
            internal SubmitKeyBehavior value;
            internal SubmitKey state_submit;
            internal bool state_keepFocusOnSubmit;
            public bool StateEquals(SubmitKeyBehavior current)
            {
                if (current is null)
                {
                    return value is null;
                }
                if (value is null)
                {
                    return false;
                }
                if (!ReferenceEquals(value, current))
                {
                    return false;
                }
                if (!ValueEquality<SubmitKey>.Same(state_submit, current.submit))
                {
                    return false;
                }
                if (!ValueEquality<bool>.Same(state_keepFocusOnSubmit, current.keepFocusOnSubmit))
                {
                    return false;
                }
                return true;
            }
            public bool StateEquals(in __LS_ValueSnapshot current)
            {
                if (value is null != (current.value is null))
                {
                    return false;
                }
                if (value is null)
                {
                    return true;
                }
                if (!ReferenceEquals(value, current.value))
                {
                    return false;
                }
                if (!ValueEquality<SubmitKey>.Same(state_submit, current.state_submit))
                {
                    return false;
                }
                if (!ValueEquality<bool>.Same(state_keepFocusOnSubmit, current.state_keepFocusOnSubmit))
                {
                    return false;
                }
                return true;
            }
            public SubmitKeyBehavior Restore()
            {
                if (value is null)
                    return null;
                value.__LS_RestoreValueSnapshot(in this);
                value.__LS_BindStateCollectionsCore();
                return value;
            }
            public void CopyFrom(in __LS_ValueSnapshot source)
            {
                if (source.value is null)
                {
                    this = default;
                    return;
                }
                value = source.value;
                state_submit = source.state_submit;
                state_keepFocusOnSubmit = source.state_keepFocusOnSubmit;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)] public readonly struct __LS_ValueSnapshotStrategy : IStateCollectionElementSnapshot<SubmitKeyBehavior, __LS_ValueSnapshot>
        {
            public void Capture(SubmitKeyBehavior value, ref __LS_ValueSnapshot snapshot)
            {
                if (value is null)
                {
                    snapshot = default;
                    return;
                }
                value.__LS_CaptureValueSnapshot(ref snapshot);
            }

            public void CopySnapshot(in __LS_ValueSnapshot source, ref __LS_ValueSnapshot destination)
            {
                destination.CopyFrom(in source);
            }

            public bool StateEquals(SubmitKeyBehavior value, in __LS_ValueSnapshot snapshot)
            {
                return snapshot.StateEquals(value);
            }

            public bool SnapshotEquals(in __LS_ValueSnapshot previous, in __LS_ValueSnapshot current)
            {
                return previous.StateEquals(in current);
            }

            public bool SnapshotValuesEqual(in __LS_ValueSnapshot previous, in __LS_ValueSnapshot current)
            {
                return __LS_ValueEquals(previous.value, current.value);
            }

            public SubmitKeyBehavior Restore(in __LS_ValueSnapshot snapshot)
            {
                return snapshot.Restore();
            }

            public SubmitKeyBehavior SnapshotValue(in __LS_ValueSnapshot snapshot)
            {
                return snapshot.value;
            }

            public bool ValuesEqual(SubmitKeyBehavior previous, SubmitKeyBehavior current)
            {
                return __LS_ValueEquals(previous, current);
            }

            void IStateCollectionElementSnapshot<SubmitKeyBehavior, __LS_ValueSnapshot>.CopySnapshot(in __LS_ValueSnapshot source, ref __LS_ValueSnapshot destination)
            {
                CopySnapshot(in source, ref destination);
            }

            bool IStateCollectionElementSnapshot<SubmitKeyBehavior, __LS_ValueSnapshot>.StateEquals(SubmitKeyBehavior value, in __LS_ValueSnapshot snapshot)
            {
                return StateEquals(value, in snapshot);
            }

            bool IStateCollectionElementSnapshot<SubmitKeyBehavior, __LS_ValueSnapshot>.SnapshotEquals(in __LS_ValueSnapshot previous, in __LS_ValueSnapshot current)
            {
                return SnapshotEquals(in previous, in current);
            }

            bool IStateCollectionElementSnapshot<SubmitKeyBehavior, __LS_ValueSnapshot>.SnapshotValuesEqual(in __LS_ValueSnapshot previous, in __LS_ValueSnapshot current)
            {
                return SnapshotValuesEqual(in previous, in current);
            }

            SubmitKeyBehavior IStateCollectionElementSnapshot<SubmitKeyBehavior, __LS_ValueSnapshot>.Restore(in __LS_ValueSnapshot snapshot)
            {
                return Restore(in snapshot);
            }

            SubmitKeyBehavior IStateCollectionElementSnapshot<SubmitKeyBehavior, __LS_ValueSnapshot>.SnapshotValue(in __LS_ValueSnapshot snapshot)
            {
                return SnapshotValue(in snapshot);
            }
        }
    }
}

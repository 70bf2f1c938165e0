using System;
using System.ComponentModel;

namespace BelraLix
{
    public sealed partial class TextShortcut
    {
        public static class Members
        {
            public static readonly StateMember Key = StateMember.Create<TextShortcut>(1);
            public static readonly StateMember Shift = StateMember.Create<TextShortcut>(2);
            public static readonly StateMember Command = StateMember.Create<TextShortcut>(3);
        }

        public static class StateAccess
        {
            public static readonly StateAccessor<TextShortcut, NativeKeyCode> Key = new StateAccessor<TextShortcut, NativeKeyCode>(Members.Key, "key", static __lsOwner => __lsOwner.key, static (__lsOwner, __lsValue) => __lsOwner.__LS_Set_key(__lsValue), static __lsOwner => __lsOwner.NotifyMemberChanged(Members.Key), PropertyValueAdapters.Enum<NativeKeyCode>(static value => (long)value, static value => (NativeKeyCode)(int)value));
            public static readonly StateAccessor<TextShortcut, bool> Shift = new StateAccessor<TextShortcut, bool>(Members.Shift, "shift", static __lsOwner => __lsOwner.shift, static (__lsOwner, __lsValue) => __lsOwner.__LS_Set_shift(__lsValue), static __lsOwner => __lsOwner.NotifyMemberChanged(Members.Shift), PropertyValueAdapters.Get<bool>());
            public static readonly StateAccessor<TextShortcut, TextCommand> Command = new StateAccessor<TextShortcut, TextCommand>(Members.Command, "command", static __lsOwner => __lsOwner.command, static (__lsOwner, __lsValue) => __lsOwner.__LS_Set_command(__lsValue), (Action<TextShortcut>)null, GeneratedPropertyValues.__Value_BelraLix_002eTextCommand.Adapter);
            private static readonly StateAccessor[] __lsOwnAccess = new StateAccessor[] { Key, Shift, Command };
            public static readonly StateAccessor[] All = __lsOwnAccess;
            private static readonly StateAccessor[] __lsOwnMarked = StateAccessors.None;
            public static readonly StateAccessor[] Marked = __lsOwnMarked;
        }

        StateAccessor[] IStateAccessSource.StateAccessors => StateAccess.All;
        StateAccessor[] IStateAccessSource.MarkedStateAccessors => StateAccess.Marked;

        public static class PropertyAccess
        {
            private static readonly IPropertyReader[] __lsOwnProperties = new IPropertyReader[] { StateAccess.Key, StateAccess.Shift, StateAccess.Command };
            public static readonly IPropertyReader[] __LS_Table = __lsOwnProperties;
        }

        IPropertyReader[] IPropertySource.PropertyAccessors => PropertyAccess.__LS_Table;

        [System.CodeDom.Compiler.GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public NativeKeyCode Key
        {
            get => key;
            set => __LS_Set_key(value);
        }

        [System.CodeDom.Compiler.GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public bool Shift
        {
            get => shift;
            set => __LS_Set_shift(value);
        }

        [System.CodeDom.Compiler.GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public TextCommand Command
        {
            get => command;
            set => __LS_Set_command(value);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public struct __LS_ValueSnapshot
        {
            internal TextShortcut value;
            internal NativeKeyCode state_key;
            internal bool state_shift;
            internal TextCommand state_command;
            public bool StateEquals(TextShortcut current)
            {
                if (current == null) return value == null;
                if (value == null) return false;
                if (!ReferenceEquals(value, current)) return false;
                if (!ValueEquality<NativeKeyCode>.Same(state_key, current.key)) return false;
                if (!ValueEquality<bool>.Same(state_shift, current.shift)) return false;
                if (!ReferenceEquals(state_command, current.command)) return false;
                return true;
            }
            public bool StateEquals(in __LS_ValueSnapshot current)
            {
                if ((value == null) != (current.value == null)) return false;
                if (value == null) return true;
                if (!ReferenceEquals(value, current.value)) return false;
                if (!ValueEquality<NativeKeyCode>.Same(state_key, current.state_key)) return false;
                if (!ValueEquality<bool>.Same(state_shift, current.state_shift)) return false;
                if (!ReferenceEquals(state_command, current.state_command)) return false;
                return true;
            }
            public TextShortcut Restore()
            {
                if (value == null) return null;
                value.__LS_RestoreValueSnapshot(in this);
                value.__LS_BindStateCollectionsCore();
                return value;
            }
            public void CopyFrom(in __LS_ValueSnapshot source)
            {
                if (source.value == null) { this = default; return; }
                value = source.value;
                state_key = source.state_key;
                state_shift = source.state_shift;
                state_command = source.state_command;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public readonly struct __LS_ValueSnapshotStrategy : IStateCollectionElementSnapshot<TextShortcut, __LS_ValueSnapshot>
        {
            public void Capture(TextShortcut value, ref __LS_ValueSnapshot snapshot)
            {
                if (value == null) { snapshot = default; return; }
                value.__LS_CaptureValueSnapshot(ref snapshot);
            }
            public void CopySnapshot(in __LS_ValueSnapshot source, ref __LS_ValueSnapshot destination) => destination.CopyFrom(in source);
            public bool StateEquals(TextShortcut value, in __LS_ValueSnapshot snapshot) => snapshot.StateEquals(value);
            public bool SnapshotEquals(in __LS_ValueSnapshot previous, in __LS_ValueSnapshot current) => previous.StateEquals(in current);
            public bool SnapshotValuesEqual(in __LS_ValueSnapshot previous, in __LS_ValueSnapshot current) => __LS_ValueEquals(previous.value, current.value);
            public TextShortcut Restore(in __LS_ValueSnapshot snapshot) => snapshot.Restore();
            public TextShortcut SnapshotValue(in __LS_ValueSnapshot snapshot) => snapshot.value;
            public bool ValuesEqual(TextShortcut previous, TextShortcut current) => __LS_ValueEquals(previous, current);
        }

        internal void __LS_CaptureValueSnapshot(ref __LS_ValueSnapshot snapshot)
        {
            snapshot.value = this;
            snapshot.state_key = key;
            snapshot.state_shift = shift;
            snapshot.state_command = command;
        }

        internal void __LS_RestoreValueSnapshot(in __LS_ValueSnapshot snapshot)
        {
            key = snapshot.state_key;
            shift = snapshot.state_shift;
            command = snapshot.state_command;
        }

        internal static bool __LS_ValueEquals(TextShortcut previous, TextShortcut current) => ReferenceEquals(previous, current);

        private void __LS_Set_key(NativeKeyCode candidate)
        {
            if (ValueEquality<NativeKeyCode>.Same(key, candidate)) { key = candidate; return; }
            var __lsPrevious = key;
            key = candidate;
            try { NotifyMemberChanged(Members.Key); } catch (Exception __lsFirst) { _ = key; key = __lsPrevious; try { NotifyMemberChanged(Members.Key); } catch (Exception __lsSecond) { throw new AggregateException("State transition failed and its rollback also failed.", __lsFirst, __lsSecond); } throw; }
        }

        private void __LS_Set_shift(bool candidate)
        {
            if (ValueEquality<bool>.Same(shift, candidate)) { shift = candidate; return; }
            var __lsPrevious = shift;
            shift = candidate;
            try { NotifyMemberChanged(Members.Shift); } catch (Exception __lsFirst) { _ = shift; shift = __lsPrevious; try { NotifyMemberChanged(Members.Shift); } catch (Exception __lsSecond) { throw new AggregateException("State transition failed and its rollback also failed.", __lsFirst, __lsSecond); } throw; }
        }

        private void __LS_Set_command(TextCommand candidate)
        {
            if (ReferenceEquals(command, candidate)) return;
            StateOwnership.ValidateTransition(command, candidate, this);
            var __lsPrevious = command;
            command = candidate;
            StateOwnership.Reconcile(__lsPrevious, command, this);
            try { ApplyCommandChange(__lsPrevious, command); } catch (Exception __lsFirst) { StateOwnership.Reconcile(command, __lsPrevious, this); var __lsFailed = command; command = __lsPrevious; try { ApplyCommandChange(__lsFailed, command); } catch (Exception __lsSecond) { throw new AggregateException("State transition failed and its rollback also failed.", __lsFirst, __lsSecond); } throw; }
        }

        void IStateOwnershipContainer.VisitOwnedState(IStateOwnershipVisitor visitor) => __LS_VisitOwnedStateCore(visitor);

        bool IStateMemberReplay.ReplayStateMember(IStateMemberReplay source, StateMember member)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (!member.IsValid) throw new ArgumentException("A generated member token is required.", nameof(member));
            return __LS_ReplayStateMemberCore(source, member);
        }

        [System.CodeDom.Compiler.GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        private void CaptureStateAfterDeserialize()
        {
            __LS_ValidateDeserializedStateCore();
            __LS_InitializeOwnedStateCore();
            __LS_BindStateCollectionsCore();
        }

        object IStateCopyable.CreateStateCopy(StateCopyContext context)
        {
            if (context == null) throw new ArgumentNullException(nameof(context));
            var clone = __LS_CreateStateCopyCore();
            if (clone != null && clone.GetType() == GetType()) { context.Register(this, clone); clone.__LS_CopyStateCore(this, context); }
            else clone = (TextShortcut)StateCopy.CopyByReflection(this, context);
            clone.__LS_FinishStateCopyCore();
            return clone;
        }

        void IStateCopyable.CopyStateFrom(object source, StateCopyContext context)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (context == null) throw new ArgumentNullException(nameof(context));
            if (source.GetType() != GetType()) throw new ArgumentException("A state replay requires a source of the same runtime type.", nameof(source));
            __LS_ReplayStateCore(source, context);
        }

        private TextShortcut __LS_CreateStateCopyCore() { return new TextShortcut(); }

        private void __LS_CopyStateCore(object source, StateCopyContext context)
        {
            var __lsSource = (TextShortcut)source;
            key = __lsSource.key;
            shift = __lsSource.shift;
            command = context.Copy(__lsSource.command);
        }

        private void __LS_ReplayStateCore(object source, StateCopyContext context)
        {
            var __lsSource = (TextShortcut)source;
            __LS_Set_key(__lsSource.key);
            __LS_Set_shift(__lsSource.shift);
            if (!context.TryReplay(command, __lsSource.command)) __LS_Set_command(context.Copy(__lsSource.command));
        }

        private void __LS_FinishStateCopyCore()
        {
            __LS_InitializeOwnedStateCore();
            __LS_BindStateCollectionsCore();
        }

        private void __LS_InitializeOwnedStateCore() { StateOwnership.Initialize(this); }

        private void __LS_VisitOwnedStateCore(IStateOwnershipVisitor visitor) { if (command != null) visitor.Visit(command); }

        private void __LS_BindStateCollectionsCore() { }

        private void __LS_ValidateDeserializedStateCore() { }

        private bool __LS_ReplayStateMemberCore(IStateMemberReplay source, StateMember member)
        {
            if (!(source is TextShortcut concrete)) return false;
            if (member == Members.Key) { __LS_Set_key(concrete.key); return true; }
            if (member == Members.Shift) { __LS_Set_shift(concrete.shift); return true; }
            if (member == Members.Command) { __LS_Set_command(concrete.command); return true; }
            return false;
        }
    }
}

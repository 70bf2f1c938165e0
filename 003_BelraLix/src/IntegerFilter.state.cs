using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace BelraLix
{
    public sealed partial class IntegerFilter : IStateOwnershipContainer, IStateMemberReplay, IStateAccessSource, IPropertySource, IStateCopyable
    {
        public static class Members
        {
            public static readonly StateMember AllowNegative = StateMember.Create<IntegerFilter>(1);
        }

        public static class StateAccess
        {
            public static readonly StateAccessor<IntegerFilter, bool> AllowNegative = new StateAccessor<IntegerFilter, bool>(Members.AllowNegative, "allowNegative", static __lsOwner => __lsOwner.allowNegative, static (__lsOwner, __lsValue) => __lsOwner.__LS_Set_allowNegative(__lsValue), static __lsOwner => __lsOwner.NotifyChanged(Members.AllowNegative), PropertyValueAdapters.Get<bool>());
            private static readonly StateAccessor[] __lsOwnAccess = new StateAccessor[] { AllowNegative };
            public static readonly StateAccessor[] All = __lsOwnAccess;
            private static readonly StateAccessor[] __lsOwnMarked = global::BelraLix.StateAccessors.None;
            public static readonly StateAccessor[] Marked = __lsOwnMarked;
        }

        StateAccessor[] IStateAccessSource.StateAccessors => StateAccess.All;
        StateAccessor[] IStateAccessSource.MarkedStateAccessors => StateAccess.Marked;

        public static class PropertyAccess
        {
            private static readonly IPropertyReader[] __lsOwnProperties = new IPropertyReader[] { StateAccess.AllowNegative };
            public static readonly IPropertyReader[] __LS_Table = __lsOwnProperties;
        }

        IPropertyReader[] IPropertySource.PropertyAccessors => PropertyAccess.__LS_Table;

        [EditorBrowsable(EditorBrowsableState.Never)]
        [StructLayout(LayoutKind.Sequential)]
        public struct __LS_ValueSnapshot
        {
            internal IntegerFilter value;
            internal bool state_allowNegative;
            public bool StateEquals(IntegerFilter current)
            {
                if (current == null)
                    return value == null;
                if (value == null)
                    return false;
                if (!ReferenceEquals(value, current))
                    return false;
                if (!ValueEquality<bool>.Same(state_allowNegative, current.allowNegative))
                    return false;
                return true;
            }

            public bool StateEquals(in __LS_ValueSnapshot current)
            {
                if ((value == null) != (current.value == null))
                    return false;
                if (value == null)
                    return true;
                if (!ReferenceEquals(value, current.value))
                    return false;
                if (!ValueEquality<bool>.Same(state_allowNegative, current.state_allowNegative))
                    return false;
                return true;
            }

            public IntegerFilter Restore()
            {
                if (value == null)
                    return null;
                value.__LS_RestoreValueSnapshot(in this);
                value.__LS_BindStateCollectionsCore();
                return value;
            }

            public void CopyFrom(in __LS_ValueSnapshot source)
            {
                if (source.value == null)
                {
                    this = default;
                    return;
                }
                value = source.value;
                state_allowNegative = source.state_allowNegative;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public readonly struct __LS_ValueSnapshotStrategy : IStateCollectionElementSnapshot<IntegerFilter, __LS_ValueSnapshot>
        {
            public void Capture(IntegerFilter value, ref __LS_ValueSnapshot snapshot)
            {
                if (value == null)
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

            public bool StateEquals(IntegerFilter value, in __LS_ValueSnapshot snapshot)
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

            public IntegerFilter Restore(in __LS_ValueSnapshot snapshot)
            {
                return snapshot.Restore();
            }

            public IntegerFilter SnapshotValue(in __LS_ValueSnapshot snapshot)
            {
                return snapshot.value;
            }

            public bool ValuesEqual(IntegerFilter previous, IntegerFilter current)
            {
                return __LS_ValueEquals(previous, current);
            }

            void IStateCollectionElementSnapshot<IntegerFilter, __LS_ValueSnapshot>.CopySnapshot(in __LS_ValueSnapshot source, ref __LS_ValueSnapshot destination)
                => CopySnapshot(in source, ref destination);

            bool IStateCollectionElementSnapshot<IntegerFilter, __LS_ValueSnapshot>.StateEquals(IntegerFilter value, in __LS_ValueSnapshot snapshot)
                => StateEquals(value, in snapshot);

            bool IStateCollectionElementSnapshot<IntegerFilter, __LS_ValueSnapshot>.SnapshotEquals(in __LS_ValueSnapshot previous, in __LS_ValueSnapshot current)
                => SnapshotEquals(in previous, in current);

            bool IStateCollectionElementSnapshot<IntegerFilter, __LS_ValueSnapshot>.SnapshotValuesEqual(in __LS_ValueSnapshot previous, in __LS_ValueSnapshot current)
                => SnapshotValuesEqual(in previous, in current);

            IntegerFilter IStateCollectionElementSnapshot<IntegerFilter, __LS_ValueSnapshot>.Restore(in __LS_ValueSnapshot snapshot)
                => Restore(in snapshot);

            IntegerFilter IStateCollectionElementSnapshot<IntegerFilter, __LS_ValueSnapshot>.SnapshotValue(in __LS_ValueSnapshot snapshot)
                => SnapshotValue(in snapshot);
        }

        internal void __LS_CaptureValueSnapshot(ref __LS_ValueSnapshot snapshot)
        {
            snapshot.value = this;
            snapshot.state_allowNegative = allowNegative;
        }

        internal void __LS_RestoreValueSnapshot(in __LS_ValueSnapshot snapshot)
        {
            allowNegative = snapshot.state_allowNegative;
        }

        internal static bool __LS_ValueEquals(IntegerFilter previous, IntegerFilter current)
        {
            return ReferenceEquals(previous, current);
        }

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public bool AllowNegative
        {
            get => allowNegative;
            set => __LS_Set_allowNegative(value);
        }

        private void __LS_Set_allowNegative(bool candidate)
        {
            if (ValueEquality<bool>.Same(allowNegative, candidate))
            {
                allowNegative = candidate;
                return;
            }

            bool committed = allowNegative;
            allowNegative = candidate;
            try
            {
                NotifyChanged(Members.AllowNegative);
            }
            catch (System.Exception exception)
            {
                _ = allowNegative;
                allowNegative = committed;
                try
                {
                    NotifyChanged(Members.AllowNegative);
                }
                catch (System.Exception rollbackException)
                {
                    throw new System.AggregateException("State transition failed and its rollback also failed.", exception, rollbackException);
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
            if (source is IntegerFilter casted)
            {
                if (member == Members.AllowNegative)
                {
                    __LS_Set_allowNegative(casted.allowNegative);
                    return true;
                }
            }
            return false;
        }

        void IStateOwnershipContainer.VisitOwnedState(IStateOwnershipVisitor visitor)
            => __LS_VisitOwnedStateCore(visitor);

        bool IStateMemberReplay.ReplayStateMember(IStateMemberReplay source, StateMember member)
        {
            if (source == null)
                throw new System.ArgumentNullException(nameof(source));
            if (!member.IsValid)
                throw new System.ArgumentException("A generated member token is required.", nameof(member));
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
            if (context == null)
                throw new System.ArgumentNullException(nameof(context));
            var copy = __LS_CreateStateCopyCore();
            if (copy != null && copy.GetType() == GetType())
            {
                context.Register(this, copy);
                copy.__LS_CopyStateCore(this, context);
            }
            else
            {
                copy = (IntegerFilter)StateCopy.CopyByReflection(this, context);
            }
            copy.__LS_FinishStateCopyCore();
            return copy;
        }

        void IStateCopyable.CopyStateFrom(object source, StateCopyContext context)
        {
            if (source == null)
                throw new System.ArgumentNullException(nameof(source));
            if (context == null)
                throw new System.ArgumentNullException(nameof(context));
            if (source.GetType() != GetType())
                throw new System.ArgumentException("A state replay requires a source of the same runtime type.", nameof(source));
            __LS_ReplayStateCore(source, context);
        }

        private IntegerFilter __LS_CreateStateCopyCore()
        {
            return new IntegerFilter();
        }

        private void __LS_CopyStateCore(object source, StateCopyContext context)
        {
            var casted = (IntegerFilter)source;
            allowNegative = casted.allowNegative;
        }

        private void __LS_ReplayStateCore(object source, StateCopyContext context)
        {
            var casted = (IntegerFilter)source;
            __LS_Set_allowNegative(casted.allowNegative);
        }

        private void __LS_FinishStateCopyCore()
        {
            __LS_InitializeOwnedStateCore();
            __LS_BindStateCollectionsCore();
        }
    }
}

// Generated half of RevealHandler, written in the form BelraLix.StateCodeGen gives a state base class.
#pragma warning disable
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;

namespace BelraLix
{
    public abstract partial class RevealHandler : IStateOwnershipContainer, IStateMemberReplay, IStateAccessSource, IPropertySource, IStateCopyable
    {
        public static class StateAccess
        {
            public static readonly StateAccessor[] All = StateAccessors.None;
            public static readonly StateAccessor[] Marked = StateAccessors.None;
        }

        public static class PropertyAccess
        {
            public static readonly IPropertyReader[] __LS_Table = Array.Empty<IPropertyReader>();
        }

        StateAccessor[] IStateAccessSource.StateAccessors => StateAccess.All;

        StateAccessor[] IStateAccessSource.MarkedStateAccessors => StateAccess.Marked;

        IPropertyReader[] IPropertySource.PropertyAccessors => PropertyAccess.__LS_Table;

        [EditorBrowsable(EditorBrowsableState.Never)]
        public struct __LS_ValueSnapshot
        {
            internal RevealHandler value;

            public bool StateEquals(RevealHandler current) => ReferenceEquals(value, current);

            public bool StateEquals(in __LS_ValueSnapshot current) => ReferenceEquals(value, current.value);

            public void CopyFrom(in __LS_ValueSnapshot source) => value = source.value;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        protected internal void __LS_CaptureValueSnapshot(ref __LS_ValueSnapshot snapshot) => snapshot.value = this;

        [EditorBrowsable(EditorBrowsableState.Never)]
        protected internal void __LS_RestoreValueSnapshot(in __LS_ValueSnapshot snapshot) { }

        protected virtual void __LS_InitializeOwnedStateCore() => StateOwnership.Initialize(this);

        protected virtual void __LS_VisitOwnedStateCore(IStateOwnershipVisitor visitor) { }

        protected virtual void __LS_BindStateCollectionsCore() { }

        protected virtual void __LS_ValidateDeserializedStateCore() { }

        protected virtual bool __LS_ReplayStateMemberCore(IStateMemberReplay source, StateMember member) => false;

        void IStateOwnershipContainer.VisitOwnedState(IStateOwnershipVisitor visitor) => __LS_VisitOwnedStateCore(visitor);

        bool IStateMemberReplay.ReplayStateMember(IStateMemberReplay source, StateMember member)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (!member.IsValid) throw new ArgumentException("A generated member token is required.", nameof(member));
            return __LS_ReplayStateMemberCore(source, member);
        }

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        protected void CaptureStateAfterDeserialize()
        {
            __LS_ValidateDeserializedStateCore();
            __LS_InitializeOwnedStateCore();
            __LS_BindStateCollectionsCore();
        }

        object IStateCopyable.CreateStateCopy(StateCopyContext context)
        {
            if (context == null) throw new ArgumentNullException(nameof(context));
            RevealHandler copy = __LS_CreateStateCopyCore();
            if (copy != null && copy.GetType() == GetType())
            {
                context.Register(this, copy);
                copy.__LS_CopyStateCore(this, context);
            }
            else copy = (RevealHandler)StateCopy.CopyByReflection(this, context);
            copy.__LS_FinishStateCopyCore();
            return copy;
        }

        void IStateCopyable.CopyStateFrom(object source, StateCopyContext context)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (context == null) throw new ArgumentNullException(nameof(context));
            if (source.GetType() != GetType()) throw new ArgumentException("A state replay requires a source of the same runtime type.", nameof(source));
            __LS_ReplayStateCore(source, context);
        }

        /// <summary>An abstract handler has no instance of its own; a null result copies by reflection.</summary>
        protected virtual RevealHandler __LS_CreateStateCopyCore() => null;

        protected virtual void __LS_CopyStateCore(object source, StateCopyContext context) { }

        protected virtual void __LS_ReplayStateCore(object source, StateCopyContext context) { }

        protected virtual void __LS_FinishStateCopyCore()
        {
            __LS_InitializeOwnedStateCore();
            __LS_BindStateCollectionsCore();
        }
    }
}
#pragma warning restore

// Copy of __Value_BelraLix_002eStateNodeId from UniText.Runtime.BelraLix.Generated.cs, which is not in the build yet: drop this file when that one comes in.
using System;
using System.CodeDom.Compiler;
using BelraLix;
using UnityEngine;

namespace BelraLix.GeneratedPropertyValues
{
    [Serializable]
    #pragma warning disable CS0618
    internal sealed class __Value_BelraLix_002eStateNodeId : PropertyValue<StateNodeId>, IStateOwnershipContainer, IStateMemberReplay, IStateCopyable
    {
        public static readonly PropertyValueAdapter<StateNodeId> Adapter = PropertyValueAdapters.Define(
            (StateNodeId value) => new __Value_BelraLix_002eStateNodeId { Value = value });

        public static class Members
        {
            public static readonly StateMember Value = StateMember.Create<__Value_BelraLix_002eStateNodeId>(1);
        }
        [SerializeField]
        [StateField]
        private StateNodeId value;
        public override StateNodeId Value
        {
            get { return this.value; }
            set { this.SetValueState(value); }
        }
        private void SetValueState(StateNodeId candidate)
        {
            this.__LS_Set_value(candidate);
        }
        private void __LS_Set_value(StateNodeId candidate)
        {
            if (ValueEquality<StateNodeId>.Same(value, candidate)) { value = candidate; return; }
            var __previous = value;
            value = candidate;
            try { this.PublishStateChange(__Value_BelraLix_002eStateNodeId.Members.Value); }
            catch (Exception exception)
            {
                _ = this.value;
                value = __previous;
                try { this.PublishStateChange(__Value_BelraLix_002eStateNodeId.Members.Value); }
                catch (Exception rollbackException) { throw new AggregateException("State transition failed and its rollback also failed.", exception, rollbackException); }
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
            var __typed = source as __Value_BelraLix_002eStateNodeId;
            if (__typed is not null && member == __Value_BelraLix_002eStateNodeId.Members.Value)
            {
                this.__LS_Set_value(__typed.value);
                return true;
            }
            return false;
        }
        void IStateOwnershipContainer.VisitOwnedState(IStateOwnershipVisitor visitor) { this.__LS_VisitOwnedStateCore(visitor); }
        bool IStateMemberReplay.ReplayStateMember(IStateMemberReplay source, StateMember member) 
        {
            if (source is null) throw new ArgumentNullException(nameof(source));
            if (!member.IsValid) throw new ArgumentException("A generated member token is required.", nameof(member));
            return this.__LS_ReplayStateMemberCore(source, member);
        }

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        private void CaptureStateAfterDeserialize()
        {
            this.__LS_ValidateDeserializedStateCore();
            this.__LS_InitializeOwnedStateCore();
            this.__LS_BindStateCollectionsCore();
            
        }
        object IStateCopyable.CreateStateCopy(StateCopyContext context)
        {
            if (context is null) throw new ArgumentNullException(nameof(context));
            var copy = this.__LS_CreateStateCopyCore();
            if (copy is not null && copy.GetType() == this.GetType())
            {
                context.Register(this, copy);
                copy.__LS_CopyStateCore(this, context);
            }
            else copy = (__Value_BelraLix_002eStateNodeId)StateCopy.CopyByReflection(this, context);
            copy.__LS_FinishStateCopyCore();
            return copy;
        }

        void IStateCopyable.CopyStateFrom(object source, StateCopyContext context)
        {
            if (source is null) throw new ArgumentNullException(nameof(source));
            if (context is null) throw new ArgumentNullException(nameof(context));
            if (source.GetType() != this.GetType()) throw new ArgumentException("A state replay requires a source of the same runtime type.", nameof(source));
            this.__LS_ReplayStateCore(source, context);
        }

        private __Value_BelraLix_002eStateNodeId __LS_CreateStateCopyCore() { return new __Value_BelraLix_002eStateNodeId(); }

        private void __LS_CopyStateCore(object source, StateCopyContext context)
        {
            var __typed = (__Value_BelraLix_002eStateNodeId)source;
            value = __typed.value;
        }

        private void __LS_ReplayStateCore(object source, StateCopyContext context)
        {
            var __typed = (__Value_BelraLix_002eStateNodeId)source;
            this.__LS_Set_value(__typed.value);
        }

        private void __LS_FinishStateCopyCore()
        {
            this.__LS_InitializeOwnedStateCore();
            this.__LS_BindStateCollectionsCore();
        }
    }
}

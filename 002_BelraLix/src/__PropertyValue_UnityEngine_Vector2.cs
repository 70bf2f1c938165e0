using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Security;
using UnityEngine;
using UnityEngine.Scripting;

namespace BelraLix
{
    [System.Serializable]
    internal sealed class __PropertyValue_UnityEngine_Vector2 : PropertyValue<UnityEngine.Vector2>, IStateOwnershipContainer, IStateMemberReplay, IStateCopyable
    {
        [UnityEngine.SerializeField]
        [StateField]
        private UnityEngine.Vector2 value;
        public override UnityEngine.Vector2 Value { get => value; set => SetValueState(value); }

        private void SetValueState(UnityEngine.Vector2 candidate) => __LS_Set_value(candidate);

        private void __LS_Set_value(UnityEngine.Vector2 candidate)
        {
            if (ValueEquality<UnityEngine.Vector2>.Same(value, candidate)) { value = candidate; return; }
            var previous = value;
            value = candidate;
            try { PublishStateChange(__PropertyValue_UnityEngine_Vector2.Members.Value); }
            catch (Exception exception) { value = previous; try { PublishStateChange(__PropertyValue_UnityEngine_Vector2.Members.Value); } catch (Exception rollbackFailure) { throw new AggregateException("State transition failed and its rollback also failed.", exception, rollbackFailure); } throw; }
        }

        private void __LS_InitializeOwnedStateCore()  { StateOwnership.Initialize(this); }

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
            if (source as __PropertyValue_UnityEngine_Vector2 is { } typedSource && member == __PropertyValue_UnityEngine_Vector2.Members.Value) { __LS_Set_value(typedSource.value); return true; }
            return false;
        }

        void IStateOwnershipContainer.VisitOwnedState(IStateOwnershipVisitor visitor) => __LS_VisitOwnedStateCore(visitor);
        bool IStateMemberReplay.ReplayStateMember(IStateMemberReplay source, StateMember member)
        {
            if (source is null) throw new ArgumentNullException(nameof(source));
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
            if (context is null) throw new ArgumentNullException(nameof(context));
            var clone = __LS_CreateStateCopyCore();
            if (clone is not null && clone.GetType() == GetType()) { context.Register(this, clone); clone.__LS_CopyStateCore(this, context); }
            else clone = (__PropertyValue_UnityEngine_Vector2)StateCopy.CopyByReflection(this, context);
            clone.__LS_FinishStateCopyCore();
            return clone;
        }

        void IStateCopyable.CopyStateFrom(object source, StateCopyContext context)
        {
            if (source is null) throw new ArgumentNullException(nameof(source));
            if (context is null) throw new ArgumentNullException(nameof(context));
            if (source.GetType() != GetType()) throw new ArgumentException("A state replay requires a source of the same runtime type.", nameof(source));
            __LS_ReplayStateCore(source, context);
        }

        private __PropertyValue_UnityEngine_Vector2 __LS_CreateStateCopyCore() => new();
        private void __LS_CopyStateCore(object source, StateCopyContext context)
        {
            var state = (__PropertyValue_UnityEngine_Vector2)source;
            value = state.value;
        }
        private void __LS_ReplayStateCore(object source, StateCopyContext context)
        {
            var state = (__PropertyValue_UnityEngine_Vector2)source;
            __LS_Set_value(state.value);
        }
        private void __LS_FinishStateCopyCore()
        {
            __LS_InitializeOwnedStateCore();
            __LS_BindStateCollectionsCore();
        }
        public static class Members
        {
            public static readonly StateMember Value = StateMember.Create<__PropertyValue_UnityEngine_Vector2>(1);
        }
    }
}
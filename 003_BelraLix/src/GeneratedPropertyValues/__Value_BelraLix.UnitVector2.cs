using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Scripting;
using UnityEngine.Scripting.APIUpdating;

namespace BelraLix.GeneratedPropertyValues {
    [Serializable]
    internal sealed class __Value_BelraLix_002eUnitVector2 : global::BelraLix.PropertyValue<global::BelraLix.UnitVector2>, global::BelraLix.IStateOwnershipContainer, global::BelraLix.IStateMemberReplay, global::BelraLix.IStateCopyable {
        [SerializeField]
        [global::BelraLix.StateField]
        private global::BelraLix.UnitVector2 value;

        /// <inheritdoc cref="global::BelraLix.PropertyValue{T}.Value"/>
        public override global::BelraLix.UnitVector2 Value { get => value; set => SetValueState(value); }
        private void SetValueState(global::BelraLix.UnitVector2 candidate) => __LS_Set_value(candidate);

        private void __LS_Set_value(global::BelraLix.UnitVector2 candidate) {
            if (global::BelraLix.ValueEquality<global::BelraLix.UnitVector2>.Same(this.value, candidate)) {
                this.value = candidate;
                return;
            }
            var __ls_oldValue = this.value;
            this.value = candidate;
            try {
                PublishStateChange(Members.Value);
            } catch (Exception ex) {
                _ = this.value;
                this.value = __ls_oldValue;
                try {
                    PublishStateChange(Members.Value);
                } catch (Exception rollbackException) {
                    throw new AggregateException("State transition failed and its rollback also failed.", ex, rollbackException);
                }
                throw;
            }
        }

        private void __LS_InitializeOwnedStateCore() {
            global::BelraLix.StateOwnership.Initialize(this);
        }

        private void __LS_VisitOwnedStateCore(global::BelraLix.IStateOwnershipVisitor visitor) {
        }

        private void __LS_BindStateCollectionsCore() {
        }

        private void __LS_ValidateDeserializedStateCore() {
        }

        private bool __LS_ReplayStateMemberCore(global::BelraLix.IStateMemberReplay source, global::BelraLix.StateMember member) {
            if (source is __Value_BelraLix_002eUnitVector2 typedSource && member == Members.Value) {
                __LS_Set_value(typedSource.value);
                return true;
            }
            return false;
        }

        void global::BelraLix.IStateOwnershipContainer.VisitOwnedState(global::BelraLix.IStateOwnershipVisitor visitor) {
            __LS_VisitOwnedStateCore(visitor);
        }

        bool global::BelraLix.IStateMemberReplay.ReplayStateMember(global::BelraLix.IStateMemberReplay source, global::BelraLix.StateMember member) {
            if (source is null) {
                throw new ArgumentNullException(nameof(source));
            }
            if (!member.IsValid) {
                throw new ArgumentException("A generated member token is required.", nameof(member));
            }

            return __LS_ReplayStateMemberCore(source, member);
        }

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        private void CaptureStateAfterDeserialize() {
            __LS_ValidateDeserializedStateCore();
            __LS_InitializeOwnedStateCore();
            __LS_BindStateCollectionsCore();
        }

        object global::BelraLix.IStateCopyable.CreateStateCopy(global::BelraLix.StateCopyContext context) {
            if (context is null) {
                throw new ArgumentNullException(nameof(context));
            }

            var copy = __LS_CreateStateCopyCore();
            if (copy is not null && copy.GetType() == GetType()) {
                context.Register(this, copy);
                copy.__LS_CopyStateCore(this, context);
            }
            else {
                copy = (__Value_BelraLix_002eUnitVector2)global::BelraLix.StateCopy.CopyByReflection(this, context);
            }
            copy.__LS_FinishStateCopyCore();
            return copy;
        }

        void global::BelraLix.IStateCopyable.CopyStateFrom(object source, global::BelraLix.StateCopyContext context) {
            if (source is null) {
                throw new ArgumentNullException(nameof(source));
            }
            if (context is null) {
                throw new ArgumentNullException(nameof(context));
            }
            if (source.GetType() != GetType()) {
                throw new ArgumentException("A state replay requires a source of the same runtime type.", nameof(source));
            }

            __LS_ReplayStateCore(source, context);
        }

        private __Value_BelraLix_002eUnitVector2 __LS_CreateStateCopyCore() => new();

        private void __LS_CopyStateCore(object source, global::BelraLix.StateCopyContext context) {
            var state = (__Value_BelraLix_002eUnitVector2)source;
            value = state.value;
        }

        private void __LS_ReplayStateCore(object source, global::BelraLix.StateCopyContext context) {
            var state = (__Value_BelraLix_002eUnitVector2)source;
            __LS_Set_value(state.value);
        }

        private void __LS_FinishStateCopyCore() {
            __LS_InitializeOwnedStateCore();
            __LS_BindStateCollectionsCore();
        }

        public static readonly global::BelraLix.PropertyValueAdapter<global::BelraLix.UnitVector2> Adapter =
            global::BelraLix.PropertyValueAdapters.Define<global::BelraLix.UnitVector2>(static value => new __Value_BelraLix_002eUnitVector2 { Value = value });

        public static class Members {
            public static readonly global::BelraLix.StateMember Value = global::BelraLix.StateMember.Create<__Value_BelraLix_002eUnitVector2>(1);
        }
    }
}

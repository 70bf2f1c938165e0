using System;
using UnityEngine;

namespace BelraLix.GeneratedPropertyValues
{
    [Serializable]
    internal sealed class __Value_BelraLix_002eEase : PropertyValue<Ease>, IStateOwnershipContainer, IStateMemberReplay, IStateCopyable
    {
        [SerializeField]
        [StateField]
        private Ease value;

        public static readonly PropertyValueAdapter<Ease> Adapter =
            PropertyValueAdapters.Define<Ease>(static value => new __Value_BelraLix_002eEase { Value = value });

        public static class Members
        {
            public static readonly StateMember Value = StateMember.Create<__Value_BelraLix_002eEase>((ushort)1);
        }

        public override Ease Value
        {
            get => value;
            set => SetValueState(value);
        }

        private void SetValueState(Ease candidate)
        {
            __LS_Set_value(candidate);
        }

        private void __LS_Set_value(Ease candidate)
        {
            if (candidate.StateEquals(ref value))
            {
                value = candidate;
                return;
            }
            var oldValue = value.CaptureStateSnapshot();
            value = candidate;
            try
            {
                PublishStateChange(Members.Value);
            }
            catch (Exception exception)
            {
                value.CaptureStateSnapshot();
                value = oldValue;
                try
                {
                    PublishStateChange(Members.Value);
                }
                catch (Exception rollbackException)
                {
                    throw new AggregateException("State transition failed and its rollback also failed.", exception, rollbackException);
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
            var replaySource = source as __Value_BelraLix_002eEase;
            if (replaySource != null && member == Members.Value)
            {
                __LS_Set_value(replaySource.value.CaptureStateSnapshot());
                return true;
            }
            return false;
        }

        void IStateOwnershipContainer.VisitOwnedState(IStateOwnershipVisitor visitor)
        {
            __LS_VisitOwnedStateCore(visitor);
        }

        bool IStateMemberReplay.ReplayStateMember(IStateMemberReplay source, StateMember member)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }
            if (!member.IsValid)
            {
                throw new ArgumentException("A generated member token is required.", nameof(member));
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
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }
            var result = __LS_CreateStateCopyCore();
            if (result?.GetType() == GetType())
            {
                context.Register(this, result);
                result.__LS_CopyStateCore(this, context);
            }
            else
            {
                result = (__Value_BelraLix_002eEase)StateCopy.CopyByReflection(this, context);
            }
            result.__LS_FinishStateCopyCore();
            return result;
        }

        void IStateCopyable.CopyStateFrom(object source, StateCopyContext context)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }
            if (source.GetType() != GetType())
            {
                throw new ArgumentException("A state replay requires a source of the same runtime type.", nameof(source));
            }
            __LS_ReplayStateCore(source, context);
        }

        private __Value_BelraLix_002eEase __LS_CreateStateCopyCore()
        {
            return new __Value_BelraLix_002eEase();
        }

        private void __LS_CopyStateCore(object source, StateCopyContext context)
        {
            var sourceValue = (__Value_BelraLix_002eEase)source;
            value = sourceValue.value.CaptureStateSnapshot();
        }

        private void __LS_ReplayStateCore(object source, StateCopyContext context)
        {
            var sourceValue = (__Value_BelraLix_002eEase)source;
            __LS_Set_value(sourceValue.value.CaptureStateSnapshot());
        }

        private void __LS_FinishStateCopyCore()
        {
            __LS_InitializeOwnedStateCore();
            __LS_BindStateCollectionsCore();
        }
    }
}

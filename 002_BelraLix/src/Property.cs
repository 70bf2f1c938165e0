using System;
using System.CodeDom.Compiler;
using UnityEngine;
namespace BelraLix
{
    [Serializable]
    internal sealed class __PropertyValue_float : PropertyValue<float>, IStateOwnershipContainer, IStateMemberReplay, IStateCopyable
    {
        [SerializeField, StateField] float value;

        public override float Value
        {
            get => value;
            set => SetValueState(value);
        }

        private void SetValueState(float candidate) => __LS_Set_value(candidate);

        private void __LS_Set_value(float candidate)
        {
            if (value.Equals(candidate))
            {
                value = candidate;
                return;
            }

            var previous = value;
            value = candidate;
            try
            {
                PublishStateChange(Members.Value);
            }
            catch (Exception publishError)
            {
                value = previous;
                try
                {
                    PublishStateChange(Members.Value);
                }
                catch (Exception rollbackError)
                {
                    throw new AggregateException("State transition failed and its rollback also failed.", publishError, rollbackError);
                }
                throw;
            }
        }

        private void __LS_InitializeOwnedStateCore() => StateOwnership.Initialize(this);

        private void __LS_VisitOwnedStateCore(IStateOwnershipVisitor visitor) { }

        private void __LS_BindStateCollectionsCore() { }

        private void __LS_ValidateDeserializedStateCore() { }

        private bool __LS_ReplayStateMemberCore(IStateMemberReplay source, StateMember member)
        {
            if (source is __PropertyValue_float other && member == Members.Value)
            {
                __LS_Set_value(other.value);
                return true;
            }
            return false;
        }

        void IStateOwnershipContainer.VisitOwnedState(IStateOwnershipVisitor visitor) => __LS_VisitOwnedStateCore(visitor);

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
            {
                throw new ArgumentNullException(nameof(context));
            }

            var copy = __LS_CreateStateCopyCore();
            if (copy != null && copy.GetType() == GetType())
            {
                context.Register(this, copy);
                copy.__LS_CopyStateCore(this, context);
            }
            else
            {
                copy = (__PropertyValue_float)StateCopy.CopyByReflection(this, context);
            }
            copy.__LS_FinishStateCopyCore();
            return copy;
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

        private __PropertyValue_float __LS_CreateStateCopyCore() => new __PropertyValue_float();

        private void __LS_CopyStateCore(object source, StateCopyContext context)
        {
            var other = (__PropertyValue_float)source;
            value = other.value;
        }

        private void __LS_ReplayStateCore(object source, StateCopyContext context)
        {
            var other = (__PropertyValue_float)source;
            __LS_Set_value(other.value);
        }

        private void __LS_FinishStateCopyCore()
        {
            __LS_InitializeOwnedStateCore();
            __LS_BindStateCollectionsCore();
        }

        public static class Members
        {
            public static readonly StateMember Value = StateMember.Create<__PropertyValue_float>(1);
        }
    }
    [Serializable]
    internal sealed class __PropertyValue_double : PropertyValue<double>, IStateOwnershipContainer, IStateMemberReplay, IStateCopyable
    {
        [SerializeField, StateField] double value;

        public override double Value
        {
            get => value;
            set => SetValueState(value);
        }

        private void SetValueState(double candidate) => __LS_Set_value(candidate);

        private void __LS_Set_value(double candidate)
        {
            if (value.Equals(candidate))
            {
                value = candidate;
                return;
            }

            var previous = value;
            value = candidate;
            try
            {
                PublishStateChange(Members.Value);
            }
            catch (Exception publishError)
            {
                value = previous;
                try
                {
                    PublishStateChange(Members.Value);
                }
                catch (Exception rollbackError)
                {
                    throw new AggregateException("State transition failed and its rollback also failed.", publishError, rollbackError);
                }
                throw;
            }
        }

        private void __LS_InitializeOwnedStateCore() => StateOwnership.Initialize(this);

        private void __LS_VisitOwnedStateCore(IStateOwnershipVisitor visitor) { }

        private void __LS_BindStateCollectionsCore() { }

        private void __LS_ValidateDeserializedStateCore() { }

        private bool __LS_ReplayStateMemberCore(IStateMemberReplay source, StateMember member)
        {
            if (source is __PropertyValue_double other && member == Members.Value)
            {
                __LS_Set_value(other.value);
                return true;
            }
            return false;
        }

        void IStateOwnershipContainer.VisitOwnedState(IStateOwnershipVisitor visitor) => __LS_VisitOwnedStateCore(visitor);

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
            {
                throw new ArgumentNullException(nameof(context));
            }

            var copy = __LS_CreateStateCopyCore();
            if (copy != null && copy.GetType() == GetType())
            {
                context.Register(this, copy);
                copy.__LS_CopyStateCore(this, context);
            }
            else
            {
                copy = (__PropertyValue_double)StateCopy.CopyByReflection(this, context);
            }
            copy.__LS_FinishStateCopyCore();
            return copy;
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

        private __PropertyValue_double __LS_CreateStateCopyCore() => new __PropertyValue_double();

        private void __LS_CopyStateCore(object source, StateCopyContext context)
        {
            var other = (__PropertyValue_double)source;
            value = other.value;
        }

        private void __LS_ReplayStateCore(object source, StateCopyContext context)
        {
            var other = (__PropertyValue_double)source;
            __LS_Set_value(other.value);
        }

        private void __LS_FinishStateCopyCore()
        {
            __LS_InitializeOwnedStateCore();
            __LS_BindStateCollectionsCore();
        }

        public static class Members
        {
            public static readonly StateMember Value = StateMember.Create<__PropertyValue_double>(1);
        }
    }
    [Serializable]
    internal sealed class __PropertyValue_int : PropertyValue<int>, IStateOwnershipContainer, IStateMemberReplay, IStateCopyable
    {
        [SerializeField, StateField] int value;

        public override int Value
        {
            get => value;
            set => SetValueState(value);
        }

        private void SetValueState(int candidate) => __LS_Set_value(candidate);

        private void __LS_Set_value(int candidate)
        {
            if (ValueEquality<int>.Same(value, candidate))
            {
                value = candidate;
                return;
            }

            var previous = value;
            value = candidate;
            try
            {
                PublishStateChange(Members.Value);
            }
            catch (Exception publishError)
            {
                value = previous;
                try
                {
                    PublishStateChange(Members.Value);
                }
                catch (Exception rollbackError)
                {
                    throw new AggregateException("State transition failed and its rollback also failed.", publishError, rollbackError);
                }
                throw;
            }
        }

        private void __LS_InitializeOwnedStateCore() => StateOwnership.Initialize(this);

        private void __LS_VisitOwnedStateCore(IStateOwnershipVisitor visitor) { }

        private void __LS_BindStateCollectionsCore() { }

        private void __LS_ValidateDeserializedStateCore() { }

        private bool __LS_ReplayStateMemberCore(IStateMemberReplay source, StateMember member)
        {
            if (source is __PropertyValue_int other && member == Members.Value)
            {
                __LS_Set_value(other.value);
                return true;
            }
            return false;
        }

        void IStateOwnershipContainer.VisitOwnedState(IStateOwnershipVisitor visitor) => __LS_VisitOwnedStateCore(visitor);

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
            {
                throw new ArgumentNullException(nameof(context));
            }

            var copy = __LS_CreateStateCopyCore();
            if (copy != null && copy.GetType() == GetType())
            {
                context.Register(this, copy);
                copy.__LS_CopyStateCore(this, context);
            }
            else
            {
                copy = (__PropertyValue_int)StateCopy.CopyByReflection(this, context);
            }
            copy.__LS_FinishStateCopyCore();
            return copy;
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

        private __PropertyValue_int __LS_CreateStateCopyCore() => new __PropertyValue_int();

        private void __LS_CopyStateCore(object source, StateCopyContext context)
        {
            var other = (__PropertyValue_int)source;
            value = other.value;
        }

        private void __LS_ReplayStateCore(object source, StateCopyContext context)
        {
            var other = (__PropertyValue_int)source;
            __LS_Set_value(other.value);
        }

        private void __LS_FinishStateCopyCore()
        {
            __LS_InitializeOwnedStateCore();
            __LS_BindStateCollectionsCore();
        }

        public static class Members
        {
            public static readonly StateMember Value = StateMember.Create<__PropertyValue_int>(1);
        }
    }
}

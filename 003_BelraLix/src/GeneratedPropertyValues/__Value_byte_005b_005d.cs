#pragma warning disable LSCG0013
using System;
using System.CodeDom.Compiler;
using BelraLix;

namespace BelraLix.GeneratedPropertyValues
{
    [System.Serializable]
    internal sealed class __Value_byte_005b_005d : global::BelraLix.PropertyValue<byte[]>, global::BelraLix.IStateOwnershipContainer, global::BelraLix.IStateMemberReplay, global::BelraLix.IStateCopyable
    {
        public static readonly global::BelraLix.PropertyValueAdapter<byte[]> Adapter = global::BelraLix.PropertyValueAdapters.Define<byte[]>(static value => new __Value_byte_005b_005d { Value = value });
    
        [UnityEngine.SerializeField]
        [global::BelraLix.StateField]
        byte[] value;

        public static class Members
        {
            public static readonly global::BelraLix.StateMember Value = global::BelraLix.StateMember.Create<__Value_byte_005b_005d>((ushort)1);
        }


        /// <summary>Gets or sets the live value of this PropertyValue.</summary>
        public override byte[] Value { get => value; set => SetValueState(value); }

        /// <summary>Applies the validated state of the Value property.</summary>
        private void SetValueState(byte[] candidate)
        {
            __LS_Set_value(candidate);
        }

        /// <summary>Applies the validated state of the value field.</summary>
        private void __LS_Set_value(byte[] candidate)
        {
            if (value == candidate)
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
            catch (global::System.Exception rethrow)
            {
                _ = value;
                value = previous;
                try
                {
                    PublishStateChange(Members.Value);
                }
                catch (global::System.Exception error)
                {
                    throw new global::System.AggregateException("State transition failed and its rollback also failed.", rethrow, error);
                }
                throw;
            }
        }

        /// <summary>Initializes the generated state core of this class.</summary>
        private void __LS_InitializeOwnedStateCore()
        {
            global::BelraLix.StateOwnership.Initialize(this);
        }

        /// <summary>Visits the generated state core of this class.</summary>
        private void __LS_VisitOwnedStateCore(global::BelraLix.IStateOwnershipVisitor visitor)
        {
        }

        private void __LS_BindStateCollectionsCore()
        {
        }

        private void __LS_ValidateDeserializedStateCore()
        {
        }

        private bool __LS_ReplayStateMemberCore(global::BelraLix.IStateMemberReplay source, global::BelraLix.StateMember member)
        {
            return false;
        }

        bool global::BelraLix.IStateMemberReplay.ReplayStateMember(global::BelraLix.IStateMemberReplay source, global::BelraLix.StateMember member)
        {
            if (source is null)
            {
                throw new global::System.ArgumentNullException(nameof(source));
            }
            if (!member.IsValid)
            {
                throw new global::System.ArgumentException("A generated member token is required.", nameof(member));
            }
            return __LS_ReplayStateMemberCore(source, member);
        }

        void global::BelraLix.IStateOwnershipContainer.VisitOwnedState(global::BelraLix.IStateOwnershipVisitor visitor)
        {
            __LS_VisitOwnedStateCore(visitor);
        }

        /// <summary>Captures deserialized state after Unity publishes every serialized field.</summary>
        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        private void CaptureStateAfterDeserialize()
        {
            __LS_ValidateDeserializedStateCore();
            __LS_InitializeOwnedStateCore();
            __LS_BindStateCollectionsCore();
        }

        object global::BelraLix.IStateCopyable.CreateStateCopy(global::BelraLix.StateCopyContext context)
        {
            if (context is null)
            {
                throw new global::System.ArgumentNullException(nameof(context));
            }
            var copy = __LS_CreateStateCopyCore();
            if (copy is not null && copy.GetType() == GetType())
            {
                context.Register(this, copy);
                copy.__LS_CopyStateCore(this, context);
            }
            else
            {
                copy = (__Value_byte_005b_005d)global::BelraLix.StateCopy.CopyByReflection(this, context);
            }
            copy.__LS_FinishStateCopyCore();
            return copy;
        }

        void global::BelraLix.IStateCopyable.CopyStateFrom(object source, global::BelraLix.StateCopyContext context)
        {
            if (source is null)
            {
                throw new global::System.ArgumentNullException(nameof(source));
            }
            if (context is null)
            {
                throw new global::System.ArgumentNullException(nameof(context));
            }
            if (source.GetType() != GetType())
            {
                throw new global::System.ArgumentException("A state replay requires a source of the same runtime type.", nameof(source));
            }
            __LS_ReplayStateCore(source, context);
        }

        private __Value_byte_005b_005d __LS_CreateStateCopyCore()
        {
            return new __Value_byte_005b_005d();
        }

        /// <summary>Copies the state fields of this generated state type from another instance.</summary>
        private void __LS_CopyStateCore(object source, global::BelraLix.StateCopyContext context)
        {
            var typedSource = (__Value_byte_005b_005d)source;
            byte[] __LS_validated = null;
            if (typedSource.value is not null)
            {
                __LS_validated = new byte[typedSource.value.Length];
                for (int lsStateIndex = 0;lsStateIndex < __LS_validated.Length; lsStateIndex++)
                {
                    __LS_validated[lsStateIndex] = typedSource.value[lsStateIndex];
                }
            }
            value = __LS_validated;
        }

        /// <summary>Replays the state fields of this generated state type onto an existing copy.</summary>
        private void __LS_ReplayStateCore(object source, global::BelraLix.StateCopyContext context)
        {
            var typedSource = (__Value_byte_005b_005d)source;
            byte[] __LS_validated = null;
            if (typedSource.value is not null)
            {
                __LS_validated = new byte[typedSource.value.Length];
                for (int lsStateIndex = 0;lsStateIndex < __LS_validated.Length; lsStateIndex++)
                {
                    __LS_validated[lsStateIndex] = typedSource.value[lsStateIndex];
                }
            }
            __LS_Set_value(__LS_validated);
        }

        private void __LS_FinishStateCopyCore()
        {
            __LS_InitializeOwnedStateCore();
            __LS_BindStateCollectionsCore();
        }
    }
}
#pragma warning restore LSCG0013

using System;
using System.CodeDom.Compiler;
using UnityEngine;

namespace BelraLix
{
    #region Colors

    [Serializable]
    internal sealed class Color32Property : PropertyValue<Color32>, IStateOwnershipContainer, IStateMemberReplay, IStateCopyable
    {
        [SerializeField, StateField]
        private Color32 value;

        public override Color32 Value
        {
            get => value;
            set => SetValueState(value);
        }

        private void SetValueState(Color32 candidate)
        {
            SetLegacyValueField(candidate);
        }

        private void SetLegacyValueField(Color32 candidate)
        {
            if (ValueEquality<Color32>.Same(value, candidate))
            {
                value = candidate;
                return;
            }

            var oldValue = value;

            value = candidate;
            try
            {
                PublishStateChange(Members.Value);
            }
            catch (Exception publicationFailure)
            {
                _ = value;
                value = oldValue;

                try
                {
                    PublishStateChange(Members.Value);
                }
                catch (Exception rollbackFailure)
                {
                    throw new AggregateException(
                        "State transition failed and its rollback also failed.",
                        publicationFailure,
                        rollbackFailure
                    );
                }

                throw;
            }
        }

        private void InitializeOwnedStateCore()
        {
            StateOwnership.Initialize(this);
        }

        private void VisitOwnedStateCore(IStateOwnershipVisitor visitor)
        {
        }

        private void BindStateCollectionsCore()
        {
        }

        private void ValidateDeserializedStateCore()
        {
        }

        private bool ReplayStateMemberCore(IStateMemberReplay source, StateMember member)
        {
            var other = source as Color32Property;
            if (other != null && member == Members.Value)
            {
                SetLegacyValueField(other.value);
                return true;
            }

            return false;
        }

        void IStateOwnershipContainer.VisitOwnedState(IStateOwnershipVisitor visitor)
        {
            VisitOwnedStateCore(visitor);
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

            return ReplayStateMemberCore(source, member);
        }

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        private void CaptureStateAfterDeserialize()
        {
            ValidateDeserializedStateCore();
            InitializeOwnedStateCore();
            BindStateCollectionsCore();
        }

        object IStateCopyable.CreateStateCopy(StateCopyContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            var copy = CreateStateCopyCore();
            if (copy != null && copy.GetType() == GetType())
            {
                context.Register(this, copy);
                copy.CopyStateCore(this, context);
            }
            else
            {
                copy = (Color32Property)StateCopy.CopyByReflection(this, context);
            }

            copy.FinishStateCopyCore();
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

            ReplayStateCore(source, context);
        }

        private Color32Property CreateStateCopyCore()
        {
            return new Color32Property();
        }

        private void CopyStateCore(object source, StateCopyContext context)
        {
            var other = (Color32Property)source;
            value = other.value;
        }

        private void ReplayStateCore(object source, StateCopyContext context)
        {
            var other = (Color32Property)source;
            SetLegacyValueField(other.value);
        }

        private void FinishStateCopyCore()
        {
            InitializeOwnedStateCore();
            BindStateCollectionsCore();
        }

        public static class Members
        {
            public static readonly StateMember Value = StateMember.Create<Color32Property>(1);
        }
    }

    [Serializable]
    internal sealed class QuaternionProperty : PropertyValue<Quaternion>, IStateOwnershipContainer, IStateMemberReplay, IStateCopyable
    {
        [SerializeField, StateField]
        private Quaternion value;

        public override Quaternion Value
        {
            get => value;
            set => SetValueState(value);
        }

        private void SetValueState(Quaternion candidate)
        {
            SetLegacyValueField(candidate);
        }

        private void SetLegacyValueField(Quaternion candidate)
        {
            if (ValueEquality<Quaternion>.Same(value, candidate))
            {
                value = candidate;
                return;
            }

            var oldValue = value;

            value = candidate;
            try
            {
                PublishStateChange(Members.Value);
            }
            catch (Exception publicationFailure)
            {
                _ = value;
                value = oldValue;

                try
                {
                    PublishStateChange(Members.Value);
                }
                catch (Exception rollbackFailure)
                {
                    throw new AggregateException(
                        "State transition failed and its rollback also failed.",
                        publicationFailure,
                        rollbackFailure
                    );
                }

                throw;
            }
        }

        private void InitializeOwnedStateCore()
        {
            StateOwnership.Initialize(this);
        }

        private void VisitOwnedStateCore(IStateOwnershipVisitor visitor)
        {
        }

        private void BindStateCollectionsCore()
        {
        }

        private void ValidateDeserializedStateCore()
        {
        }

        private bool ReplayStateMemberCore(IStateMemberReplay source, StateMember member)
        {
            var other = source as QuaternionProperty;
            if (other != null && member == Members.Value)
            {
                SetLegacyValueField(other.value);
                return true;
            }

            return false;
        }

        void IStateOwnershipContainer.VisitOwnedState(IStateOwnershipVisitor visitor)
        {
            VisitOwnedStateCore(visitor);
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

            return ReplayStateMemberCore(source, member);
        }

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        private void CaptureStateAfterDeserialize()
        {
            ValidateDeserializedStateCore();
            InitializeOwnedStateCore();
            BindStateCollectionsCore();
        }

        object IStateCopyable.CreateStateCopy(StateCopyContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            var copy = CreateStateCopyCore();
            if (copy != null && copy.GetType() == GetType())
            {
                context.Register(this, copy);
                copy.CopyStateCore(this, context);
            }
            else
            {
                copy = (QuaternionProperty)StateCopy.CopyByReflection(this, context);
            }

            copy.FinishStateCopyCore();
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

            ReplayStateCore(source, context);
        }

        private QuaternionProperty CreateStateCopyCore()
        {
            return new QuaternionProperty();
        }

        private void CopyStateCore(object source, StateCopyContext context)
        {
            var other = (QuaternionProperty)source;
            value = other.value;
        }

        private void ReplayStateCore(object source, StateCopyContext context)
        {
            var other = (QuaternionProperty)source;
            SetLegacyValueField(other.value);
        }

        private void FinishStateCopyCore()
        {
            InitializeOwnedStateCore();
            BindStateCollectionsCore();
        }

        public static class Members
        {
            public static readonly StateMember Value = StateMember.Create<QuaternionProperty>(1);
        }
    }

    #endregion

    #region Rects

    [Serializable]
    internal sealed class RectProperty : PropertyValue<Rect>, IStateOwnershipContainer, IStateMemberReplay, IStateCopyable
    {
        [SerializeField, StateField]
        private Rect value;

        public override Rect Value
        {
            get => value;
            set => SetValueState(value);
        }

        private void SetValueState(Rect candidate)
        {
            SetLegacyValueField(candidate);
        }

        private void SetLegacyValueField(Rect candidate)
        {
            if (ValueEquality<Rect>.Same(value, candidate))
            {
                value = candidate;
                return;
            }

            var oldValue = value;

            value = candidate;
            try
            {
                PublishStateChange(Members.Value);
            }
            catch (Exception publicationFailure)
            {
                _ = value;
                value = oldValue;

                try
                {
                    PublishStateChange(Members.Value);
                }
                catch (Exception rollbackFailure)
                {
                    throw new AggregateException(
                        "State transition failed and its rollback also failed.",
                        publicationFailure,
                        rollbackFailure
                    );
                }

                throw;
            }
        }

        private void InitializeOwnedStateCore()
        {
            StateOwnership.Initialize(this);
        }

        private void VisitOwnedStateCore(IStateOwnershipVisitor visitor)
        {
        }

        private void BindStateCollectionsCore()
        {
        }

        private void ValidateDeserializedStateCore()
        {
        }

        private bool ReplayStateMemberCore(IStateMemberReplay source, StateMember member)
        {
            var other = source as RectProperty;
            if (other != null && member == Members.Value)
            {
                SetLegacyValueField(other.value);
                return true;
            }

            return false;
        }

        void IStateOwnershipContainer.VisitOwnedState(IStateOwnershipVisitor visitor)
        {
            VisitOwnedStateCore(visitor);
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

            return ReplayStateMemberCore(source, member);
        }

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        private void CaptureStateAfterDeserialize()
        {
            ValidateDeserializedStateCore();
            InitializeOwnedStateCore();
            BindStateCollectionsCore();
        }

        object IStateCopyable.CreateStateCopy(StateCopyContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            var copy = CreateStateCopyCore();
            if (copy != null && copy.GetType() == GetType())
            {
                context.Register(this, copy);
                copy.CopyStateCore(this, context);
            }
            else
            {
                copy = (RectProperty)StateCopy.CopyByReflection(this, context);
            }

            copy.FinishStateCopyCore();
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

            ReplayStateCore(source, context);
        }

        private RectProperty CreateStateCopyCore()
        {
            return new RectProperty();
        }

        private void CopyStateCore(object source, StateCopyContext context)
        {
            var other = (RectProperty)source;
            value = other.value;
        }

        private void ReplayStateCore(object source, StateCopyContext context)
        {
            var other = (RectProperty)source;
            SetLegacyValueField(other.value);
        }

        private void FinishStateCopyCore()
        {
            InitializeOwnedStateCore();
            BindStateCollectionsCore();
        }

        public static class Members
        {
            public static readonly StateMember Value = StateMember.Create<RectProperty>(1);
        }
    }

    [Serializable]
    internal sealed class RectPlacementProperty : PropertyValue<RectPlacement>, IStateOwnershipContainer, IStateMemberReplay, IStateCopyable
    {
        [SerializeField, StateField]
        private RectPlacement value;

        public override RectPlacement Value
        {
            get => value;
            set => SetValueState(value);
        }

        private void SetValueState(RectPlacement candidate)
        {
            SetLegacyValueField(candidate);
        }

        private void SetLegacyValueField(RectPlacement candidate)
        {
            if (candidate.StateEquals(in value))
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
            catch (Exception publicationFailure)
            {
                value.CaptureStateSnapshot();
                value = oldValue;

                try
                {
                    PublishStateChange(Members.Value);
                }
                catch (Exception rollbackFailure)
                {
                    throw new AggregateException(
                        "State transition failed and its rollback also failed.",
                        publicationFailure,
                        rollbackFailure
                    );
                }

                throw;
            }
        }

        private void InitializeOwnedStateCore()
        {
            StateOwnership.Initialize(this);
        }

        private void VisitOwnedStateCore(IStateOwnershipVisitor visitor)
        {
        }

        private void BindStateCollectionsCore()
        {
        }

        private void ValidateDeserializedStateCore()
        {
        }

        private bool ReplayStateMemberCore(IStateMemberReplay source, StateMember member)
        {
            var other = source as RectPlacementProperty;
            if (other != null && member == Members.Value)
            {
                SetLegacyValueField(other.value.CaptureStateSnapshot());
                return true;
            }

            return false;
        }

        void IStateOwnershipContainer.VisitOwnedState(IStateOwnershipVisitor visitor)
        {
            VisitOwnedStateCore(visitor);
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

            return ReplayStateMemberCore(source, member);
        }

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        private void CaptureStateAfterDeserialize()
        {
            ValidateDeserializedStateCore();
            InitializeOwnedStateCore();
            BindStateCollectionsCore();
        }

        object IStateCopyable.CreateStateCopy(StateCopyContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            var copy = CreateStateCopyCore();
            if (copy != null && copy.GetType() == GetType())
            {
                context.Register(this, copy);
                copy.CopyStateCore(this, context);
            }
            else
            {
                copy = (RectPlacementProperty)StateCopy.CopyByReflection(this, context);
            }

            copy.FinishStateCopyCore();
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

            ReplayStateCore(source, context);
        }

        private RectPlacementProperty CreateStateCopyCore()
        {
            return new RectPlacementProperty();
        }

        private void CopyStateCore(object source, StateCopyContext context)
        {
            var other = (RectPlacementProperty)source;
            value = other.value.CaptureStateSnapshot();
        }

        private void ReplayStateCore(object source, StateCopyContext context)
        {
            var other = (RectPlacementProperty)source;
            SetLegacyValueField(other.value.CaptureStateSnapshot());
        }

        private void FinishStateCopyCore()
        {
            InitializeOwnedStateCore();
            BindStateCollectionsCore();
        }

        public static class Members
        {
            public static readonly StateMember Value = StateMember.Create<RectPlacementProperty>(1);
        }
    }

    #endregion

    #region VectorInts

    [Serializable]
    internal sealed class Vector2IntProperty : PropertyValue<Vector2Int>, IStateOwnershipContainer, IStateMemberReplay, IStateCopyable
    {
        [SerializeField, StateField]
        private Vector2Int value;

        public override Vector2Int Value
        {
            get => value;
            set => SetValueState(value);
        }

        private void SetValueState(Vector2Int candidate)
        {
            SetLegacyValueField(candidate);
        }

        private void SetLegacyValueField(Vector2Int candidate)
        {
            if (ValueEquality<Vector2Int>.Same(value, candidate))
            {
                value = candidate;
                return;
            }

            var oldValue = value;

            value = candidate;
            try
            {
                PublishStateChange(Members.Value);
            }
            catch (Exception publicationFailure)
            {
                _ = value;
                value = oldValue;

                try
                {
                    PublishStateChange(Members.Value);
                }
                catch (Exception rollbackFailure)
                {
                    throw new AggregateException(
                        "State transition failed and its rollback also failed.",
                        publicationFailure,
                        rollbackFailure
                    );
                }

                throw;
            }
        }

        private void InitializeOwnedStateCore()
        {
            StateOwnership.Initialize(this);
        }

        private void VisitOwnedStateCore(IStateOwnershipVisitor visitor)
        {
        }

        private void BindStateCollectionsCore()
        {
        }

        private void ValidateDeserializedStateCore()
        {
        }

        private bool ReplayStateMemberCore(IStateMemberReplay source, StateMember member)
        {
            var other = source as Vector2IntProperty;
            if (other != null && member == Members.Value)
            {
                SetLegacyValueField(other.value);
                return true;
            }

            return false;
        }

        void IStateOwnershipContainer.VisitOwnedState(IStateOwnershipVisitor visitor)
        {
            VisitOwnedStateCore(visitor);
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

            return ReplayStateMemberCore(source, member);
        }

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        private void CaptureStateAfterDeserialize()
        {
            ValidateDeserializedStateCore();
            InitializeOwnedStateCore();
            BindStateCollectionsCore();
        }

        object IStateCopyable.CreateStateCopy(StateCopyContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            var copy = CreateStateCopyCore();
            if (copy != null && copy.GetType() == GetType())
            {
                context.Register(this, copy);
                copy.CopyStateCore(this, context);
            }
            else
            {
                copy = (Vector2IntProperty)StateCopy.CopyByReflection(this, context);
            }

            copy.FinishStateCopyCore();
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

            ReplayStateCore(source, context);
        }

        private Vector2IntProperty CreateStateCopyCore()
        {
            return new Vector2IntProperty();
        }

        private void CopyStateCore(object source, StateCopyContext context)
        {
            var other = (Vector2IntProperty)source;
            value = other.value;
        }

        private void ReplayStateCore(object source, StateCopyContext context)
        {
            var other = (Vector2IntProperty)source;
            SetLegacyValueField(other.value);
        }

        private void FinishStateCopyCore()
        {
            InitializeOwnedStateCore();
            BindStateCollectionsCore();
        }

        public static class Members
        {
            public static readonly StateMember Value = StateMember.Create<Vector2IntProperty>(1);
        }
    }

    [Serializable]
    internal sealed class Vector3IntProperty : PropertyValue<Vector3Int>, IStateOwnershipContainer, IStateMemberReplay, IStateCopyable
    {
        [SerializeField, StateField]
        private Vector3Int value;

        public override Vector3Int Value
        {
            get => value;
            set => SetValueState(value);
        }

        private void SetValueState(Vector3Int candidate)
        {
            SetLegacyValueField(candidate);
        }

        private void SetLegacyValueField(Vector3Int candidate)
        {
            if (ValueEquality<Vector3Int>.Same(value, candidate))
            {
                value = candidate;
                return;
            }

            var oldValue = value;

            value = candidate;
            try
            {
                PublishStateChange(Members.Value);
            }
            catch (Exception publicationFailure)
            {
                _ = value;
                value = oldValue;

                try
                {
                    PublishStateChange(Members.Value);
                }
                catch (Exception rollbackFailure)
                {
                    throw new AggregateException(
                        "State transition failed and its rollback also failed.",
                        publicationFailure,
                        rollbackFailure
                    );
                }

                throw;
            }
        }

        private void InitializeOwnedStateCore()
        {
            StateOwnership.Initialize(this);
        }

        private void VisitOwnedStateCore(IStateOwnershipVisitor visitor)
        {
        }

        private void BindStateCollectionsCore()
        {
        }

        private void ValidateDeserializedStateCore()
        {
        }

        private bool ReplayStateMemberCore(IStateMemberReplay source, StateMember member)
        {
            var other = source as Vector3IntProperty;
            if (other != null && member == Members.Value)
            {
                SetLegacyValueField(other.value);
                return true;
            }

            return false;
        }

        void IStateOwnershipContainer.VisitOwnedState(IStateOwnershipVisitor visitor)
        {
            VisitOwnedStateCore(visitor);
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

            return ReplayStateMemberCore(source, member);
        }

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        private void CaptureStateAfterDeserialize()
        {
            ValidateDeserializedStateCore();
            InitializeOwnedStateCore();
            BindStateCollectionsCore();
        }

        object IStateCopyable.CreateStateCopy(StateCopyContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            var copy = CreateStateCopyCore();
            if (copy != null && copy.GetType() == GetType())
            {
                context.Register(this, copy);
                copy.CopyStateCore(this, context);
            }
            else
            {
                copy = (Vector3IntProperty)StateCopy.CopyByReflection(this, context);
            }

            copy.FinishStateCopyCore();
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

            ReplayStateCore(source, context);
        }

        private Vector3IntProperty CreateStateCopyCore()
        {
            return new Vector3IntProperty();
        }

        private void CopyStateCore(object source, StateCopyContext context)
        {
            var other = (Vector3IntProperty)source;
            value = other.value;
        }

        private void ReplayStateCore(object source, StateCopyContext context)
        {
            var other = (Vector3IntProperty)source;
            SetLegacyValueField(other.value);
        }

        private void FinishStateCopyCore()
        {
            InitializeOwnedStateCore();
            BindStateCollectionsCore();
        }

        public static class Members
        {
            public static readonly StateMember Value = StateMember.Create<Vector3IntProperty>(1);
        }
    }

    #endregion
}

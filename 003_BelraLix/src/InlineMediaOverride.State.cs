using System;
using UnityEngine;

namespace BelraLix
{
    public abstract partial class InlineMediaOverride : IStateChangeSource, IStateAccessSource, IPropertySource, IStateOwnershipContainer, IStateMemberReplay
    {
        [field: NonSerialized] public event StateChangedHandler Changed;

        //  Coordinate values are stored in em and equality follows the stored floating point values.

        private void Set(
            ref string field,
            StateMember member,
            string value)
        {
            if (string.Equals(field, value, StringComparison.Ordinal))
            {
                field = value;
                return;
            }

            var oldValue = field;
            field = value;
            try
            {
                PublishStateChange(member);
            }
            catch (Exception ex)
            {
                field = oldValue;
                try
                {
                    PublishStateChange(member);
                }
                catch (Exception rollbackEx)
                {
                    throw new AggregateException(
                        "State transition failed and its rollback also failed.", ex, rollbackEx);
                }
                throw;
            }
        }

        private void Set(
            ref Vector2 field,
            StateMember member,
            Vector2 value)
        {
            if (ValueEquality<Vector2>.Same(field, value))
            {
                field = value;
                return;
            }

            var oldValue = field;
            field = value;
            try
            {
                PublishStateChange(member);
            }
            catch (Exception ex)
            {
                field = oldValue;
                try
                {
                    PublishStateChange(member);
                }
                catch (Exception rollbackEx)
                {
                    throw new AggregateException(
                        "State transition failed and its rollback also failed.", ex, rollbackEx);
                }
                throw;
            }
        }

        private void Set(
            ref float field,
            StateMember member,
            float value)
        {
            if (field.Equals(value))
            {
                field = value;
                return;
            }

            var oldValue = field;
            field = value;
            try
            {
                PublishStateChange(member);
            }
            catch (Exception ex)
            {
                field = oldValue;
                try
                {
                    PublishStateChange(member);
                }
                catch (Exception rollbackEx)
                {
                    throw new AggregateException(
                        "State transition failed and its rollback also failed.", ex, rollbackEx);
                }
                throw;
            }
        }

        protected void PublishStateChange(StateMember member)
        {
            var change = new StateChange(member, StateChangeKind.ValueChanged, -1, -1);
            PublishStateChange(this, in change);
        }

        protected void PublishStateChange(
            IStateChangeSource source,
            in StateChange change)
        {
            var handler = Changed;
            handler?.Invoke(source, in change);
        }

        StateAccessor[] IStateAccessSource.StateAccessors => StateAccess.All;
        StateAccessor[] IStateAccessSource.MarkedStateAccessors => StateAccess.Marked;

        IPropertyReader[] IPropertySource.PropertyAccessors => PropertyAccess.__LS_Table;

        void IStateOwnershipContainer.VisitOwnedState(IStateOwnershipVisitor visitor) => __LS_VisitOwnedStateCore(visitor);

        bool IStateMemberReplay.ReplayStateMember(IStateMemberReplay source, StateMember member)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (!member.IsValid) throw new ArgumentException("A generated member token is required.", nameof(member));
            return __LS_ReplayStateMemberCore(source, member);
        }
    }

    public abstract partial class InlineMediaOverride : IStateCopyable
    {
        [System.CodeDom.Compiler.GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        protected void CaptureStateAfterDeserialize()
        {
            __LS_ValidateDeserializedStateCore();
            __LS_InitializeOwnedStateCore();
            __LS_BindStateCollectionsCore();
        }

        object IStateCopyable.CreateStateCopy(StateCopyContext context)
        {
            if (context == null) throw new ArgumentNullException(nameof(context));
            var copy = __LS_CreateStateCopyCore();
            if (copy != null && copy.GetType() == GetType())
            {
                context.Register(this, copy);
                copy.__LS_CopyStateCore(this, context);
            }
            else
            {
                copy = (InlineMediaOverride)StateCopy.CopyByReflection(this, context);
            }
            copy.__LS_FinishStateCopyCore();
            return copy;
        }

        void IStateCopyable.CopyStateFrom(object source, StateCopyContext context)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (context == null) throw new ArgumentNullException(nameof(context));
            if (source.GetType() != GetType())
            {
                throw new ArgumentException(
                    "A state replay requires a source of the same runtime type.", nameof(source));
            }
            __LS_ReplayStateCore(source, context);
        }

        protected virtual InlineMediaOverride __LS_CreateStateCopyCore() => null;

        protected virtual void __LS_CopyStateCore(
            object source, StateCopyContext context)
        {
            var typedSource = (InlineMediaOverride)source;
            key = typedSource.key;
            size = typedSource.size;
            bearingOffset = typedSource.bearingOffset;
            advance = typedSource.advance;
            lineHeightAbove = typedSource.lineHeightAbove;
            lineHeightBelow = typedSource.lineHeightBelow;
            pivot = typedSource.pivot;
            rotation = typedSource.rotation;
        }

        protected virtual void __LS_ReplayStateCore(
            object source, StateCopyContext context)
        {
            var typedSource = (InlineMediaOverride)source;
            __LS_Set_key(typedSource.key);
            __LS_Set_size(typedSource.size);
            __LS_Set_bearingOffset(typedSource.bearingOffset);
            __LS_Set_advance(typedSource.advance);
            __LS_Set_lineHeightAbove(typedSource.lineHeightAbove);
            __LS_Set_lineHeightBelow(typedSource.lineHeightBelow);
            __LS_Set_pivot(typedSource.pivot);
            __LS_Set_rotation(typedSource.rotation);
        }

        protected virtual void __LS_FinishStateCopyCore()
        {
            __LS_InitializeOwnedStateCore();
            __LS_BindStateCollectionsCore();
        }
    }

    [StateHierarchy, StateSource]
    public abstract partial class InlineMediaOverride : IStateOwnershipContainer, IStateMemberReplay, IStateChangeSource, IStateAccessSource, IPropertySource, IStateCopyable
    {
        public static class Members
        {
            public static readonly StateMember Key = StateMember.Create<InlineMediaOverride>(1);
            public static readonly StateMember Size = StateMember.Create<InlineMediaOverride>(2);
            public static readonly StateMember BearingOffset = StateMember.Create<InlineMediaOverride>(3);
            public static readonly StateMember Advance = StateMember.Create<InlineMediaOverride>(4);
            public static readonly StateMember LineHeightAbove = StateMember.Create<InlineMediaOverride>(5);
            public static readonly StateMember LineHeightBelow = StateMember.Create<InlineMediaOverride>(6);
            public static readonly StateMember Pivot = StateMember.Create<InlineMediaOverride>(7);
            public static readonly StateMember Rotation = StateMember.Create<InlineMediaOverride>(8);
        }

        public static class StateAccess
        {
            public static readonly StateAccessor<InlineMediaOverride, string> Key = new StateAccessor<InlineMediaOverride, string>(Members.Key, "key", __lsOwner => __lsOwner.key, (__lsOwner, __lsValue) => __lsOwner.__LS_Set_key(__lsValue), null, PropertyValueAdapters.Get<string>());
            public static readonly StateAccessor<InlineMediaOverride, Vector2> Size = new StateAccessor<InlineMediaOverride, Vector2>(Members.Size, "size", __lsOwner => __lsOwner.size, (__lsOwner, __lsValue) => __lsOwner.__LS_Set_size(__lsValue), null, PropertyValueAdapters.Get<Vector2>());
            public static readonly StateAccessor<InlineMediaOverride, Vector2> BearingOffset = new StateAccessor<InlineMediaOverride, Vector2>(Members.BearingOffset, "bearingOffset", __lsOwner => __lsOwner.bearingOffset, (__lsOwner, __lsValue) => __lsOwner.__LS_Set_bearingOffset(__lsValue), null, PropertyValueAdapters.Get<Vector2>());
            public static readonly StateAccessor<InlineMediaOverride, float> Advance = new StateAccessor<InlineMediaOverride, float>(Members.Advance, "advance", __lsOwner => __lsOwner.advance, (__lsOwner, __lsValue) => __lsOwner.__LS_Set_advance(__lsValue), null, PropertyValueAdapters.Get<float>());
            public static readonly StateAccessor<InlineMediaOverride, float> LineHeightAbove = new StateAccessor<InlineMediaOverride, float>(Members.LineHeightAbove, "lineHeightAbove", __lsOwner => __lsOwner.lineHeightAbove, (__lsOwner, __lsValue) => __lsOwner.__LS_Set_lineHeightAbove(__lsValue), null, PropertyValueAdapters.Get<float>());
            public static readonly StateAccessor<InlineMediaOverride, float> LineHeightBelow = new StateAccessor<InlineMediaOverride, float>(Members.LineHeightBelow, "lineHeightBelow", __lsOwner => __lsOwner.lineHeightBelow, (__lsOwner, __lsValue) => __lsOwner.__LS_Set_lineHeightBelow(__lsValue), null, PropertyValueAdapters.Get<float>());
            public static readonly StateAccessor<InlineMediaOverride, Vector2> Pivot = new StateAccessor<InlineMediaOverride, Vector2>(Members.Pivot, "pivot", __lsOwner => __lsOwner.pivot, (__lsOwner, __lsValue) => __lsOwner.__LS_Set_pivot(__lsValue), null, PropertyValueAdapters.Get<Vector2>());
            public static readonly StateAccessor<InlineMediaOverride, float> Rotation = new StateAccessor<InlineMediaOverride, float>(Members.Rotation, "rotation", __lsOwner => __lsOwner.rotation, (__lsOwner, __lsValue) => __lsOwner.__LS_Set_rotation(__lsValue), null, PropertyValueAdapters.Get<float>());

            private static readonly StateAccessor[] __lsOwnAccess =
            {
                Key,
                Size,
                BearingOffset,
                Advance,
                LineHeightAbove,
                LineHeightBelow,
                Pivot,
                Rotation
            };
            public static readonly StateAccessor[] All = __lsOwnAccess;
            private static readonly StateAccessor[] __lsOwnMarked =
            {
                Size,
                BearingOffset,
                Advance,
                LineHeightAbove,
                LineHeightBelow,
                Pivot,
                Rotation
            };
            public static readonly StateAccessor[] Marked = __lsOwnMarked;
        }

        public static class PropertyAccess
        {
            private static readonly IPropertyReader[] __lsOwnProperties =
            {
                StateAccess.Key,
                StateAccess.Size,
                StateAccess.BearingOffset,
                StateAccess.Advance,
                StateAccess.LineHeightAbove,
                StateAccess.LineHeightBelow,
                StateAccess.Pivot,
                StateAccess.Rotation
            };
            public static readonly IPropertyReader[] __LS_Table = __lsOwnProperties;
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public struct __LS_ValueSnapshot
        {
            internal InlineMediaOverride value;
            internal string state_key;
            internal Vector2 state_size;
            internal Vector2 state_bearingOffset;
            internal float state_advance;
            internal float state_lineHeightAbove;
            internal float state_lineHeightBelow;
            internal Vector2 state_pivot;
            internal float state_rotation;

            public bool StateEquals(InlineMediaOverride current)
            {
                if (current == null) return value == null;
                if (value == null) return false;
                if (!ReferenceEquals(value, current)) return false;
                if (!string.Equals(state_key, current.key, System.StringComparison.Ordinal))
                {
                    return false;
                }
                if (!ValueEquality<Vector2>.Same(state_size, current.size))
                {
                    return false;
                }
                if (!ValueEquality<Vector2>.Same(state_bearingOffset, current.bearingOffset))
                {
                    return false;
                }
                if (!state_advance.Equals(current.advance))
                {
                    return false;
                }
                if (!state_lineHeightAbove.Equals(current.lineHeightAbove))
                {
                    return false;
                }
                if (!state_lineHeightBelow.Equals(current.lineHeightBelow))
                {
                    return false;
                }
                if (!ValueEquality<Vector2>.Same(state_pivot, current.pivot))
                {
                    return false;
                }
                if (!state_rotation.Equals(current.rotation))
                {
                    return false;
                }
                return true;
            }

            public bool StateEquals(in __LS_ValueSnapshot current)
            {
                if ((value == null) != (current.value == null)) return false;
                if (value == null) return true;
                if (!ReferenceEquals(value, current.value)) return false;
                if (!string.Equals(state_key, current.state_key, System.StringComparison.Ordinal))
                {
                    return false;
                }
                if (!ValueEquality<Vector2>.Same(state_size, current.state_size))
                {
                    return false;
                }
                if (!ValueEquality<Vector2>.Same(state_bearingOffset, current.state_bearingOffset))
                {
                    return false;
                }
                if (!state_advance.Equals(current.state_advance))
                {
                    return false;
                }
                if (!state_lineHeightAbove.Equals(current.state_lineHeightAbove))
                {
                    return false;
                }
                if (!state_lineHeightBelow.Equals(current.state_lineHeightBelow))
                {
                    return false;
                }
                if (!ValueEquality<Vector2>.Same(state_pivot, current.state_pivot))
                {
                    return false;
                }
                if (!state_rotation.Equals(current.state_rotation))
                {
                    return false;
                }
                return true;
            }

            public InlineMediaOverride Restore()
            {
                if (value == null) return null;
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
                state_key = source.state_key;
                state_size = source.state_size;
                state_bearingOffset = source.state_bearingOffset;
                state_advance = source.state_advance;
                state_lineHeightAbove = source.state_lineHeightAbove;
                state_lineHeightBelow = source.state_lineHeightBelow;
                state_pivot = source.state_pivot;
                state_rotation = source.state_rotation;
            }
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public readonly struct __LS_ValueSnapshotStrategy : IStateCollectionElementSnapshot<InlineMediaOverride, __LS_ValueSnapshot>
        {
            public void Capture(InlineMediaOverride value, ref __LS_ValueSnapshot snapshot)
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

            public bool StateEquals(InlineMediaOverride value, in __LS_ValueSnapshot snapshot)
            {
                var typed = snapshot;
                return typed.StateEquals(value);
            }

            public bool SnapshotEquals(
                in __LS_ValueSnapshot previous, in __LS_ValueSnapshot current)
            {
                var typed = previous;
                return typed.StateEquals(in current);
            }

            public bool SnapshotValuesEqual(
                in __LS_ValueSnapshot previous, in __LS_ValueSnapshot current) =>
                __LS_ValueEquals(previous.value, current.value);

            public InlineMediaOverride Restore(in __LS_ValueSnapshot snapshot)
            {
                var typed = snapshot;
                return typed.Restore();
            }

            public InlineMediaOverride SnapshotValue(in __LS_ValueSnapshot snapshot)
                => snapshot.value;
            public bool ValuesEqual(InlineMediaOverride previous, InlineMediaOverride current)
                => __LS_ValueEquals(previous, current);

            void IStateCollectionElementSnapshot<InlineMediaOverride, __LS_ValueSnapshot>.CopySnapshot(in __LS_ValueSnapshot source, ref __LS_ValueSnapshot destination) => CopySnapshot(in source, ref destination);
            bool IStateCollectionElementSnapshot<InlineMediaOverride, __LS_ValueSnapshot>.StateEquals(InlineMediaOverride value, in __LS_ValueSnapshot snapshot) => StateEquals(value, in snapshot);
            bool IStateCollectionElementSnapshot<InlineMediaOverride, __LS_ValueSnapshot>.SnapshotEquals(in __LS_ValueSnapshot previous, in __LS_ValueSnapshot current) => SnapshotEquals(in previous, in current);
            bool IStateCollectionElementSnapshot<InlineMediaOverride, __LS_ValueSnapshot>.SnapshotValuesEqual(in __LS_ValueSnapshot previous, in __LS_ValueSnapshot current) => SnapshotValuesEqual(in previous, in current);
            InlineMediaOverride IStateCollectionElementSnapshot<InlineMediaOverride, __LS_ValueSnapshot>.Restore(in __LS_ValueSnapshot snapshot) => Restore(in snapshot);
            InlineMediaOverride IStateCollectionElementSnapshot<InlineMediaOverride, __LS_ValueSnapshot>.SnapshotValue(in __LS_ValueSnapshot snapshot) => SnapshotValue(in snapshot);
        }

        [Tooltip("Size in em; NaN per axis inherits the provider entry.")]
        [Parameter, Inheritable(1f, 1f)] [SerializeField] [VectorDragField] [StateProperty] private Vector2 size = new Vector2(float.NaN, float.NaN);
        [Tooltip("Shift from the layout position, in em; NaN per axis inherits the provider entry.")]
        [Parameter, Inheritable(0f, 0f)] [SerializeField] [VectorDragField] [StateProperty] private Vector2 bearingOffset = new Vector2(float.NaN, float.NaN);
        [Tooltip("How far the text cursor moves past the media, in em; NaN inherits the provider entry.")]
        [Parameter, Inheritable(1f)] [SerializeField] [StateProperty] private float advance = float.NaN;
        [Tooltip("Extra line space above, in em; NaN inherits the provider entry.")]
        [Parameter, Inheritable(0f)] [SerializeField] [StateProperty] private float lineHeightAbove = float.NaN;
        [Tooltip("Extra line space below, in em; NaN inherits the provider entry.")]
        [Parameter, Inheritable(0f)] [SerializeField] [StateProperty] private float lineHeightBelow = float.NaN;
        [Tooltip("Anchor in the size box, normalized; NaN per axis inherits the provider entry.")]
        [Parameter, Inheritable(0f, 0f)] [SerializeField] [StateProperty] private Vector2 pivot = new Vector2(float.NaN, float.NaN);
        [Tooltip("Rotation around the pivot, in degrees; NaN inherits the provider entry.")]
        [Parameter, Inheritable(0f)] [SerializeField] [StateProperty] private float rotation = float.NaN;

        private void __LS_Set_key(string candidate) => Set(ref key, Members.Key, candidate);
        private void __LS_Set_size(Vector2 candidate) => Set(ref size, Members.Size, candidate);
        private void __LS_Set_bearingOffset(Vector2 candidate) => Set(ref bearingOffset, Members.BearingOffset, candidate);
        private void __LS_Set_advance(float candidate) => Set(ref advance, Members.Advance, candidate);
        private void __LS_Set_lineHeightAbove(float candidate) => Set(ref lineHeightAbove, Members.LineHeightAbove, candidate);
        private void __LS_Set_lineHeightBelow(float candidate) => Set(ref lineHeightBelow, Members.LineHeightBelow, candidate);
        private void __LS_Set_pivot(Vector2 candidate) => Set(ref pivot, Members.Pivot, candidate);
        private void __LS_Set_rotation(float candidate) => Set(ref rotation, Members.Rotation, candidate);

        [System.CodeDom.Compiler.GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public string Key { get => key; set => __LS_Set_key(value); }
        [System.CodeDom.Compiler.GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public Vector2 Size { get => size; set => __LS_Set_size(value); }
        [System.CodeDom.Compiler.GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public Vector2 BearingOffset { get => bearingOffset; set => __LS_Set_bearingOffset(value); }
        [System.CodeDom.Compiler.GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public float Advance { get => advance; set => __LS_Set_advance(value); }
        [System.CodeDom.Compiler.GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public float LineHeightAbove { get => lineHeightAbove; set => __LS_Set_lineHeightAbove(value); }
        [System.CodeDom.Compiler.GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public float LineHeightBelow { get => lineHeightBelow; set => __LS_Set_lineHeightBelow(value); }
        [System.CodeDom.Compiler.GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public Vector2 Pivot { get => pivot; set => __LS_Set_pivot(value); }
        [System.CodeDom.Compiler.GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public float Rotation { get => rotation; set => __LS_Set_rotation(value); }

        protected virtual void __LS_InitializeOwnedStateCore()
        {
            StateOwnership.Initialize(this);
        }

        protected virtual void __LS_VisitOwnedStateCore(IStateOwnershipVisitor visitor)
        {
        }

        protected virtual void __LS_BindStateCollectionsCore()
        {
        }

        protected virtual void __LS_ValidateDeserializedStateCore()
        {
        }

        protected virtual bool __LS_ReplayStateMemberCore(
            IStateMemberReplay source,
            StateMember member)
        {
            if (source is InlineMediaOverride typed)
            {
                if (member == Members.Key)
                {
                    __LS_Set_key(typed.key);
                    return true;
                }
                if (member == Members.Size)
                {
                    __LS_Set_size(typed.size);
                    return true;
                }
                if (member == Members.BearingOffset)
                {
                    __LS_Set_bearingOffset(typed.bearingOffset);
                    return true;
                }
                if (member == Members.Advance)
                {
                    __LS_Set_advance(typed.advance);
                    return true;
                }
                if (member == Members.LineHeightAbove)
                {
                    __LS_Set_lineHeightAbove(typed.lineHeightAbove);
                    return true;
                }
                if (member == Members.LineHeightBelow)
                {
                    __LS_Set_lineHeightBelow(typed.lineHeightBelow);
                    return true;
                }
                if (member == Members.Pivot)
                {
                    __LS_Set_pivot(typed.pivot);
                    return true;
                }
                if (member == Members.Rotation)
                {
                    __LS_Set_rotation(typed.rotation);
                    return true;
                }
            }

            return false;
        }

        protected internal void __LS_CaptureValueSnapshot(ref __LS_ValueSnapshot snapshot)
        {
            snapshot.value = this;
            snapshot.state_key = key;
            snapshot.state_size = size;
            snapshot.state_bearingOffset = bearingOffset;
            snapshot.state_advance = advance;
            snapshot.state_lineHeightAbove = lineHeightAbove;
            snapshot.state_lineHeightBelow = lineHeightBelow;
            snapshot.state_pivot = pivot;
            snapshot.state_rotation = rotation;
        }

        protected internal void __LS_RestoreValueSnapshot(in __LS_ValueSnapshot snapshot)
        {
            key = snapshot.state_key;
            size = snapshot.state_size;
            bearingOffset = snapshot.state_bearingOffset;
            advance = snapshot.state_advance;
            lineHeightAbove = snapshot.state_lineHeightAbove;
            lineHeightBelow = snapshot.state_lineHeightBelow;
            pivot = snapshot.state_pivot;
            rotation = snapshot.state_rotation;
        }

        internal static bool __LS_ValueEquals(
            InlineMediaOverride previous, InlineMediaOverride current) =>
            ReferenceEquals(previous, current);

    }
}

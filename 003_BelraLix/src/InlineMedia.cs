using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics.Contracts;
using BelraLix;
using UnityEngine;
using UnityEngine.Serialization;
namespace BelraLix
{
    [Serializable]
    [StateHierarchy]
    [StateSource]
    public abstract class InlineMedia : IStateOwnershipContainer, IStateMemberReplay, IStateChangeSource, IStateAccessSource, IPropertySource, IStateCopyable
    {
        [Tooltip("Name the tag looks the entry up by; case-insensitive.")]
        [SerializeField] [StateProperty] private string name;

        [Tooltip("Size in em; 1 equals the font size on each axis.")]
        [VectorDragField]
        [SerializeField] [StateProperty] private Vector2 size = Vector2.one;

        [Tooltip("Shift from the layout position, in em.")]
        [VectorDragField]
        [SerializeField] [StateProperty] private Vector2 bearingOffset;

        [Tooltip("Anchor in the size box, normalized: holds content that does not fill the box and centers the rotation; (0,0) is bottom-left, (1,1) is top-right.")]
        [VectorDragField]
        [SerializeField] [StateProperty] private Vector2 pivot;

        [Tooltip("Rotation around the pivot, in degrees.")]
        [SerializeField] [StateProperty] private float rotation;

        [Tooltip("How far the text cursor moves past the media, in em; 1 equals the font size.")]
        [SerializeField] [StateProperty] private float advance = 1f;

        [Tooltip("Extra height reserved above any line containing this media, in em.")]
        [FormerlySerializedAs("lineHeight")]
        [SerializeField] [StateProperty] private float lineHeightAbove;

        [Tooltip("Extra height reserved below any line containing this media, in em.")]
        [SerializeField] [StateProperty] private float lineHeightBelow;

        [field: NonSerialized]
        public event StateChangedHandler Changed;
        protected void PublishStateChange(StateMember member)
        {
            var change = new StateChange(member);
            PublishStateChange(this, in change);
        }

        protected void PublishStateChange(IStateChangeSource source, in StateChange change)
        {
            Changed?.Invoke(source, in change);
        }
        StateAccessor[] IStateAccessSource.StateAccessors => StateAccess.All;
        StateAccessor[] IStateAccessSource.MarkedStateAccessors => StateAccess.Marked;
        IPropertyReader[] IPropertySource.PropertyAccessors => PropertyAccess.__LS_Table;

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public string Name
        {
            get => name;
            set => __LS_Set_name(value);
        }

        private void __LS_Set_name(string candidate)
        {
            if (string.Equals(name, candidate, StringComparison.Ordinal))
            {
                name = candidate;
                return;
            }

            string previous = name;
            name = candidate;
            try
            {
                PublishStateChange(Members.Name);
            }
            catch (Exception exception)
            {
                _ = name;
                name = previous;
                try
                {
                    PublishStateChange(Members.Name);
                }
                catch (Exception rollbackException)
                {
                    throw new AggregateException("State transition failed and its rollback also failed.", exception, rollbackException);
                }
                throw;
            }
        }


        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public Vector2 Size
        {
            get => size;
            set => __LS_Set_size(value);
        }

        private void __LS_Set_size(Vector2 candidate)
        {
            if (ValueEquality<Vector2>.Same(size, candidate))
            {
                size = candidate;
                return;
            }

            Vector2 previous = size;
            size = candidate;
            try
            {
                PublishStateChange(Members.Size);
            }
            catch (Exception exception)
            {
                _ = size;
                size = previous;
                try
                {
                    PublishStateChange(Members.Size);
                }
                catch (Exception rollbackException)
                {
                    throw new AggregateException("State transition failed and its rollback also failed.", exception, rollbackException);
                }
                throw;
            }
        }


        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public Vector2 BearingOffset
        {
            get => bearingOffset;
            set => __LS_Set_bearingOffset(value);
        }

        private void __LS_Set_bearingOffset(Vector2 candidate)
        {
            if (ValueEquality<Vector2>.Same(bearingOffset, candidate))
            {
                bearingOffset = candidate;
                return;
            }

            Vector2 previous = bearingOffset;
            bearingOffset = candidate;
            try
            {
                PublishStateChange(Members.BearingOffset);
            }
            catch (Exception exception)
            {
                _ = bearingOffset;
                bearingOffset = previous;
                try
                {
                    PublishStateChange(Members.BearingOffset);
                }
                catch (Exception rollbackException)
                {
                    throw new AggregateException("State transition failed and its rollback also failed.", exception, rollbackException);
                }
                throw;
            }
        }


        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public Vector2 Pivot
        {
            get => pivot;
            set => __LS_Set_pivot(value);
        }

        private void __LS_Set_pivot(Vector2 candidate)
        {
            if (ValueEquality<Vector2>.Same(pivot, candidate))
            {
                pivot = candidate;
                return;
            }

            Vector2 previous = pivot;
            pivot = candidate;
            try
            {
                PublishStateChange(Members.Pivot);
            }
            catch (Exception exception)
            {
                _ = pivot;
                pivot = previous;
                try
                {
                    PublishStateChange(Members.Pivot);
                }
                catch (Exception rollbackException)
                {
                    throw new AggregateException("State transition failed and its rollback also failed.", exception, rollbackException);
                }
                throw;
            }
        }


        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public float Rotation
        {
            get => rotation;
            set => __LS_Set_rotation(value);
        }

        private void __LS_Set_rotation(float candidate)
        {
            if (rotation.Equals(candidate))
            {
                rotation = candidate;
                return;
            }

            float previous = rotation;
            rotation = candidate;
            try
            {
                PublishStateChange(Members.Rotation);
            }
            catch (Exception exception)
            {
                _ = rotation;
                rotation = previous;
                try
                {
                    PublishStateChange(Members.Rotation);
                }
                catch (Exception rollbackException)
                {
                    throw new AggregateException("State transition failed and its rollback also failed.", exception, rollbackException);
                }
                throw;
            }
        }


        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public float Advance
        {
            get => advance;
            set => __LS_Set_advance(value);
        }

        private void __LS_Set_advance(float candidate)
        {
            if (advance.Equals(candidate))
            {
                advance = candidate;
                return;
            }

            float previous = advance;
            advance = candidate;
            try
            {
                PublishStateChange(Members.Advance);
            }
            catch (Exception exception)
            {
                _ = advance;
                advance = previous;
                try
                {
                    PublishStateChange(Members.Advance);
                }
                catch (Exception rollbackException)
                {
                    throw new AggregateException("State transition failed and its rollback also failed.", exception, rollbackException);
                }
                throw;
            }
        }


        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public float LineHeightAbove
        {
            get => lineHeightAbove;
            set => __LS_Set_lineHeightAbove(value);
        }

        private void __LS_Set_lineHeightAbove(float candidate)
        {
            if (lineHeightAbove.Equals(candidate))
            {
                lineHeightAbove = candidate;
                return;
            }

            float previous = lineHeightAbove;
            lineHeightAbove = candidate;
            try
            {
                PublishStateChange(Members.LineHeightAbove);
            }
            catch (Exception exception)
            {
                _ = lineHeightAbove;
                lineHeightAbove = previous;
                try
                {
                    PublishStateChange(Members.LineHeightAbove);
                }
                catch (Exception rollbackException)
                {
                    throw new AggregateException("State transition failed and its rollback also failed.", exception, rollbackException);
                }
                throw;
            }
        }


        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public float LineHeightBelow
        {
            get => lineHeightBelow;
            set => __LS_Set_lineHeightBelow(value);
        }

        private void __LS_Set_lineHeightBelow(float candidate)
        {
            if (lineHeightBelow.Equals(candidate))
            {
                lineHeightBelow = candidate;
                return;
            }

            float previous = lineHeightBelow;
            lineHeightBelow = candidate;
            try
            {
                PublishStateChange(Members.LineHeightBelow);
            }
            catch (Exception exception)
            {
                _ = lineHeightBelow;
                lineHeightBelow = previous;
                try
                {
                    PublishStateChange(Members.LineHeightBelow);
                }
                catch (Exception rollbackException)
                {
                    throw new AggregateException("State transition failed and its rollback also failed.", exception, rollbackException);
                }
                throw;
            }
        }

        protected virtual void __LS_InitializeOwnedStateCore() { StateOwnership.Initialize(this); }
        protected virtual void __LS_VisitOwnedStateCore(IStateOwnershipVisitor visitor) { }
        protected virtual void __LS_BindStateCollectionsCore() { }
        protected virtual void __LS_ValidateDeserializedStateCore() { }
        
        protected virtual bool __LS_ReplayStateMemberCore(IStateMemberReplay source, StateMember member)
        {
            if (source is InlineMedia stateSource)
            {
                if (member == Members.Name)
                {
                    __LS_Set_name(stateSource.name);
                    return true;
                }
                if (member == Members.Size)
                {
                    __LS_Set_size(stateSource.size);
                    return true;
                }
                if (member == Members.BearingOffset)
                {
                    __LS_Set_bearingOffset(stateSource.bearingOffset);
                    return true;
                }
                if (member == Members.Pivot)
                {
                    __LS_Set_pivot(stateSource.pivot);
                    return true;
                }
                if (member == Members.Rotation)
                {
                    __LS_Set_rotation(stateSource.rotation);
                    return true;
                }
                if (member == Members.Advance)
                {
                    __LS_Set_advance(stateSource.advance);
                    return true;
                }
                if (member == Members.LineHeightAbove)
                {
                    __LS_Set_lineHeightAbove(stateSource.lineHeightAbove);
                    return true;
                }
                if (member == Members.LineHeightBelow)
                {
                    __LS_Set_lineHeightBelow(stateSource.lineHeightBelow);
                    return true;
                }
            }

            return false;
        }

        void IStateOwnershipContainer.VisitOwnedState(IStateOwnershipVisitor visitor)
            => __LS_VisitOwnedStateCore(visitor);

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

            InlineMedia copy = __LS_CreateStateCopyCore();
            if (copy != null && copy.GetType() == GetType())
            {
                context.Register(this, copy);
                copy.__LS_CopyStateCore(this, context);
            }
            else
            {
                copy = (InlineMedia)StateCopy.CopyByReflection(this, context);
            }

            copy.__LS_FinishStateCopyCore();
            return copy;
        }

        void IStateCopyable.CopyStateFrom(object source, StateCopyContext context)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (context == null) throw new ArgumentNullException(nameof(context));
            if (source.GetType() != GetType())
                throw new ArgumentException("A state replay requires a source of the same runtime type.", nameof(source));

            __LS_ReplayStateCore(source, context);
        }

        protected virtual InlineMedia __LS_CreateStateCopyCore() => null;

        protected virtual void __LS_CopyStateCore(object source, StateCopyContext context)
        {
            InlineMedia typed = (InlineMedia)source;
            name = typed.name;
            size = typed.size;
            bearingOffset = typed.bearingOffset;
            pivot = typed.pivot;
            rotation = typed.rotation;
            advance = typed.advance;
            lineHeightAbove = typed.lineHeightAbove;
            lineHeightBelow = typed.lineHeightBelow;
        }

        protected virtual void __LS_ReplayStateCore(object source, StateCopyContext context)
        {
            InlineMedia typed = (InlineMedia)source;
            __LS_Set_name(typed.name);
            __LS_Set_size(typed.size);
            __LS_Set_bearingOffset(typed.bearingOffset);
            __LS_Set_pivot(typed.pivot);
            __LS_Set_rotation(typed.rotation);
            __LS_Set_advance(typed.advance);
            __LS_Set_lineHeightAbove(typed.lineHeightAbove);
            __LS_Set_lineHeightBelow(typed.lineHeightBelow);
        }

        protected virtual void __LS_FinishStateCopyCore()
        {
            __LS_InitializeOwnedStateCore();
            __LS_BindStateCollectionsCore();
        }

        public static class Members
        {
            public static readonly StateMember Name = StateMember.Create<InlineMedia>(1);
            public static readonly StateMember Size = StateMember.Create<InlineMedia>(2);
            public static readonly StateMember BearingOffset = StateMember.Create<InlineMedia>(3);
            public static readonly StateMember Pivot = StateMember.Create<InlineMedia>(4);
            public static readonly StateMember Rotation = StateMember.Create<InlineMedia>(5);
            public static readonly StateMember Advance = StateMember.Create<InlineMedia>(6);
            public static readonly StateMember LineHeightAbove = StateMember.Create<InlineMedia>(7);
            public static readonly StateMember LineHeightBelow = StateMember.Create<InlineMedia>(8);
        }

        public static class StateAccess
        {
            public static readonly StateAccessor<InlineMedia, string> Name = new StateAccessor<InlineMedia, string>(Members.Name, "name", __LSOwner => __LSOwner.name, (__LSOwner, __LSValue) => __LSOwner.__LS_Set_name(__LSValue), null, PropertyValueAdapters.Get<string>());
            public static readonly StateAccessor<InlineMedia, Vector2> Size = new StateAccessor<InlineMedia, Vector2>(Members.Size, "size", __LSOwner => __LSOwner.size, (__LSOwner, __LSValue) => __LSOwner.__LS_Set_size(__LSValue), null, PropertyValueAdapters.Get<Vector2>());
            public static readonly StateAccessor<InlineMedia, Vector2> BearingOffset = new StateAccessor<InlineMedia, Vector2>(Members.BearingOffset, "bearingOffset", __LSOwner => __LSOwner.bearingOffset, (__LSOwner, __LSValue) => __LSOwner.__LS_Set_bearingOffset(__LSValue), null, PropertyValueAdapters.Get<Vector2>());
            public static readonly StateAccessor<InlineMedia, Vector2> Pivot = new StateAccessor<InlineMedia, Vector2>(Members.Pivot, "pivot", __LSOwner => __LSOwner.pivot, (__LSOwner, __LSValue) => __LSOwner.__LS_Set_pivot(__LSValue), null, PropertyValueAdapters.Get<Vector2>());
            public static readonly StateAccessor<InlineMedia, float> Rotation = new StateAccessor<InlineMedia, float>(Members.Rotation, "rotation", __LSOwner => __LSOwner.rotation, (__LSOwner, __LSValue) => __LSOwner.__LS_Set_rotation(__LSValue), null, PropertyValueAdapters.Get<float>());
            public static readonly StateAccessor<InlineMedia, float> Advance = new StateAccessor<InlineMedia, float>(Members.Advance, "advance", __LSOwner => __LSOwner.advance, (__LSOwner, __LSValue) => __LSOwner.__LS_Set_advance(__LSValue), null, PropertyValueAdapters.Get<float>());
            public static readonly StateAccessor<InlineMedia, float> LineHeightAbove = new StateAccessor<InlineMedia, float>(Members.LineHeightAbove, "lineHeightAbove", __LSOwner => __LSOwner.lineHeightAbove, (__LSOwner, __LSValue) => __LSOwner.__LS_Set_lineHeightAbove(__LSValue), null, PropertyValueAdapters.Get<float>());
            public static readonly StateAccessor<InlineMedia, float> LineHeightBelow = new StateAccessor<InlineMedia, float>(Members.LineHeightBelow, "lineHeightBelow", __LSOwner => __LSOwner.lineHeightBelow, (__LSOwner, __LSValue) => __LSOwner.__LS_Set_lineHeightBelow(__LSValue), null, PropertyValueAdapters.Get<float>());
            private static readonly StateAccessor[] __lsOwnAccess = new StateAccessor[] { Name, Size, BearingOffset, Pivot, Rotation, Advance, LineHeightAbove, LineHeightBelow };
            public static readonly StateAccessor[] All = __lsOwnAccess;
            private static readonly StateAccessor[] __lsOwnMarked = StateAccessors.None;
            public static readonly StateAccessor[] Marked = __lsOwnMarked;

        }

        public static class PropertyAccess
        {
            private static readonly IPropertyReader[] __lsOwnProperties = new IPropertyReader[] { StateAccess.Name, StateAccess.Size, StateAccess.BearingOffset, StateAccess.Pivot, StateAccess.Rotation, StateAccess.Advance, StateAccess.LineHeightAbove, StateAccess.LineHeightBelow };
            public static readonly IPropertyReader[] __LS_Table = __lsOwnProperties;

        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public struct __LS_ValueSnapshot
        {
            internal InlineMedia value;
            internal string state_name;
            internal Vector2 state_size;
            internal Vector2 state_bearingOffset;
            internal Vector2 state_pivot;
            internal float state_rotation;
            internal float state_advance;
            internal float state_lineHeightAbove;
            internal float state_lineHeightBelow;
            public bool StateEquals(InlineMedia current)
            {
                if (current == null) return value == null;
                if (value == null) return false;
                if (!ReferenceEquals(value, current)) return false;
                if (!string.Equals(state_name, current.name, StringComparison.Ordinal)) return false;
                if (!ValueEquality<Vector2>.Same(state_size, current.size)) return false;
                if (!ValueEquality<Vector2>.Same(state_bearingOffset, current.bearingOffset)) return false;
                if (!ValueEquality<Vector2>.Same(state_pivot, current.pivot)) return false;
                if (!state_rotation.Equals(current.rotation)) return false;
                if (!state_advance.Equals(current.advance)) return false;
                if (!state_lineHeightAbove.Equals(current.lineHeightAbove)) return false;
                if (!state_lineHeightBelow.Equals(current.lineHeightBelow)) return false;
                return true;
            }

            public bool StateEquals(in __LS_ValueSnapshot current)
            {
                if ((value == null) != (current.value == null)) return false;
                if (value == null) return true;
                if (!ReferenceEquals(value, current.value)) return false;
                if (!string.Equals(state_name, current.state_name, StringComparison.Ordinal)) return false;
                if (!ValueEquality<Vector2>.Same(state_size, current.state_size)) return false;
                if (!ValueEquality<Vector2>.Same(state_bearingOffset, current.state_bearingOffset)) return false;
                if (!ValueEquality<Vector2>.Same(state_pivot, current.state_pivot)) return false;
                if (!state_rotation.Equals(current.state_rotation)) return false;
                if (!state_advance.Equals(current.state_advance)) return false;
                if (!state_lineHeightAbove.Equals(current.state_lineHeightAbove)) return false;
                if (!state_lineHeightBelow.Equals(current.state_lineHeightBelow)) return false;
                return true;
            }

            public InlineMedia Restore()
            {
                if (value == null) return null;
                value.__LS_RestoreValueSnapshot(this);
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
                state_name = source.state_name;
                state_size = source.state_size;
                state_bearingOffset = source.state_bearingOffset;
                state_pivot = source.state_pivot;
                state_rotation = source.state_rotation;
                state_advance = source.state_advance;
                state_lineHeightAbove = source.state_lineHeightAbove;
                state_lineHeightBelow = source.state_lineHeightBelow;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public readonly struct __LS_ValueSnapshotStrategy : IStateCollectionElementSnapshot<InlineMedia, __LS_ValueSnapshot>
        {
            public void Capture(InlineMedia value, ref __LS_ValueSnapshot snapshot)
            {
                if (value == null) { snapshot = default; return; }
                value.__LS_CaptureValueSnapshot(ref snapshot);
            }

            public void CopySnapshot(in __LS_ValueSnapshot source, ref __LS_ValueSnapshot destination)
                => destination.CopyFrom(source);

            public bool StateEquals(InlineMedia value, in __LS_ValueSnapshot snapshot)
                => snapshot.StateEquals(value);

            public bool SnapshotEquals(in __LS_ValueSnapshot previous, in __LS_ValueSnapshot current)
                => previous.StateEquals(current);

            public bool SnapshotValuesEqual(in __LS_ValueSnapshot previous, in __LS_ValueSnapshot current)
                => __LS_ValueEquals(previous.value, current.value);

            public InlineMedia Restore(in __LS_ValueSnapshot snapshot)
                => snapshot.Restore();

            public InlineMedia SnapshotValue(in __LS_ValueSnapshot snapshot)
                => snapshot.value;

            public bool ValuesEqual(InlineMedia previous, InlineMedia current)
                => __LS_ValueEquals(previous, current);
        }

        protected internal void __LS_CaptureValueSnapshot(ref __LS_ValueSnapshot snapshot)
        {
            snapshot.value = this;
            snapshot.state_name = name;
            snapshot.state_size = size;
            snapshot.state_bearingOffset = bearingOffset;
            snapshot.state_pivot = pivot;
            snapshot.state_rotation = rotation;
            snapshot.state_advance = advance;
            snapshot.state_lineHeightAbove = lineHeightAbove;
            snapshot.state_lineHeightBelow = lineHeightBelow;
        }

        protected internal void __LS_RestoreValueSnapshot(in __LS_ValueSnapshot snapshot)
        {
            name = snapshot.state_name;
            size = snapshot.state_size;
            bearingOffset = snapshot.state_bearingOffset;
            pivot = snapshot.state_pivot;
            rotation = snapshot.state_rotation;
            advance = snapshot.state_advance;
            lineHeightAbove = snapshot.state_lineHeightAbove;
            lineHeightBelow = snapshot.state_lineHeightBelow;
        }

        internal static bool __LS_ValueEquals(InlineMedia previous, InlineMedia current)
            => ReferenceEquals(previous, current);

    }
}

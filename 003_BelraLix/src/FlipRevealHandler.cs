using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// Flips glyphs open horizontally or vertically.
    /// </summary>
    [Serializable]
    [TypeGroup("Physical", 4)]
    [TypeDescription("Flips glyphs open horizontally or vertically.")]
    public sealed class FlipRevealHandler : GeometricRevealHandler, IStateAccessSource, IPropertySource
    {
        [Tooltip("Axis the glyph starts collapsed along: Horizontal opens it from zero width, Vertical from zero height.")]
        [SerializeField, StateProperty]
        private RevealFlipAxis axis;

        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        public override void Apply(in RevealGlyphInfo info)
        {
            float clamped = Mathf.Clamp01(Progress(in info));
            float eased = Mathf.Sin(clamped * Mathf.PI * 0.5f);
            ApplyScale(in info, axis == RevealFlipAxis.Horizontal ? eased : 1f, axis == RevealFlipAxis.Vertical ? eased : 1f);
            ApplyFade(in info, clamped);
        }

        public static class Members
        {
            public static readonly StateMember Axis = StateMember.Create<FlipRevealHandler>(1);
        }

        public static class StateAccess
        {
            public static readonly StateAccessor<FlipRevealHandler, RevealFlipAxis> Axis = new StateAccessor<FlipRevealHandler, RevealFlipAxis>(Members.Axis, "axis", owner => owner.axis, (owner, value) => owner.__LS_Set_axis(value), null, PropertyValueAdapters.Enum<RevealFlipAxis>(value => (long)value, value => (RevealFlipAxis)value));
            private static readonly StateAccessor[] __lsOwnAccess = new StateAccessor[]
            {
                Axis
            };

            public static readonly StateAccessor[] All = StateArray.Concat(GeometricRevealHandler.StateAccess.All, __lsOwnAccess);
            private static readonly StateAccessor[] __lsOwnMarked = StateAccessors.None;

            public static readonly StateAccessor[] Marked = StateArray.Concat(GeometricRevealHandler.StateAccess.Marked, __lsOwnMarked);
        }

        StateAccessor[] IStateAccessSource.StateAccessors => StateAccess.All;
        StateAccessor[] IStateAccessSource.MarkedStateAccessors => StateAccess.Marked;

        public static class PropertyAccess
        {
            private static readonly IPropertyReader[] __lsOwnProperties = new IPropertyReader[]
            {
                StateAccess.Axis
            };

            public static readonly IPropertyReader[] __LS_Table = StateArray.Concat(GeometricRevealHandler.PropertyAccess.__LS_Table, __lsOwnProperties);
        }

        IPropertyReader[] IPropertySource.PropertyAccessors => PropertyAccess.__LS_Table;
        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public RevealFlipAxis Axis
        {
            get => axis;
            set => __LS_Set_axis(value);
        }

        private void __LS_Set_axis(RevealFlipAxis candidate)
        {
            if (ValueEquality<RevealFlipAxis>.Same(axis, candidate))
            {
                axis = candidate;
                return;
            }
            var previousValue = axis;
            axis = candidate;
            try
            {
                PublishStateChange(Members.Axis);
            }
            catch (Exception failure)
            {
                _ = axis;
                axis = previousValue;
                try
                {
                    PublishStateChange(Members.Axis);
                }
                catch (Exception rollbackFailure)
                {
                    throw new AggregateException("State transition failed and its rollback also failed.", failure, rollbackFailure);
                }

                throw;
            }
        }

        protected override void __LS_InitializeOwnedStateCore() => StateOwnership.Initialize(this);

        protected override void __LS_VisitOwnedStateCore(IStateOwnershipVisitor visitor)
        {
            base.__LS_VisitOwnedStateCore(visitor);
        }

        protected override void __LS_BindStateCollectionsCore()
        {
            base.__LS_BindStateCollectionsCore();
        }

        protected override void __LS_ValidateDeserializedStateCore()
        {
            base.__LS_ValidateDeserializedStateCore();
        }

        protected override bool __LS_ReplayStateMemberCore(IStateMemberReplay source, StateMember member)
        {
            if (source is FlipRevealHandler typedSource)
            {
                if (member == Members.Axis)
                {
                    __LS_Set_axis(typedSource.axis);
                    return true;
                }
            }

            return base.__LS_ReplayStateMemberCore(source, member);
        }

        protected override RevealHandler __LS_CreateStateCopyCore() => new FlipRevealHandler();

        protected override void __LS_CopyStateCore(object source, StateCopyContext context)
        {
            base.__LS_CopyStateCore(source, context);
            var typedSource = (FlipRevealHandler)source;
            axis = typedSource.axis;
        }

        protected override void __LS_ReplayStateCore(object source, StateCopyContext context)
        {
            base.__LS_ReplayStateCore(source, context);
            var typedSource = (FlipRevealHandler)source;
            __LS_Set_axis(typedSource.axis);
        }

        /// <summary>
        /// Captures the owned and inherited state fields of this state object.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public struct __LS_ValueSnapshot
        {
            internal FlipRevealHandler value;
            internal GeometricRevealHandler.__LS_ValueSnapshot baseState;
            internal RevealFlipAxis state_axis;

            public bool StateEquals(FlipRevealHandler current)
            {
                if (current == null)
                    return value == null;

                if (value == null)
                    return false;

                if (!ReferenceEquals(value, current))
                    return false;

                if (!baseState.StateEquals(current))
                    return false;

                if (!ValueEquality<RevealFlipAxis>.Same(state_axis, current.axis))
                    return false;

                return true;
            }

            public bool StateEquals(in FlipRevealHandler.__LS_ValueSnapshot current)
            {
                if ((value == null) != (current.value == null))
                    return false;

                if (value == null)
                    return true;

                if (!ReferenceEquals(value, current.value))
                    return false;
                if (!baseState.StateEquals(in current.baseState))
                        return false;

                if (!ValueEquality<RevealFlipAxis>.Same(state_axis, current.state_axis))
                        return false;

                return true;
            }

            public FlipRevealHandler Restore()
            {
                if (value == null)
                    return null;

                value.__LS_RestoreValueSnapshot(in this);
                value.__LS_BindStateCollectionsCore();
                return value;
            }

            public void CopyFrom(in FlipRevealHandler.__LS_ValueSnapshot source)
            {
                if (source.value == null)
                {
                    this = default;
                    return;
                }

                value = source.value;
                baseState.CopyFrom(in source.baseState);
                state_axis = source.state_axis;
            }
        }

        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public readonly struct __LS_ValueSnapshotStrategy : IStateCollectionElementSnapshot<FlipRevealHandler, FlipRevealHandler.__LS_ValueSnapshot>
        {
            public void Capture(FlipRevealHandler value, ref FlipRevealHandler.__LS_ValueSnapshot snapshot)
            {
                if (value == null)
                {
                    snapshot = default;
                    return;
                }

                value.__LS_CaptureValueSnapshot(ref snapshot);
            }

            public void CopySnapshot(in FlipRevealHandler.__LS_ValueSnapshot source, ref FlipRevealHandler.__LS_ValueSnapshot destination)
            {
                destination.CopyFrom(in source);
            }

            public bool StateEquals(FlipRevealHandler value, in FlipRevealHandler.__LS_ValueSnapshot snapshot)
                => snapshot.StateEquals(value);

            public bool SnapshotEquals(in FlipRevealHandler.__LS_ValueSnapshot previous, in FlipRevealHandler.__LS_ValueSnapshot current)
                => previous.StateEquals(in current);

            public bool SnapshotValuesEqual(in FlipRevealHandler.__LS_ValueSnapshot previous, in FlipRevealHandler.__LS_ValueSnapshot current)
                => __LS_ValueEquals(previous.value, current.value);

            public FlipRevealHandler Restore(in FlipRevealHandler.__LS_ValueSnapshot snapshot)
                => snapshot.Restore();

            public FlipRevealHandler SnapshotValue(in FlipRevealHandler.__LS_ValueSnapshot snapshot)
                => snapshot.value;

            public bool ValuesEqual(FlipRevealHandler previous, FlipRevealHandler current)
                => __LS_ValueEquals(previous, current);

            void IStateCollectionElementSnapshot<FlipRevealHandler, FlipRevealHandler.__LS_ValueSnapshot>.CopySnapshot(in FlipRevealHandler.__LS_ValueSnapshot source, ref FlipRevealHandler.__LS_ValueSnapshot destination)
                => CopySnapshot(in source, ref destination);

            bool IStateCollectionElementSnapshot<FlipRevealHandler, FlipRevealHandler.__LS_ValueSnapshot>.StateEquals(FlipRevealHandler value, in FlipRevealHandler.__LS_ValueSnapshot snapshot)
                => StateEquals(value, in snapshot);

            bool IStateCollectionElementSnapshot<FlipRevealHandler, FlipRevealHandler.__LS_ValueSnapshot>.SnapshotEquals(in FlipRevealHandler.__LS_ValueSnapshot previous, in FlipRevealHandler.__LS_ValueSnapshot current)
                => SnapshotEquals(in previous, in current);

            bool IStateCollectionElementSnapshot<FlipRevealHandler, FlipRevealHandler.__LS_ValueSnapshot>.SnapshotValuesEqual(in FlipRevealHandler.__LS_ValueSnapshot previous, in FlipRevealHandler.__LS_ValueSnapshot current)
                => SnapshotValuesEqual(in previous, in current);

            FlipRevealHandler IStateCollectionElementSnapshot<FlipRevealHandler, FlipRevealHandler.__LS_ValueSnapshot>.Restore(in FlipRevealHandler.__LS_ValueSnapshot snapshot)
                => Restore(in snapshot);

            FlipRevealHandler IStateCollectionElementSnapshot<FlipRevealHandler, FlipRevealHandler.__LS_ValueSnapshot>.SnapshotValue(in FlipRevealHandler.__LS_ValueSnapshot snapshot)
                => SnapshotValue(in snapshot);
        }

        internal void __LS_CaptureValueSnapshot(ref FlipRevealHandler.__LS_ValueSnapshot snapshot)
        {
            snapshot.value = this;
            base.__LS_CaptureValueSnapshot(ref snapshot.baseState);
            snapshot.state_axis = axis;
        }

        internal void __LS_RestoreValueSnapshot(in FlipRevealHandler.__LS_ValueSnapshot snapshot)
        {
            base.__LS_RestoreValueSnapshot(in snapshot.baseState);
            axis = snapshot.state_axis;
        }

        internal static bool __LS_ValueEquals(FlipRevealHandler previous, FlipRevealHandler current)
            => ReferenceEquals(previous, current);

    }
}

using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// Stretches glyphs into their final proportions.
    /// </summary>
    [Serializable]
    [TypeGroup("Physical", 5)]
    [TypeDescription("Stretches glyphs into their final proportions.")]
    public sealed class StretchRevealHandler : GeometricRevealHandler, IStateAccessSource, IPropertySource
    {
        [Tooltip("Horizontal scale a glyph starts at; 1 is its final width.")]
        [SerializeField, StateProperty]
        private float startWidth = 0.35f;

        [Tooltip("Vertical scale a glyph starts at; 1 is its final height.")]
        [SerializeField, StateProperty]
        private float startHeight = 1.65f;

        /// <summary>
        /// Initializes a new instance of <see cref="StretchRevealHandler"/> with default pivot
        /// at bottom-center (0.5, 0).
        /// </summary>
        public StretchRevealHandler()
        {
            Pivot = new Vector2(0.5f, 0f);
        }

        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        public override void Apply(in RevealGlyphInfo info)
        {
            float progress = Progress(in info);
            ApplyScale(in info, Mathf.LerpUnclamped(startWidth, 1f, progress), Mathf.LerpUnclamped(startHeight, 1f, progress));
            ApplyFade(in info, progress);
        }

        public static class Members
        {
            public static readonly StateMember StartWidth = StateMember.Create<StretchRevealHandler>(1);
            public static readonly StateMember StartHeight = StateMember.Create<StretchRevealHandler>(2);
        }

        public static class StateAccess
        {
            public static readonly StateAccessor<StretchRevealHandler, float> StartWidth = new StateAccessor<StretchRevealHandler, float>(Members.StartWidth, "startWidth", owner => owner.startWidth, (owner, value) => owner.__LS_Set_startWidth(value), null, PropertyValueAdapters.Get<float>());
            public static readonly StateAccessor<StretchRevealHandler, float> StartHeight = new StateAccessor<StretchRevealHandler, float>(Members.StartHeight, "startHeight", owner => owner.startHeight, (owner, value) => owner.__LS_Set_startHeight(value), null, PropertyValueAdapters.Get<float>());
            private static readonly StateAccessor[] __lsOwnAccess = new StateAccessor[]
            {
                StartWidth,
                StartHeight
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
                StateAccess.StartWidth,
                StateAccess.StartHeight
            };

            public static readonly IPropertyReader[] __LS_Table = StateArray.Concat(GeometricRevealHandler.PropertyAccess.__LS_Table, __lsOwnProperties);
        }

        IPropertyReader[] IPropertySource.PropertyAccessors => PropertyAccess.__LS_Table;
        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public float StartWidth
        {
            get => startWidth;
            set => __LS_Set_startWidth(value);
        }

        private void __LS_Set_startWidth(float candidate)
        {
            if (startWidth.Equals(candidate))
            {
                startWidth = candidate;
                return;
            }
            var previousValue = startWidth;
            startWidth = candidate;
            try
            {
                PublishStateChange(Members.StartWidth);
            }
            catch (Exception failure)
            {
                _ = startWidth;
                startWidth = previousValue;
                try
                {
                    PublishStateChange(Members.StartWidth);
                }
                catch (Exception rollbackFailure)
                {
                    throw new AggregateException("State transition failed and its rollback also failed.", failure, rollbackFailure);
                }

                throw;
            }
        }

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public float StartHeight
        {
            get => startHeight;
            set => __LS_Set_startHeight(value);
        }

        private void __LS_Set_startHeight(float candidate)
        {
            if (startHeight.Equals(candidate))
            {
                startHeight = candidate;
                return;
            }
            var previousValue = startHeight;
            startHeight = candidate;
            try
            {
                PublishStateChange(Members.StartHeight);
            }
            catch (Exception failure)
            {
                _ = startHeight;
                startHeight = previousValue;
                try
                {
                    PublishStateChange(Members.StartHeight);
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
            if (source is StretchRevealHandler typedSource)
            {
                if (member == Members.StartWidth)
                {
                    __LS_Set_startWidth(typedSource.startWidth);
                    return true;
                }
                if (member == Members.StartHeight)
                {
                    __LS_Set_startHeight(typedSource.startHeight);
                    return true;
                }
            }

            return base.__LS_ReplayStateMemberCore(source, member);
        }

        protected override RevealHandler __LS_CreateStateCopyCore() => new StretchRevealHandler();

        protected override void __LS_CopyStateCore(object source, StateCopyContext context)
        {
            base.__LS_CopyStateCore(source, context);
            var typedSource = (StretchRevealHandler)source;
            startWidth = typedSource.startWidth;
            startHeight = typedSource.startHeight;
        }

        protected override void __LS_ReplayStateCore(object source, StateCopyContext context)
        {
            base.__LS_ReplayStateCore(source, context);
            var typedSource = (StretchRevealHandler)source;
            __LS_Set_startWidth(typedSource.startWidth);
            __LS_Set_startHeight(typedSource.startHeight);
        }

        /// <summary>
        /// Captures the owned and inherited state fields of this state object.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public struct __LS_ValueSnapshot
        {
            internal StretchRevealHandler value;
            internal GeometricRevealHandler.__LS_ValueSnapshot baseState;
            internal float state_startWidth;
            internal float state_startHeight;

            public bool StateEquals(StretchRevealHandler current)
            {
                if (current == null)
                    return value == null;

                if (value == null)
                    return false;

                if (!ReferenceEquals(value, current))
                    return false;

                if (!baseState.StateEquals(current))
                    return false;

                if (!state_startWidth.Equals(current.startWidth))
                    return false;
                if (!state_startHeight.Equals(current.startHeight))
                    return false;

                return true;
            }

            public bool StateEquals(in StretchRevealHandler.__LS_ValueSnapshot current)
            {
                if ((value == null) != (current.value == null))
                    return false;

                if (value == null)
                    return true;

                if (!ReferenceEquals(value, current.value))
                    return false;
                if (!baseState.StateEquals(in current.baseState))
                        return false;

                if (!state_startWidth.Equals(current.state_startWidth))
                        return false;

                if (!state_startHeight.Equals(current.state_startHeight))
                        return false;

                return true;
            }

            public StretchRevealHandler Restore()
            {
                if (value == null)
                    return null;

                value.__LS_RestoreValueSnapshot(in this);
                value.__LS_BindStateCollectionsCore();
                return value;
            }

            public void CopyFrom(in StretchRevealHandler.__LS_ValueSnapshot source)
            {
                if (source.value == null)
                {
                    this = default;
                    return;
                }

                value = source.value;
                baseState.CopyFrom(in source.baseState);
                state_startWidth = source.state_startWidth;
                state_startHeight = source.state_startHeight;
            }
        }

        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public readonly struct __LS_ValueSnapshotStrategy : IStateCollectionElementSnapshot<StretchRevealHandler, StretchRevealHandler.__LS_ValueSnapshot>
        {
            public void Capture(StretchRevealHandler value, ref StretchRevealHandler.__LS_ValueSnapshot snapshot)
            {
                if (value == null)
                {
                    snapshot = default;
                    return;
                }

                value.__LS_CaptureValueSnapshot(ref snapshot);
            }

            public void CopySnapshot(in StretchRevealHandler.__LS_ValueSnapshot source, ref StretchRevealHandler.__LS_ValueSnapshot destination)
            {
                destination.CopyFrom(in source);
            }

            public bool StateEquals(StretchRevealHandler value, in StretchRevealHandler.__LS_ValueSnapshot snapshot)
                => snapshot.StateEquals(value);

            public bool SnapshotEquals(in StretchRevealHandler.__LS_ValueSnapshot previous, in StretchRevealHandler.__LS_ValueSnapshot current)
                => previous.StateEquals(in current);

            public bool SnapshotValuesEqual(in StretchRevealHandler.__LS_ValueSnapshot previous, in StretchRevealHandler.__LS_ValueSnapshot current)
                => __LS_ValueEquals(previous.value, current.value);

            public StretchRevealHandler Restore(in StretchRevealHandler.__LS_ValueSnapshot snapshot)
                => snapshot.Restore();

            public StretchRevealHandler SnapshotValue(in StretchRevealHandler.__LS_ValueSnapshot snapshot)
                => snapshot.value;

            public bool ValuesEqual(StretchRevealHandler previous, StretchRevealHandler current)
                => __LS_ValueEquals(previous, current);

            void IStateCollectionElementSnapshot<StretchRevealHandler, StretchRevealHandler.__LS_ValueSnapshot>.CopySnapshot(in StretchRevealHandler.__LS_ValueSnapshot source, ref StretchRevealHandler.__LS_ValueSnapshot destination)
                => CopySnapshot(in source, ref destination);

            bool IStateCollectionElementSnapshot<StretchRevealHandler, StretchRevealHandler.__LS_ValueSnapshot>.StateEquals(StretchRevealHandler value, in StretchRevealHandler.__LS_ValueSnapshot snapshot)
                => StateEquals(value, in snapshot);

            bool IStateCollectionElementSnapshot<StretchRevealHandler, StretchRevealHandler.__LS_ValueSnapshot>.SnapshotEquals(in StretchRevealHandler.__LS_ValueSnapshot previous, in StretchRevealHandler.__LS_ValueSnapshot current)
                => SnapshotEquals(in previous, in current);

            bool IStateCollectionElementSnapshot<StretchRevealHandler, StretchRevealHandler.__LS_ValueSnapshot>.SnapshotValuesEqual(in StretchRevealHandler.__LS_ValueSnapshot previous, in StretchRevealHandler.__LS_ValueSnapshot current)
                => SnapshotValuesEqual(in previous, in current);

            StretchRevealHandler IStateCollectionElementSnapshot<StretchRevealHandler, StretchRevealHandler.__LS_ValueSnapshot>.Restore(in StretchRevealHandler.__LS_ValueSnapshot snapshot)
                => Restore(in snapshot);

            StretchRevealHandler IStateCollectionElementSnapshot<StretchRevealHandler, StretchRevealHandler.__LS_ValueSnapshot>.SnapshotValue(in StretchRevealHandler.__LS_ValueSnapshot snapshot)
                => SnapshotValue(in snapshot);
        }

        internal void __LS_CaptureValueSnapshot(ref StretchRevealHandler.__LS_ValueSnapshot snapshot)
        {
            snapshot.value = this;
            base.__LS_CaptureValueSnapshot(ref snapshot.baseState);
            snapshot.state_startWidth = startWidth;
            snapshot.state_startHeight = startHeight;
        }

        internal void __LS_RestoreValueSnapshot(in StretchRevealHandler.__LS_ValueSnapshot snapshot)
        {
            base.__LS_RestoreValueSnapshot(in snapshot.baseState);
            startWidth = snapshot.state_startWidth;
            startHeight = snapshot.state_startHeight;
        }

        internal static bool __LS_ValueEquals(StretchRevealHandler previous, StretchRevealHandler current)
            => ReferenceEquals(previous, current);
    }
}

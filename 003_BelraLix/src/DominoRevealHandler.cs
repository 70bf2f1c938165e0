using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Linq.Expressions;
using UnityEngine;

namespace BelraLix {
    /// <summary>Swings glyphs upright from either bottom corner.</summary>
    [Serializable]
    [TypeGroup("Physical", 3)]
    [TypeDescription("Swings glyphs upright from either bottom corner.")]
    public sealed class DominoRevealHandler : EasedRevealHandler, IStateAccessSource, IPropertySource {
        /// <summary>Angle a glyph starts leaning at, in degrees; it swings upright from its bottom corner.</summary>
        [Tooltip("Angle a glyph starts leaning at, in degrees; it swings upright from its bottom corner.")]
        [SerializeField]
        [StateProperty]
        private float angle = 82f;

        /// <summary>Whether the glyph hinges on its bottom-right corner instead of the bottom-left.</summary>
        [Tooltip("Whether the glyph hinges on its bottom-right corner instead of the bottom-left.")]
        [SerializeField]
        [StateProperty]
        private bool fromRight;

        public override void Apply(in RevealGlyphInfo info) {
            float progress = Progress(in info);
            Vector2 anchor = fromRight ? new Vector2(1f, 0f) : new Vector2(0f, 0f);

            ApplyRotation(in info, angle * (fromRight ? -1f : 1f) * (1f - progress), anchor);
            ApplyFade(in info, progress);
        }

        #region Generated State

        StateAccessor[] IStateAccessSource.StateAccessors => StateAccess.All;
        StateAccessor[] IStateAccessSource.MarkedStateAccessors => StateAccess.Marked;

        IPropertyReader[] IPropertySource.PropertyAccessors => PropertyAccess.__LS_Table;

        internal void __LS_CaptureValueSnapshot(ref __LS_ValueSnapshot snapshot) {
            snapshot.value = this;
            base.__LS_CaptureValueSnapshot(ref snapshot.baseState);
            snapshot.state_angle = angle;
            snapshot.state_fromRight = fromRight;
        }

        internal void __LS_RestoreValueSnapshot(in __LS_ValueSnapshot snapshot) {
            base.__LS_RestoreValueSnapshot(in snapshot.baseState);
            angle = snapshot.state_angle;
            fromRight = snapshot.state_fromRight;
        }

        internal static bool __LS_ValueEquals(DominoRevealHandler previous, DominoRevealHandler current) => ReferenceEquals(previous, current);
        #region Property: Angle

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public float Angle {
            get => angle;
            set => __LS_Set_angle( value);
        }

        private void __LS_Set_angle(float candidate) {
            if (angle.Equals(candidate)) {
                angle = candidate;
                return;
            }

            float previous = angle;
            angle = candidate;
            try {
                PublishStateChange(Members.Angle);
            } catch (Exception publicationFailure) {
                _ = angle;
                angle = previous;
                try {
                    PublishStateChange(Members.Angle);
                } catch (Exception rollbackFailure) {
                    throw new AggregateException(
                        "State transition failed and its rollback also failed.",
                        publicationFailure,
                        rollbackFailure);
                }
                throw;
            }
        }

        #endregion

        #region Property: FromRight

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public bool FromRight {
            get => fromRight;
            set => __LS_Set_fromRight( value);
        }

        private void __LS_Set_fromRight(bool candidate) {
            if (ValueEquality<bool>.Same(fromRight, candidate)) {
                fromRight = candidate;
                return;
            }

            bool previous = fromRight;
            fromRight = candidate;
            try {
                PublishStateChange(Members.FromRight);
            } catch (Exception publicationFailure) {
                _ = fromRight;
                fromRight = previous;
                try {
                    PublishStateChange(Members.FromRight);
                } catch (Exception rollbackFailure) {
                    throw new AggregateException(
                        "State transition failed and its rollback also failed.",
                        publicationFailure,
                        rollbackFailure);
                }
                throw;
            }
        }

        #endregion

        public static class Members {
            public static readonly StateMember Angle = StateMember.Create<DominoRevealHandler>(1);
            public static readonly StateMember FromRight = StateMember.Create<DominoRevealHandler>(2);
        }

        public static class StateAccess {
            public static readonly StateAccessor<DominoRevealHandler, float> Angle =
                new StateAccessor<DominoRevealHandler, float>(
                    Members.Angle,
                    "angle",
                    static __lsOwner => __lsOwner.angle,
                    static (__lsOwner, __lsValue) => __lsOwner.__LS_Set_angle(__lsValue),
                    null,
                    PropertyValueAdapters.Get<float>());
            public static readonly StateAccessor<DominoRevealHandler, bool> FromRight =
                new StateAccessor<DominoRevealHandler, bool>(
                    Members.FromRight,
                    "fromRight",
                    static __lsOwner => __lsOwner.fromRight,
                    static (__lsOwner, __lsValue) => __lsOwner.__LS_Set_fromRight(__lsValue),
                    null,
                    PropertyValueAdapters.Get<bool>());
            private static readonly StateAccessor[] __lsOwnAccess = new StateAccessor[] {Angle, FromRight};
            public static readonly StateAccessor[] All = StateArray.Concat(EasedRevealHandler.StateAccess.All, __lsOwnAccess);
            private static readonly StateAccessor[] __lsOwnMarked = StateAccessors.None;
            public static readonly StateAccessor[] Marked = StateArray.Concat(EasedRevealHandler.StateAccess.Marked, __lsOwnMarked);
        }

        public static class PropertyAccess {
            private static readonly IPropertyReader[] __lsOwnProperties = new IPropertyReader[] {
                StateAccess.Angle, StateAccess.FromRight
            };
            public static readonly IPropertyReader[] __LS_Table = StateArray.Concat(EasedRevealHandler.PropertyAccess.__LS_Table, __lsOwnProperties);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public struct __LS_ValueSnapshot {
            internal DominoRevealHandler value;
            internal EasedRevealHandler.__LS_ValueSnapshot baseState;
            internal float state_angle;
            internal bool state_fromRight;
            public bool StateEquals(DominoRevealHandler current) {
                if (current == null) {
                    return value == null;
                }

                if (value == null) {
                    return false;
                } if (!ReferenceEquals(value, current)) {
                        return false;
                    }
                if (!baseState.StateEquals(current)) {
                    return false;
                }
                if (!state_angle.Equals(current.angle)) {
                    return false;
                }
                if (!ValueEquality<bool>.Same(state_fromRight, current.fromRight)) {
                    return false;
                }

                return true;
            }

            public bool StateEquals(in __LS_ValueSnapshot current) {
                if ((value == null) != (current.value == null)) {
                    return false;
                }

                if (value == null) {
                    return true;
                } if (!ReferenceEquals(value, current.value)) {
                        return false;
                    }
                if (!baseState.StateEquals(in current.baseState)) {
                    return false;
                }
                if (!state_angle.Equals(current.state_angle)) {
                    return false;
                }
                if (!ValueEquality<bool>.Same(state_fromRight, current.state_fromRight)) {
                    return false;
                }

                return true;
            }

            public DominoRevealHandler Restore() {
                if (value == null) {
                    return null;
                }

                value.__LS_RestoreValueSnapshot(in this);
                value.__LS_BindStateCollectionsCore();
                return value;
            }

            public void CopyFrom(in __LS_ValueSnapshot source) {
                if (source.value == null) {
                    this = default;
                    return;
                }

                value = source.value;
                baseState.CopyFrom(in source.baseState);
                state_angle = source.state_angle;
                state_fromRight = source.state_fromRight;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public readonly struct __LS_ValueSnapshotStrategy : IStateCollectionElementSnapshot<DominoRevealHandler, __LS_ValueSnapshot> {
            public void Capture(DominoRevealHandler value, ref __LS_ValueSnapshot snapshot) {
                if (value == null) {
                    snapshot = default;
                    return;
                }

                value.__LS_CaptureValueSnapshot(ref snapshot);
            }

            public void CopySnapshot(in __LS_ValueSnapshot source, ref __LS_ValueSnapshot destination) {
                destination.CopyFrom(in source);
            }

            public bool StateEquals(DominoRevealHandler value, in __LS_ValueSnapshot snapshot) {
                __LS_ValueSnapshot capturedState = snapshot;
                return capturedState.StateEquals(value);
            }

            public bool SnapshotEquals(in __LS_ValueSnapshot previous, in __LS_ValueSnapshot current) {
                __LS_ValueSnapshot capturedState = previous;
                return capturedState.StateEquals(in current);
            }

            public bool SnapshotValuesEqual(in __LS_ValueSnapshot previous, in __LS_ValueSnapshot current) {
                return DominoRevealHandler.__LS_ValueEquals(previous.value, current.value);
            }

            public DominoRevealHandler Restore(in __LS_ValueSnapshot snapshot) {
                __LS_ValueSnapshot capturedState = snapshot;
                return capturedState.Restore();
            }

            public DominoRevealHandler SnapshotValue(in __LS_ValueSnapshot snapshot) {
                return snapshot.value;
            }

            public bool ValuesEqual(DominoRevealHandler previous, DominoRevealHandler current) =>
                DominoRevealHandler.__LS_ValueEquals(previous, current);
            void IStateCollectionElementSnapshot<DominoRevealHandler, __LS_ValueSnapshot>.CopySnapshot(in __LS_ValueSnapshot source, ref __LS_ValueSnapshot destination) {
                CopySnapshot(in source, ref destination);
            }

            bool IStateCollectionElementSnapshot<DominoRevealHandler, __LS_ValueSnapshot>.StateEquals(DominoRevealHandler value, in __LS_ValueSnapshot snapshot) {
                return StateEquals(value, in snapshot);
            }

            bool IStateCollectionElementSnapshot<DominoRevealHandler, __LS_ValueSnapshot>.SnapshotEquals(in __LS_ValueSnapshot previous, in __LS_ValueSnapshot current) {
                return SnapshotEquals(in previous, in current);
            }

            bool IStateCollectionElementSnapshot<DominoRevealHandler, __LS_ValueSnapshot>.SnapshotValuesEqual(in __LS_ValueSnapshot previous, in __LS_ValueSnapshot current) {
                return SnapshotValuesEqual(in previous, in current);
            }

            DominoRevealHandler IStateCollectionElementSnapshot<DominoRevealHandler, __LS_ValueSnapshot>.Restore(in __LS_ValueSnapshot snapshot) {
                return Restore(in snapshot);
            }

            DominoRevealHandler IStateCollectionElementSnapshot<DominoRevealHandler, __LS_ValueSnapshot>.SnapshotValue(in __LS_ValueSnapshot snapshot) {
                return SnapshotValue(in snapshot);
            }
        }

        protected override void __LS_InitializeOwnedStateCore() {
            StateOwnership.Initialize(this);
        }

        protected override void __LS_VisitOwnedStateCore(IStateOwnershipVisitor visitor) {
            base.__LS_VisitOwnedStateCore(visitor);
        }
        protected override void __LS_BindStateCollectionsCore() {
            base.__LS_BindStateCollectionsCore();
        }

        protected override void __LS_ValidateDeserializedStateCore() {
            base.__LS_ValidateDeserializedStateCore();
        }

        protected override bool __LS_ReplayStateMemberCore(IStateMemberReplay source, StateMember member) {
            if (source is DominoRevealHandler typedSource) {
                if (member == Members.Angle) {
                    __LS_Set_angle(typedSource.angle);
                    return true;
                }
                if (member == Members.FromRight) {
                    __LS_Set_fromRight(typedSource.fromRight);
                    return true;
                }
            }

            return base.__LS_ReplayStateMemberCore(source, member);
        }

        protected override RevealHandler __LS_CreateStateCopyCore() {
            return new DominoRevealHandler();
        }

        protected override void __LS_CopyStateCore(object source, StateCopyContext context) {
            base.__LS_CopyStateCore(source, context);
            DominoRevealHandler typedSource = (DominoRevealHandler)source;
            angle = typedSource.angle;
            fromRight = typedSource.fromRight;
        }

        protected override void __LS_ReplayStateCore(object source, StateCopyContext context) {
            base.__LS_ReplayStateCore(source, context);
            DominoRevealHandler typedSource = (DominoRevealHandler)source;
            __LS_Set_angle(typedSource.angle);
            __LS_Set_fromRight(typedSource.fromRight);
        }

        #endregion
    }
}

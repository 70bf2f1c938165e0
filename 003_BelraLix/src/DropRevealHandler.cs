using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Linq.Expressions;
using BelraLix.Motion;
using UnityEngine;

namespace BelraLix {
    /// <summary>Drops glyphs from above and bounces them onto the baseline.</summary>
    [Serializable]
    [TypeGroup("Physical", 2)]
    [TypeDescription("Drops glyphs from above and bounces them onto the baseline.")]
    public sealed class DropRevealHandler : RevealHandler, IStateAccessSource, IPropertySource {
        /// <summary>Height a glyph drops from, above its final position, in pixels.</summary>
        [Tooltip("Height a glyph drops from, above its final position, in pixels.")]
        [SerializeField]
        [StateProperty]
        private float height = 28f;

        /// <summary>Tilt a glyph starts with, in degrees, straightening as it falls.</summary>
        [Tooltip("Tilt a glyph starts with, in degrees, straightening as it falls.")]
        [SerializeField]
        [StateProperty]
        private float angle = 12f;

        /// <summary>How much the glyph flattens on landing, as a fraction of its size; 0 removes the squash.</summary>
        [Tooltip("How much the glyph flattens on landing, as a fraction of its size; 0 removes the squash.")]
        [Range(0f, 0.8f)]
        [SerializeField]
        [StateProperty]
        private float squash = 0.18f;

        public override void Apply(in RevealGlyphInfo info) {
            float progress = info.Progress;
            float fall = EasingType.OutBounce.Evaluate(progress);

            ApplyOffset(in info, 0f, height * (1f - fall));
            ApplyRotation(in info, angle * (1f - progress), new Vector2(0.5f, 0f));

            float dip = Mathf.Sin(Mathf.Clamp01((progress - 0.65f) / 0.35f) * Mathf.PI) * squash;
            ApplyScale(in info, 1f + dip, 1f - dip, new Vector2(0.5f, 0f));

            ApplyFade(in info, progress);
        }

        #region Generated State

        StateAccessor[] IStateAccessSource.StateAccessors => StateAccess.All;
        StateAccessor[] IStateAccessSource.MarkedStateAccessors => StateAccess.Marked;

        IPropertyReader[] IPropertySource.PropertyAccessors => PropertyAccess.__LS_Table;

        internal void __LS_CaptureValueSnapshot(ref __LS_ValueSnapshot snapshot) {
            snapshot.value = this;
            base.__LS_CaptureValueSnapshot(ref snapshot.baseState);
            snapshot.state_height = height;
            snapshot.state_angle = angle;
            snapshot.state_squash = squash;
        }

        internal void __LS_RestoreValueSnapshot(in __LS_ValueSnapshot snapshot) {
            base.__LS_RestoreValueSnapshot(in snapshot.baseState);
            height = snapshot.state_height;
            angle = snapshot.state_angle;
            squash = snapshot.state_squash;
        }

        internal static bool __LS_ValueEquals(DropRevealHandler previous, DropRevealHandler current) => ReferenceEquals(previous, current);
        #region Property: Height

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public float Height {
            get => height;
            set => __LS_Set_height( value);
        }

        private void __LS_Set_height(float candidate) {
            if (height.Equals(candidate)) {
                height = candidate;
                return;
            }

            float previous = height;
            height = candidate;
            try {
                PublishStateChange(Members.Height);
            } catch (Exception publicationFailure) {
                _ = height;
                height = previous;
                try {
                    PublishStateChange(Members.Height);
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

        #region Property: Squash

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public float Squash {
            get => squash;
            set => __LS_Set_squash( value);
        }

        private void __LS_Set_squash(float candidate) {
            if (squash.Equals(candidate)) {
                squash = candidate;
                return;
            }

            float previous = squash;
            squash = candidate;
            try {
                PublishStateChange(Members.Squash);
            } catch (Exception publicationFailure) {
                _ = squash;
                squash = previous;
                try {
                    PublishStateChange(Members.Squash);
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
            public static readonly StateMember Height = StateMember.Create<DropRevealHandler>(1);
            public static readonly StateMember Angle = StateMember.Create<DropRevealHandler>(2);
            public static readonly StateMember Squash = StateMember.Create<DropRevealHandler>(3);
        }

        public static class StateAccess {
            public static readonly StateAccessor<DropRevealHandler, float> Height =
                new StateAccessor<DropRevealHandler, float>(
                    Members.Height,
                    "height",
                    static __lsOwner => __lsOwner.height,
                    static (__lsOwner, __lsValue) => __lsOwner.__LS_Set_height(__lsValue),
                    null,
                    PropertyValueAdapters.Get<float>());
            public static readonly StateAccessor<DropRevealHandler, float> Angle =
                new StateAccessor<DropRevealHandler, float>(
                    Members.Angle,
                    "angle",
                    static __lsOwner => __lsOwner.angle,
                    static (__lsOwner, __lsValue) => __lsOwner.__LS_Set_angle(__lsValue),
                    null,
                    PropertyValueAdapters.Get<float>());
            public static readonly StateAccessor<DropRevealHandler, float> Squash =
                new StateAccessor<DropRevealHandler, float>(
                    Members.Squash,
                    "squash",
                    static __lsOwner => __lsOwner.squash,
                    static (__lsOwner, __lsValue) => __lsOwner.__LS_Set_squash(__lsValue),
                    null,
                    PropertyValueAdapters.Get<float>());
            private static readonly StateAccessor[] __lsOwnAccess = new StateAccessor[] {Height, Angle, Squash};
            public static readonly StateAccessor[] All = StateArray.Concat(RevealHandler.StateAccess.All, __lsOwnAccess);
            private static readonly StateAccessor[] __lsOwnMarked = StateAccessors.None;
            public static readonly StateAccessor[] Marked = StateArray.Concat(RevealHandler.StateAccess.Marked, __lsOwnMarked);
        }

        public static class PropertyAccess {
            private static readonly IPropertyReader[] __lsOwnProperties = new IPropertyReader[] {
                StateAccess.Height, StateAccess.Angle, StateAccess.Squash
            };
            public static readonly IPropertyReader[] __LS_Table = StateArray.Concat(RevealHandler.PropertyAccess.__LS_Table, __lsOwnProperties);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public struct __LS_ValueSnapshot {
            internal DropRevealHandler value;
            internal RevealHandler.__LS_ValueSnapshot baseState;
            internal float state_height;
            internal float state_angle;
            internal float state_squash;
            public bool StateEquals(DropRevealHandler current) {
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
                if (!state_height.Equals(current.height)) {
                    return false;
                }
                if (!state_angle.Equals(current.angle)) {
                    return false;
                }
                if (!state_squash.Equals(current.squash)) {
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
                if (!state_height.Equals(current.state_height)) {
                    return false;
                }
                if (!state_angle.Equals(current.state_angle)) {
                    return false;
                }
                if (!state_squash.Equals(current.state_squash)) {
                    return false;
                }

                return true;
            }

            public DropRevealHandler Restore() {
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
                state_height = source.state_height;
                state_angle = source.state_angle;
                state_squash = source.state_squash;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public readonly struct __LS_ValueSnapshotStrategy : IStateCollectionElementSnapshot<DropRevealHandler, __LS_ValueSnapshot> {
            public void Capture(DropRevealHandler value, ref __LS_ValueSnapshot snapshot) {
                if (value == null) {
                    snapshot = default;
                    return;
                }

                value.__LS_CaptureValueSnapshot(ref snapshot);
            }

            public void CopySnapshot(in __LS_ValueSnapshot source, ref __LS_ValueSnapshot destination) {
                destination.CopyFrom(in source);
            }

            public bool StateEquals(DropRevealHandler value, in __LS_ValueSnapshot snapshot) {
                __LS_ValueSnapshot capturedState = snapshot;
                return capturedState.StateEquals(value);
            }

            public bool SnapshotEquals(in __LS_ValueSnapshot previous, in __LS_ValueSnapshot current) {
                __LS_ValueSnapshot capturedState = previous;
                return capturedState.StateEquals(in current);
            }

            public bool SnapshotValuesEqual(in __LS_ValueSnapshot previous, in __LS_ValueSnapshot current) {
                return DropRevealHandler.__LS_ValueEquals(previous.value, current.value);
            }

            public DropRevealHandler Restore(in __LS_ValueSnapshot snapshot) {
                __LS_ValueSnapshot capturedState = snapshot;
                return capturedState.Restore();
            }

            public DropRevealHandler SnapshotValue(in __LS_ValueSnapshot snapshot) {
                return snapshot.value;
            }

            public bool ValuesEqual(DropRevealHandler previous, DropRevealHandler current) =>
                DropRevealHandler.__LS_ValueEquals(previous, current);
            void IStateCollectionElementSnapshot<DropRevealHandler, __LS_ValueSnapshot>.CopySnapshot(in __LS_ValueSnapshot source, ref __LS_ValueSnapshot destination) {
                CopySnapshot(in source, ref destination);
            }

            bool IStateCollectionElementSnapshot<DropRevealHandler, __LS_ValueSnapshot>.StateEquals(DropRevealHandler value, in __LS_ValueSnapshot snapshot) {
                return StateEquals(value, in snapshot);
            }

            bool IStateCollectionElementSnapshot<DropRevealHandler, __LS_ValueSnapshot>.SnapshotEquals(in __LS_ValueSnapshot previous, in __LS_ValueSnapshot current) {
                return SnapshotEquals(in previous, in current);
            }

            bool IStateCollectionElementSnapshot<DropRevealHandler, __LS_ValueSnapshot>.SnapshotValuesEqual(in __LS_ValueSnapshot previous, in __LS_ValueSnapshot current) {
                return SnapshotValuesEqual(in previous, in current);
            }

            DropRevealHandler IStateCollectionElementSnapshot<DropRevealHandler, __LS_ValueSnapshot>.Restore(in __LS_ValueSnapshot snapshot) {
                return Restore(in snapshot);
            }

            DropRevealHandler IStateCollectionElementSnapshot<DropRevealHandler, __LS_ValueSnapshot>.SnapshotValue(in __LS_ValueSnapshot snapshot) {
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
            if (source is DropRevealHandler typedSource) {
                if (member == Members.Height) {
                    __LS_Set_height(typedSource.height);
                    return true;
                }
                if (member == Members.Angle) {
                    __LS_Set_angle(typedSource.angle);
                    return true;
                }
                if (member == Members.Squash) {
                    __LS_Set_squash(typedSource.squash);
                    return true;
                }
            }

            return base.__LS_ReplayStateMemberCore(source, member);
        }

        protected override RevealHandler __LS_CreateStateCopyCore() {
            return new DropRevealHandler();
        }

        protected override void __LS_CopyStateCore(object source, StateCopyContext context) {
            base.__LS_CopyStateCore(source, context);
            DropRevealHandler typedSource = (DropRevealHandler)source;
            height = typedSource.height;
            angle = typedSource.angle;
            squash = typedSource.squash;
        }

        protected override void __LS_ReplayStateCore(object source, StateCopyContext context) {
            base.__LS_ReplayStateCore(source, context);
            DropRevealHandler typedSource = (DropRevealHandler)source;
            __LS_Set_height(typedSource.height);
            __LS_Set_angle(typedSource.angle);
            __LS_Set_squash(typedSource.squash);
        }

        #endregion
    }
}

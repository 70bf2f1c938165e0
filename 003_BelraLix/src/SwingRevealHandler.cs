using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// Reveal handler that hangs each glyph from its top edge and swings it in with damped motion.
    /// </summary>
    [Serializable]
    [TypeGroup("Physical", 6)]
    [TypeDescription("Swings glyphs from their top edge with damped motion.")]
    public sealed class SwingRevealHandler : RevealHandler, IStateAccessSource, IPropertySource
    {
        [Tooltip("Angle the glyph starts swung out to, in degrees; each swing is smaller until it hangs straight.")]
        [SerializeField]
        [StateProperty]
        private float angle = 55f;

        [Tooltip("Complete back-and-forth swings before the glyph settles.")]
        [SerializeField, Min(0f)]
        [StateProperty]
        private float oscillations = 1.25f;

        /// <summary>
        /// Swing angle.
        /// </summary>
        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public float Angle
        {
            get { return angle; }
            set { __LS_Set_angle(value); }
        }

        private void __LS_Set_angle(float candidate)
        {
            if (angle.Equals(candidate))
            {
                angle = candidate;
                return;
            }

            float __lsOldValue = angle;
            angle = candidate;
            try
            {
                PublishStateChange(Members.Angle);
            }
            catch (Exception __lsFailure)
            {
                _ = angle; // __lsCurrentValue
                angle = __lsOldValue;
                try
                {
                    PublishStateChange(Members.Angle);
                }
                catch (Exception __lsRollbackFailure)
                {
                    throw new AggregateException("State transition failed and its rollback also failed.", __lsFailure, __lsRollbackFailure);
                }

                throw;
            }
        }

        /// <summary>
        /// Back-and-forth swings before settling.
        /// </summary>
        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public float Oscillations
        {
            get { return oscillations; }
            set { __LS_Set_oscillations(value); }
        }

        private void __LS_Set_oscillations(float candidate)
        {
            if (oscillations.Equals(candidate))
            {
                oscillations = candidate;
                return;
            }

            float __lsOldValue = oscillations;
            oscillations = candidate;
            try
            {
                PublishStateChange(Members.Oscillations);
            }
            catch (Exception __lsFailure)
            {
                _ = oscillations; // __lsCurrentValue
                oscillations = __lsOldValue;
                try
                {
                    PublishStateChange(Members.Oscillations);
                }
                catch (Exception __lsRollbackFailure)
                {
                    throw new AggregateException("State transition failed and its rollback also failed.", __lsFailure, __lsRollbackFailure);
                }

                throw;
            }
        }

        protected override void __LS_InitializeOwnedStateCore()
        {
            StateOwnership.Initialize(this);
        }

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

        /// <summary>
        /// Replays a replicated generated-state command.
        /// </summary>
        protected override bool __LS_ReplayStateMemberCore(IStateMemberReplay source, StateMember member)
        {
            if (source is SwingRevealHandler __lsSource)
            {
                if (member == Members.Angle)
                {
                    __LS_Set_angle(__lsSource.angle);
                    return true;
                }

                if (member == Members.Oscillations)
                {
                    __LS_Set_oscillations(__lsSource.oscillations);
                    return true;
                }
            }

            return base.__LS_ReplayStateMemberCore(source, member);
        }

        /// <summary>
        /// Creates an uninitialized copy of generated state owned by SwingRevealHandler.
        /// </summary>
        protected override RevealHandler __LS_CreateStateCopyCore()
        {
            return new SwingRevealHandler();
        }

        /// <summary>
        /// Copies generated state owned by SwingRevealHandler.
        /// </summary>
        protected override void __LS_CopyStateCore(object source, StateCopyContext context)
        {
            base.__LS_CopyStateCore(source, context);

            SwingRevealHandler __lsSource = (SwingRevealHandler)source;
            angle = __lsSource.angle;
            oscillations = __lsSource.oscillations;
        }

        /// <summary>
        /// Replays generated state owned by SwingRevealHandler.
        /// </summary>
        protected override void __LS_ReplayStateCore(object source, StateCopyContext context)
        {
            base.__LS_ReplayStateCore(source, context);

            SwingRevealHandler __lsSource = (SwingRevealHandler)source;
            __LS_Set_angle(__lsSource.angle);
            __LS_Set_oscillations(__lsSource.oscillations);
        }

        /// <summary>
        /// Generated state member identifiers owned by SwingRevealHandler.
        /// </summary>
        public static class Members
        {
            /// <summary>
            /// Compile-time stable identifier for Angle.
            /// </summary>
            public static readonly StateMember Angle = StateMember.Create<SwingRevealHandler>(1);

            /// <summary>
            /// Compile-time stable identifier for Oscillations.
            /// </summary>
            public static readonly StateMember Oscillations = StateMember.Create<SwingRevealHandler>(2);
        }

        /// <summary>
        /// Inspector-readable state accessors owned by SwingRevealHandler.
        /// </summary>
        public static class StateAccess
        {
            /// <summary>
            /// Inspector state accessor for Angle.
            /// </summary>
            public static readonly StateAccessor<SwingRevealHandler, float> Angle = new StateAccessor<SwingRevealHandler, float>(
                Members.Angle,
                "angle",
                static __lsOwner =>
                {
                    return __lsOwner.angle;
                },
                static (__lsOwner, __lsValue) =>
                {
                    __lsOwner.__LS_Set_angle(__lsValue);
                },
                null,
                PropertyValueAdapters.Get<float>()
            );

            /// <summary>
            /// Inspector state accessor for Oscillations.
            /// </summary>
            public static readonly StateAccessor<SwingRevealHandler, float> Oscillations = new StateAccessor<SwingRevealHandler, float>(
                Members.Oscillations,
                "oscillations",
                static __lsOwner =>
                {
                    return __lsOwner.oscillations;
                },
                static (__lsOwner, __lsValue) =>
                {
                    __lsOwner.__LS_Set_oscillations(__lsValue);
                },
                null,
                PropertyValueAdapters.Get<float>()
            );

            private static readonly StateAccessor[] __lsOwnAccess = new StateAccessor[] { Angle, Oscillations };

            /// <summary>
            /// State accessors owned by SwingRevealHandler.
            /// </summary>
            public static readonly StateAccessor[] All = StateArray.Concat<StateAccessor>(RevealHandler.StateAccess.All, __lsOwnAccess);

            private static readonly StateAccessor[] __lsOwnMarked = StateAccessors.None;

            /// <summary>
            /// Inspector-visible state accessors owned by SwingRevealHandler.
            /// </summary>
            public static readonly StateAccessor[] Marked = StateArray.Concat<StateAccessor>(RevealHandler.StateAccess.Marked, __lsOwnMarked);
        }

        /// <summary>
        /// Inspector-only property readers owned by SwingRevealHandler.
        /// </summary>
        public static class PropertyAccess
        {
            private static readonly IPropertyReader[] __lsOwnProperties = new IPropertyReader[] { StateAccess.Angle, StateAccess.Oscillations };

            /// <summary>
            /// Inspector-only property readers owned by SwingRevealHandler.
            /// </summary>
            public static readonly IPropertyReader[] __LS_Table = StateArray.Concat<IPropertyReader>(RevealHandler.PropertyAccess.__LS_Table, __lsOwnProperties);
        }

        /// <summary>
        /// Generated state snapshot for SwingRevealHandler.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public struct __LS_ValueSnapshot
        {
            internal SwingRevealHandler value;
            internal RevealHandler.__LS_ValueSnapshot baseState;

            internal float state_angle;
            internal float state_oscillations;

            public bool StateEquals(SwingRevealHandler current)
            {
                if (current == null)
                {
                    return value == null;
                }

                if (value == null)
                {
                    return false;
                }

                if ((object)this.value != (object)current)
                {
                    return false;
                }

                if (!baseState.StateEquals((RevealHandler)current))
                {
                    return false;
                }

                if (!state_angle.Equals(current.angle)) return false;
                if (!state_oscillations.Equals(current.oscillations)) return false;

                return true;
            }

            public bool StateEquals(in SwingRevealHandler.__LS_ValueSnapshot current)
            {
                if ((value == null) != (current.value == null))
                {
                    return false;
                }

                if (value == null)
                {
                    return true;
                }

                if ((object)this.value != (object)current.value)
                {
                    return false;
                }

                if (!baseState.StateEquals(current.baseState))
                {
                    return false;
                }

                if (!state_angle.Equals(current.state_angle)) return false;
                if (!state_oscillations.Equals(current.state_oscillations)) return false;

                return true;
            }

            public SwingRevealHandler Restore()
            {
                if (value == null)
                {
                    return null;
                }

                value.__LS_RestoreValueSnapshot(this);
                value.__LS_BindStateCollectionsCore();
                return value;
            }

            /// <summary>
            /// Copies generated state from a published snapshot into this reusable destination.
            /// </summary>
            public void CopyFrom(in SwingRevealHandler.__LS_ValueSnapshot source)
            {
                if (source.value == null)
                {
                    this = default;
                    return;
                }

                value = source.value;
                baseState.CopyFrom(source.baseState);
                state_angle = source.state_angle;
                state_oscillations = source.state_oscillations;
            }
        }

        /// <summary>
        /// Generated state snapshot strategy for SwingRevealHandler.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public readonly struct __LS_ValueSnapshotStrategy : IStateCollectionElementSnapshot<SwingRevealHandler, SwingRevealHandler.__LS_ValueSnapshot>
        {
            public void Capture(SwingRevealHandler value, ref SwingRevealHandler.__LS_ValueSnapshot snapshot)
            {
                if (value == null)
                {
                    snapshot = default;
                    return;
                }

                value.__LS_CaptureValueSnapshot(ref snapshot);
            }

            public void CopySnapshot(in SwingRevealHandler.__LS_ValueSnapshot source, ref SwingRevealHandler.__LS_ValueSnapshot destination)
            {
                destination.CopyFrom(source);
            }

            /// <summary>
            /// Compares a live value with a generated state snapshot.
            /// </summary>
            public bool StateEquals(SwingRevealHandler value, in SwingRevealHandler.__LS_ValueSnapshot snapshot)
            {
                return snapshot.StateEquals(value);
            }

            /// <summary>
            /// Compares two generated state snapshots.
            /// </summary>
            public bool SnapshotEquals(in SwingRevealHandler.__LS_ValueSnapshot previous, in SwingRevealHandler.__LS_ValueSnapshot current)
            {
                return previous.StateEquals(current);
            }

            public bool SnapshotValuesEqual(
                in SwingRevealHandler.__LS_ValueSnapshot previous,
                in SwingRevealHandler.__LS_ValueSnapshot current
            )
            {
                return __LS_ValueEquals(previous.value, current.value);
            }

            public SwingRevealHandler Restore(in SwingRevealHandler.__LS_ValueSnapshot snapshot)
            {
                return snapshot.Restore();
            }

            /// <summary>
            /// Reads the collection element value carried by a generated state snapshot.
            /// </summary>
            public SwingRevealHandler SnapshotValue(in SwingRevealHandler.__LS_ValueSnapshot snapshot)
            {
                return snapshot.value;
            }

            public bool ValuesEqual(SwingRevealHandler previous, SwingRevealHandler current)
            {
                return __LS_ValueEquals(previous, current);
            }

            void IStateCollectionElementSnapshot<SwingRevealHandler, SwingRevealHandler.__LS_ValueSnapshot>.CopySnapshot(
                in SwingRevealHandler.__LS_ValueSnapshot source,
                ref SwingRevealHandler.__LS_ValueSnapshot destination
            )
            {
                CopySnapshot(source, ref destination);
            }

            /// <summary>
            /// Interface adapter for comparing a live value with a generated state snapshot.
            /// </summary>
            bool IStateCollectionElementSnapshot<SwingRevealHandler, SwingRevealHandler.__LS_ValueSnapshot>.StateEquals(
                SwingRevealHandler value,
                in SwingRevealHandler.__LS_ValueSnapshot snapshot
            )
            {
                return StateEquals(value, snapshot);
            }

            /// <summary>
            /// Interface adapter for comparing two generated state snapshots.
            /// </summary>
            bool IStateCollectionElementSnapshot<SwingRevealHandler, SwingRevealHandler.__LS_ValueSnapshot>.SnapshotEquals(
                in SwingRevealHandler.__LS_ValueSnapshot previous,
                in SwingRevealHandler.__LS_ValueSnapshot current
            )
            {
                return SnapshotEquals(previous, current);
            }

            bool IStateCollectionElementSnapshot<SwingRevealHandler, SwingRevealHandler.__LS_ValueSnapshot>.SnapshotValuesEqual(
                in SwingRevealHandler.__LS_ValueSnapshot previous,
                in SwingRevealHandler.__LS_ValueSnapshot current
            )
            {
                return SnapshotValuesEqual(previous, current);
            }

            /// <summary>
            /// Interface adapter for restoring a generated state snapshot.
            /// </summary>
            SwingRevealHandler IStateCollectionElementSnapshot<SwingRevealHandler, SwingRevealHandler.__LS_ValueSnapshot>.Restore(
                in SwingRevealHandler.__LS_ValueSnapshot snapshot
            )
            {
                return Restore(snapshot);
            }

            /// <summary>
            /// Interface adapter for reading a collection element value from a generated state snapshot.
            /// </summary>
            SwingRevealHandler IStateCollectionElementSnapshot<SwingRevealHandler, SwingRevealHandler.__LS_ValueSnapshot>.SnapshotValue(
                in SwingRevealHandler.__LS_ValueSnapshot snapshot
            )
            {
                return SnapshotValue(snapshot);
            }
        }

        internal void __LS_CaptureValueSnapshot(ref SwingRevealHandler.__LS_ValueSnapshot snapshot)
        {
            snapshot.value = this;
            base.__LS_CaptureValueSnapshot(ref snapshot.baseState);

            snapshot.state_angle = angle;
            snapshot.state_oscillations = oscillations;
        }

        internal void __LS_RestoreValueSnapshot(in SwingRevealHandler.__LS_ValueSnapshot snapshot)
        {
            base.__LS_RestoreValueSnapshot(snapshot.baseState);

            angle = snapshot.state_angle;
            oscillations = snapshot.state_oscillations;
        }

        internal static bool __LS_ValueEquals(
            SwingRevealHandler previous,
            SwingRevealHandler current
        )
        {
            return ReferenceEquals(previous, current);
        }

        /// <inheritdoc />
        public override void Apply(in RevealGlyphInfo info)
        {
            float progress = info.Progress;
            float swingAngle = Mathf.Cos(progress * oscillations * Mathf.PI * 2f) * angle * (1f - progress);
            ApplyRotation(info, swingAngle, new Vector2(0.5f, 1f));
            ApplyFade(info, progress);
        }

        /// <summary>
        /// Inspector state accessors exposed by SwingRevealHandler.
        /// </summary>
        StateAccessor[] IStateAccessSource.StateAccessors => StateAccess.All;

        /// <summary>
        /// Inspector-visible state accessors exposed by SwingRevealHandler.
        /// </summary>
        StateAccessor[] IStateAccessSource.MarkedStateAccessors => StateAccess.Marked;

        /// <summary>
        /// Inspector-only property readers exposed by SwingRevealHandler.
        /// </summary>
        IPropertyReader[] IPropertySource.PropertyAccessors => PropertyAccess.__LS_Table;
    }
}

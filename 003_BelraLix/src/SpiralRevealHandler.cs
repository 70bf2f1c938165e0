using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// Glyphs orbit toward their seats on an Archimedean spiral, tightening as they settle.
    /// </summary>
    [TypeGroup("Expressive", 1), TypeDescription("Spirals glyphs into place while scaling and rotating them.")]
    [Serializable] public sealed class SpiralRevealHandler : GeometricRevealHandler, IStateAccessSource, IPropertySource
    {
        /// <summary>
        /// Radius of the glyph's orbit at the start, in pixels; it tightens to zero as the glyph settles.
        /// </summary>
        [Tooltip("Radius of the glyph's orbit at the start, in pixels; it tightens to zero as the glyph settles.")]
        [SerializeField] [StateProperty] private float radius = 24f;

        /// <summary>
        /// Full orbit turns the glyph travels before settling.
        /// </summary>
        [Tooltip("Full orbit turns the glyph travels before settling.")]
        [SerializeField] [StateProperty] private float turns = 0.8f;

        /// <summary>
        /// Angular offset between neighboring glyphs on the spiral, in radians.
        /// </summary>
        [Tooltip("Angular offset between neighboring glyphs on the spiral, in radians.")]
        [SerializeField] [StateProperty] private float spread = 0.65f;

        /// <summary>
        /// Uniform scale a glyph starts at; 1 is its final size.
        /// </summary>
        [Tooltip("Uniform scale a glyph starts at; 1 is its final size.")]
        [SerializeField] [StateProperty] private float startScale = 0.2f;

        /// <inheritdoc />
        public override void Apply(in RevealGlyphInfo info)
        {
            float progress = Progress(info), remaining = 1f - progress;
            float sweep = turns * 2f * Mathf.PI * remaining;
            float angle = sweep + info.ordinal * spread;

            RevealHandler.ApplyOffset(info, Mathf.Cos(angle) * radius * remaining, Mathf.Sin(angle) * radius * remaining);
            ApplyRotation(info, sweep * Mathf.Rad2Deg);

            float scale = Mathf.LerpUnclamped(startScale, 1f, progress);
            ApplyScale(info, scale, scale);
            RevealHandler.ApplyFade(info, progress);
        }

        /// <inheritdoc />
        StateAccessor[] IStateAccessSource.StateAccessors => StateAccess.All;

        /// <inheritdoc />
        StateAccessor[] IStateAccessSource.MarkedStateAccessors => StateAccess.Marked;

        /// <inheritdoc />
        IPropertyReader[] IPropertySource.PropertyAccessors => PropertyAccess.__LS_Table;

        /// <summary>
        /// Radius of the glyph's orbit at the start, in pixels.
        /// </summary>
        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public float Radius
        {
            get => radius;
            set => __LS_Set_radius(value);
        }

        /// <summary>
        /// Full orbit turns the glyph travels before settling.
        /// </summary>
        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public float Turns
        {
            get => turns;
            set => __LS_Set_turns(value);
        }

        /// <summary>
        /// Angular offset between neighboring glyphs on the spiral, in radians.
        /// </summary>
        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public float Spread
        {
            get => spread;
            set => __LS_Set_spread(value);
        }

        /// <summary>
        /// Uniform scale a glyph starts at.
        /// </summary>
        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public float StartScale
        {
            get => startScale;
            set => __LS_Set_startScale(value);
        }

        private void __LS_Set_radius(float candidate)
        {
            if (radius.Equals(candidate))
            {
                radius = candidate;
                return;
            }
            float previous = radius;
            radius = candidate;
            try
            {
                PublishStateChange(Members.Radius);
            }
            catch (Exception failure)
            {
                radius = previous;
                try
                {
                    PublishStateChange(Members.Radius);
                }
                catch (Exception rollbackFailure)
                {
                    throw new AggregateException("State transition failed and its rollback also failed.", failure, rollbackFailure);
                }
                throw;
            }
        }

        private void __LS_Set_turns(float candidate)
        {
            if (turns.Equals(candidate))
            {
                turns = candidate;
                return;
            }
            float previous = turns;
            turns = candidate;
            try
            {
                PublishStateChange(Members.Turns);
            }
            catch (Exception failure)
            {
                turns = previous;
                try
                {
                    PublishStateChange(Members.Turns);
                }
                catch (Exception rollbackFailure)
                {
                    throw new AggregateException("State transition failed and its rollback also failed.", failure, rollbackFailure);
                }
                throw;
            }
        }

        private void __LS_Set_spread(float candidate)
        {
            if (spread.Equals(candidate))
            {
                spread = candidate;
                return;
            }
            float previous = spread;
            spread = candidate;
            try
            {
                PublishStateChange(Members.Spread);
            }
            catch (Exception failure)
            {
                spread = previous;
                try
                {
                    PublishStateChange(Members.Spread);
                }
                catch (Exception rollbackFailure)
                {
                    throw new AggregateException("State transition failed and its rollback also failed.", failure, rollbackFailure);
                }
                throw;
            }
        }

        private void __LS_Set_startScale(float candidate)
        {
            if (startScale.Equals(candidate))
            {
                startScale = candidate;
                return;
            }
            float previous = startScale;
            startScale = candidate;
            try
            {
                PublishStateChange(Members.StartScale);
            }
            catch (Exception failure)
            {
                startScale = previous;
                try
                {
                    PublishStateChange(Members.StartScale);
                }
                catch (Exception rollbackFailure)
                {
                    throw new AggregateException("State transition failed and its rollback also failed.", failure, rollbackFailure);
                }
                throw;
            }
        }

        /// <summary>
        /// Generated ownership lookup for each ordered <see cref="BelraLix.StateMember" /> value defined by this state owner and
        /// its inheritance chain.
        /// </summary>
        public new static class Members
        {
            /// <summary>
            /// Runtime lookup for the generated state member Radius.
            /// </summary>
            public static readonly StateMember Radius = StateMember.Create<SpiralRevealHandler>(1);

            /// <summary>
            /// Runtime lookup for the generated state member Turns.
            /// </summary>
            public static readonly StateMember Turns = StateMember.Create<SpiralRevealHandler>(2);

            /// <summary>
            /// Runtime lookup for the generated state member Spread.
            /// </summary>
            public static readonly StateMember Spread = StateMember.Create<SpiralRevealHandler>(3);

            /// <summary>
            /// Runtime lookup for the generated state member StartScale.
            /// </summary>
            public static readonly StateMember StartScale = StateMember.Create<SpiralRevealHandler>(4);
        }

        /// <summary>
        /// Generated cached metadata and direct value accessors for this type and its inherited ordered tables.
        /// </summary>
        public new static class StateAccess
        {
            /// <summary>
            /// Direct generic accessor for the generated state Radius.
            /// </summary>
            public static readonly StateAccessor<SpiralRevealHandler, float> Radius = new StateAccessor<SpiralRevealHandler, float>(
                Members.Radius,
                "radius",
                __lsOwner => __lsOwner.radius,
                (__lsOwner, __lsValue) => __lsOwner.__LS_Set_radius(__lsValue),
                (Action<SpiralRevealHandler>)null,
                PropertyValueAdapters.Get<float>());

            /// <summary>
            /// Direct generic accessor for the generated state Turns.
            /// </summary>
            public static readonly StateAccessor<SpiralRevealHandler, float> Turns = new StateAccessor<SpiralRevealHandler, float>(
                Members.Turns,
                "turns",
                __lsOwner => __lsOwner.turns,
                (__lsOwner, __lsValue) => __lsOwner.__LS_Set_turns(__lsValue),
                (Action<SpiralRevealHandler>)null,
                PropertyValueAdapters.Get<float>());

            /// <summary>
            /// Direct generic accessor for the generated state Spread.
            /// </summary>
            public static readonly StateAccessor<SpiralRevealHandler, float> Spread = new StateAccessor<SpiralRevealHandler, float>(
                Members.Spread,
                "spread",
                __lsOwner => __lsOwner.spread,
                (__lsOwner, __lsValue) => __lsOwner.__LS_Set_spread(__lsValue),
                (Action<SpiralRevealHandler>)null,
                PropertyValueAdapters.Get<float>());

            /// <summary>
            /// Direct generic accessor for the generated state StartScale.
            /// </summary>
            public static readonly StateAccessor<SpiralRevealHandler, float> StartScale = new StateAccessor<SpiralRevealHandler, float>(
                Members.StartScale,
                "startScale",
                __lsOwner => __lsOwner.startScale,
                (__lsOwner, __lsValue) => __lsOwner.__LS_Set_startScale(__lsValue),
                (Action<SpiralRevealHandler>)null,
                PropertyValueAdapters.Get<float>());

            private static readonly StateAccessor[] __lsOwnAccess = { Radius, Turns, Spread, StartScale };
            /// <summary>
            /// Complete ordered inherited state access.
            /// </summary>
            public static readonly StateAccessor[] All = StateArray.Concat(GeometricRevealHandler.StateAccess.All, __lsOwnAccess);

            private static readonly StateAccessor[] __lsOwnMarked = StateAccessors.None;
            /// <summary>
            /// Complete ordered inherited state serialization access.
            /// </summary>
            public static readonly StateAccessor[] Marked = StateArray.Concat(GeometricRevealHandler.StateAccess.Marked, __lsOwnMarked);
        }

        /// <summary>
        /// Generated numeric lookup for each visible property.
        /// </summary>
        public new static class PropertyAccess
        {
            private static readonly IPropertyReader[] __lsOwnProperties = { StateAccess.Radius, StateAccess.Turns, StateAccess.Spread, StateAccess.StartScale };
            /// <summary>
            /// Ordered inherited property readers.
            /// </summary>
            public static readonly IPropertyReader[] __LS_Table = StateArray.Concat(GeometricRevealHandler.PropertyAccess.__LS_Table, __lsOwnProperties);
        }

        /// <summary>
        /// Immutable committed value based state for this generated state owner.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public struct __LS_ValueSnapshot
        {
            internal SpiralRevealHandler value;
            internal GeometricRevealHandler.__LS_ValueSnapshot baseState;
            internal float state_radius;
            internal float state_turns;
            internal float state_spread;
            internal float state_startScale;

            /// <summary>
            /// Determines whether current state has the same value as this immutable snapshot.
            /// </summary>
            /// <param name="current">
            /// Current graph instance compared with this state.
            /// </param>
            public bool StateEquals(SpiralRevealHandler current)
            {
                if (current == null)
                {
                    return value == null;
                }
                if (value == null)
                {
                    return false;
                }
                if (!ReferenceEquals(value, current))
                {
                    return false;
                }
                if (!baseState.StateEquals(current))
                {
                    return false;
                }
                if (!state_radius.Equals(current.radius))
                {
                    return false;
                }
                if (!state_turns.Equals(current.turns))
                {
                    return false;
                }
                if (!state_spread.Equals(current.spread))
                {
                    return false;
                }
                if (!state_startScale.Equals(current.startScale))
                {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Determines whether two immutable committed states are equal.
            /// </summary>
            public bool StateEquals(in __LS_ValueSnapshot current)
            {
                if ((value == null) != (current.value == null))
                {
                    return false;
                }
                if (value == null)
                {
                    return true;
                }
                if (!ReferenceEquals(value, current.value))
                {
                    return false;
                }
                if (!baseState.StateEquals(current.baseState))
                {
                    return false;
                }
                if (!state_radius.Equals(current.state_radius))
                {
                    return false;
                }
                if (!state_turns.Equals(current.state_turns))
                {
                    return false;
                }
                if (!state_spread.Equals(current.state_spread))
                {
                    return false;
                }
                if (!state_startScale.Equals(current.state_startScale))
                {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Restores this immutable state without exposing committed state in editable owner fields.
            /// </summary>
            public SpiralRevealHandler Restore()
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
            /// Copies an existing immutable state into this elementwise snapshot storage storage.
            /// </summary>
            public void CopyFrom(in __LS_ValueSnapshot source)
            {
                if (source.value == null)
                {
                    this = default;
                    return;
                }
                value = source.value;
                baseState.CopyFrom(source.baseState);
                state_radius = source.state_radius;
                state_turns = source.state_turns;
                state_spread = source.state_spread;
                state_startScale = source.state_startScale;
            }
        }

        protected override void __LS_InitializeOwnedStateCore()
        {
            StateOwnership.Initialize(this);
        }

        protected override void __LS_ValidateDeserializedStateCore()
        {
            base.__LS_ValidateDeserializedStateCore();
        }

        protected override bool __LS_ReplayStateMemberCore(IStateMemberReplay source, StateMember member)
        {
            if (source is SpiralRevealHandler typed)
            {
                if (member == Members.Radius) { __LS_Set_radius(typed.radius); return true; }
                if (member == Members.Turns) { __LS_Set_turns(typed.turns); return true; }
                if (member == Members.Spread) { __LS_Set_spread(typed.spread); return true; }
                if (member == Members.StartScale) { __LS_Set_startScale(typed.startScale); return true; }
            }
            return base.__LS_ReplayStateMemberCore(source, member);
        }

        protected override RevealHandler __LS_CreateStateCopyCore()
        {
            return new SpiralRevealHandler();
        }

        protected override void __LS_CopyStateCore(object source, StateCopyContext context)
        {
            base.__LS_CopyStateCore(source, context);
            var typed = (SpiralRevealHandler)source;
            radius = typed.radius;
            turns = typed.turns;
            spread = typed.spread;
            startScale = typed.startScale;
        }

        protected override void __LS_ReplayStateCore(object source, StateCopyContext context)
        {
            base.__LS_ReplayStateCore(source, context);
            var typed = (SpiralRevealHandler)source;
            __LS_Set_radius(typed.radius);
            __LS_Set_turns(typed.turns);
            __LS_Set_spread(typed.spread);
            __LS_Set_startScale(typed.startScale);
        }

        protected override void __LS_BindStateCollectionsCore()
        {
            base.__LS_BindStateCollectionsCore();
        }

        protected override void __LS_VisitOwnedStateCore(IStateOwnershipVisitor visitor)
        {
            base.__LS_VisitOwnedStateCore(visitor);
        }

        internal void __LS_CaptureValueSnapshot(ref __LS_ValueSnapshot snapshot)
        {
            snapshot.value = this;
            base.__LS_CaptureValueSnapshot(ref snapshot.baseState);
            snapshot.state_radius = radius;
            snapshot.state_turns = turns;
            snapshot.state_spread = spread;
            snapshot.state_startScale = startScale;
        }

        internal void __LS_RestoreValueSnapshot(in __LS_ValueSnapshot snapshot)
        {
            base.__LS_RestoreValueSnapshot(snapshot.baseState);
            radius = snapshot.state_radius;
            turns = snapshot.state_turns;
            spread = snapshot.state_spread;
            startScale = snapshot.state_startScale;
        }

        internal static bool __LS_ValueEquals(SpiralRevealHandler previous, SpiralRevealHandler current)
        {
            return ReferenceEquals(previous, current);
        }

        /// <summary>
        /// Immutable committed snapshot strategy for snapshot elements stored in generated state collections.
        /// </summary>
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public readonly struct __LS_ValueSnapshotStrategy : IStateCollectionElementSnapshot<SpiralRevealHandler, __LS_ValueSnapshot>
        {
            void IStateCollectionElementSnapshot<SpiralRevealHandler, __LS_ValueSnapshot>.CopySnapshot(in __LS_ValueSnapshot source, ref __LS_ValueSnapshot destination)
            {
                CopySnapshot(in source, ref destination);
            }

            bool IStateCollectionElementSnapshot<SpiralRevealHandler, __LS_ValueSnapshot>.StateEquals(SpiralRevealHandler value, in __LS_ValueSnapshot snapshot)
            {
                return StateEquals(value, in snapshot);
            }

            bool IStateCollectionElementSnapshot<SpiralRevealHandler, __LS_ValueSnapshot>.SnapshotEquals(in __LS_ValueSnapshot previous, in __LS_ValueSnapshot current)
            {
                return SnapshotEquals(in previous, in current);
            }

            bool IStateCollectionElementSnapshot<SpiralRevealHandler, __LS_ValueSnapshot>.SnapshotValuesEqual(in __LS_ValueSnapshot previous, in __LS_ValueSnapshot current)
            {
                return SnapshotValuesEqual(in previous, in current);
            }

            SpiralRevealHandler IStateCollectionElementSnapshot<SpiralRevealHandler, __LS_ValueSnapshot>.Restore(in __LS_ValueSnapshot snapshot)
            {
                return Restore(in snapshot);
            }

            SpiralRevealHandler IStateCollectionElementSnapshot<SpiralRevealHandler, __LS_ValueSnapshot>.SnapshotValue(in __LS_ValueSnapshot snapshot)
            {
                return SnapshotValue(in snapshot);
            }

            /// <summary>
            /// Captures the committed value state of a snapshot element.
            /// </summary>
            public void Capture(SpiralRevealHandler value, ref __LS_ValueSnapshot snapshot)
            {
                if (value == null)
                {
                    snapshot = default;
                    return;
                }
                value.__LS_CaptureValueSnapshot(ref snapshot);
            }

            /// <summary>
            /// Copies an existing committed snapshot element in place into the destination element.
            /// </summary>
            public void CopySnapshot(in __LS_ValueSnapshot source, ref __LS_ValueSnapshot destination)
            {
                destination.CopyFrom(in source);
            }

            /// <summary>
            /// Determines whether current elementwise state equals an immutable committed snapshot.
            /// </summary>
            public bool StateEquals(SpiralRevealHandler value, in __LS_ValueSnapshot snapshot)
            {
                var typed = snapshot;
                return typed.StateEquals(value);
            }

            /// <summary>
            /// Determines whether two committed snapshot elements have the same committed state.
            /// </summary>
            public bool SnapshotEquals(in __LS_ValueSnapshot previous, in __LS_ValueSnapshot current)
            {
                var typedPrevious = previous;
                return typedPrevious.StateEquals(current);
            }

            /// <summary>
            /// Determines whether the committed value reference identities are unchanged.
            /// </summary>
            public bool SnapshotValuesEqual(in __LS_ValueSnapshot previous, in __LS_ValueSnapshot current)
            {
                return __LS_ValueEquals(previous.value, current.value);
            }

            /// <summary>
            /// Creates a value owner from an immutable committed snapshot element.
            /// </summary>
            public SpiralRevealHandler Restore(in __LS_ValueSnapshot snapshot)
            {
                var typed = snapshot;
                return typed.Restore();
            }

            /// <summary>
            /// Reads the committed value referenced by a snapshot element without restoring its values.
            /// </summary>
            public SpiralRevealHandler SnapshotValue(in __LS_ValueSnapshot snapshot)
            {
                return snapshot.value;
            }

            /// <summary>
            /// Determines whether two committed value slots have the same non-null value.
            /// </summary>
            public bool ValuesEqual(SpiralRevealHandler previous, SpiralRevealHandler current)
            {
                return __LS_ValueEquals(previous, current);
            }
        }
    }
}

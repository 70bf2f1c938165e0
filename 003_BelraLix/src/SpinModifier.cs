using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using UnityEngine;

namespace BelraLix
{
    // Animation modifier: glyphs rotate around their own centers.
    [Serializable]
    [TypeGroup("Animation", 8)]
    [TypeDescription("Glyphs rotate around their centers.")]
    [GenerateParameters]
    public class SpinModifier : GlyphParamModifier<SpinModifier.Params>, IStateAccessSource, IPropertySource
    {
        [Tooltip("Full turns per phase unit.")]
        [SerializeField]
        [Parameter, Essential]
        [StateProperty("MarkParamsDirty")]
        private float frequency = 0.5f;

        [Tooltip("Rotation offset between neighboring glyphs, in full turns; 0 spins every glyph in sync.")]
        [SerializeField]
        [Parameter, Essential]
        [StateProperty("MarkParamsDirty")]
        private float spread = 0.1f;

        protected override string AttributeKey => "spin";

        protected override Params ResolveParams(in RangeApplyContext context) => new Params
        {
            frequency = Param.Frequency.Resolve(this, context),
            spread = Param.Spread.Resolve(this, context)
        };

        protected override void OnGlyph(UniTextMeshGenerator gen, int cluster, in Params p, float phase)
        {
            float angle = (phase * p.frequency + cluster * p.spread) * 2f * Mathf.PI;
            var vertices = gen.Vertices;
            Vector2 pivot = UniText.Glyph.Center(vertices, gen.faceBaseIdx);
            UniText.Glyph.Rotate(vertices, gen.faceBaseIdx, pivot.x, pivot.y, angle);
        }

        StateAccessor[] IStateAccessSource.StateAccessors => StateAccess.All;

        StateAccessor[] IStateAccessSource.MarkedStateAccessors => StateAccess.Marked;

        IPropertyReader[] IPropertySource.PropertyAccessors => PropertyAccess.__LS_Table;

        public static class Members
        {
            public static readonly StateMember Frequency =
                StateMember.Create<SpinModifier>(1);
            public static readonly StateMember Spread =
                StateMember.Create<SpinModifier>(2);
        }

        public static class StateAccess
        {
            public static readonly StateAccessor<SpinModifier, float> Frequency =
                new StateAccessor<SpinModifier, float>(Members.Frequency, "frequency", static owner => owner.frequency, static (owner, value) => owner.__LS_Set_frequency(value), static owner => owner.MarkParamsDirty(Members.Frequency), PropertyValueAdapters.Get<float>());

            public static readonly StateAccessor<SpinModifier, float> Spread =
                new StateAccessor<SpinModifier, float>(Members.Spread, "spread", static owner => owner.spread, static (owner, value) => owner.__LS_Set_spread(value), static owner => owner.MarkParamsDirty(Members.Spread), PropertyValueAdapters.Get<float>());

            private static readonly BelraLix.StateAccessor[] __lsOwnAccess = { Frequency, Spread };
            public static readonly BelraLix.StateAccessor[] All =
                StateArray.Concat(GlyphParamModifier<Params>.StateAccess.All, __lsOwnAccess);
            private static readonly BelraLix.StateAccessor[] __lsOwnMarked = { Frequency, Spread };
            public static readonly BelraLix.StateAccessor[] Marked =
                StateArray.Concat(GlyphParamModifier<Params>.StateAccess.Marked, __lsOwnMarked);
        }

        public static class PropertyAccess
        {
            private static readonly IPropertyReader[] __lsOwnProperties = { StateAccess.Frequency, StateAccess.Spread };
            public static readonly IPropertyReader[] __LS_Table =
                StateArray.Concat(GlyphParamModifier<Params>.PropertyAccess.__LS_Table, __lsOwnProperties);
        }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public struct __LS_ValueSnapshot
        {
            internal SpinModifier value;
            internal GlyphParamModifier<Params>.__LS_ValueSnapshot baseState;

            internal float state_frequency;
            internal float state_spread;

            public bool StateEquals(SpinModifier current)
            {
                if (current == null)
                    return value == null;
                if (value == null)
                    return false;
                if (!ReferenceEquals(value, current))
                    return false;
                if (!baseState.StateEquals(current))
                    return false;

                if (!state_frequency.Equals(current.frequency))
                    return false;
                if (!state_spread.Equals(current.spread))
                    return false;

                return true;
            }

            public bool StateEquals(in __LS_ValueSnapshot current)
            {
                if (value == null != (current.value == null))
                    return false;
                if (value == null)
                    return true;
                if (!ReferenceEquals(value, current.value))
                    return false;
                if (!baseState.StateEquals(current.baseState))
                    return false;

                if (!state_frequency.Equals(current.state_frequency))
                    return false;
                if (!state_spread.Equals(current.state_spread))
                    return false;

                return true;
            }

            public SpinModifier Restore()
            {
                if (value == null)
                    return null;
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
                baseState.CopyFrom(source.baseState);

                state_frequency = source.state_frequency;
                state_spread = source.state_spread;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public readonly struct __LS_ValueSnapshotStrategy : IStateCollectionElementSnapshot<SpinModifier, __LS_ValueSnapshot>
        {
            public void Capture(SpinModifier value, ref __LS_ValueSnapshot snapshot)
            {
                if (value == null)
                    snapshot = default;
                else
                    value.__LS_CaptureValueSnapshot(ref snapshot);
            }

            public void CopySnapshot(in __LS_ValueSnapshot source, ref __LS_ValueSnapshot destination)
            {
                destination.CopyFrom(source);
            }

            public bool StateEquals(SpinModifier value, in __LS_ValueSnapshot snapshot) => snapshot.StateEquals(value);

            public bool SnapshotEquals(in __LS_ValueSnapshot previous, in __LS_ValueSnapshot current) => previous.StateEquals(current);

            public bool SnapshotValuesEqual(in __LS_ValueSnapshot previous, in __LS_ValueSnapshot current)
            {
                return __LS_ValueEquals(previous.value, current.value);
            }

            public SpinModifier Restore(in __LS_ValueSnapshot snapshot) => snapshot.Restore();

            public SpinModifier SnapshotValue(in __LS_ValueSnapshot snapshot) => snapshot.value;

            public bool ValuesEqual(SpinModifier previous, SpinModifier current)
            {
                return __LS_ValueEquals(previous, current);
            }
        }

        internal static bool __LS_ValueEquals(SpinModifier previous, SpinModifier current)
        {
            return ReferenceEquals(previous, current);
        }

        protected internal void __LS_CaptureValueSnapshot(ref __LS_ValueSnapshot snapshot)
        {
            snapshot.value = this;
            base.__LS_CaptureValueSnapshot(ref snapshot.baseState);

            snapshot.state_frequency = frequency;
            snapshot.state_spread = spread;
        }

        protected internal void __LS_RestoreValueSnapshot(in __LS_ValueSnapshot snapshot)
        {
            base.__LS_RestoreValueSnapshot(in snapshot.baseState);
            frequency = snapshot.state_frequency;
            spread = snapshot.state_spread;
        }
        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public float Frequency
        {
            get => frequency;
            set => __LS_Set_frequency(value);
        }

        private void __LS_Set_frequency(float candidate)
        {
            if (frequency.Equals(candidate))
            {
                frequency = candidate;
                return;
            }
            float previous = frequency;
            frequency = candidate;
            try { MarkParamsDirty(Members.Frequency); }
            catch (Exception initial)
            {
                _ = frequency;
                frequency = previous;
                try { MarkParamsDirty(Members.Frequency); }
                catch (Exception rollback)
                { throw new AggregateException("State transition failed and its rollback also failed.", initial, rollback); }
                throw;
            }
        }
        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public float Spread
        {
            get => spread;
            set => __LS_Set_spread(value);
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
            try { MarkParamsDirty(Members.Spread); }
            catch (Exception initial)
            {
                _ = spread;
                spread = previous;
                try { MarkParamsDirty(Members.Spread); }
                catch (Exception rollback)
                { throw new AggregateException("State transition failed and its rollback also failed.", initial, rollback); }
                throw;
            }
        }
        protected override void __LS_InitializeOwnedStateCore()
        {
            StateOwnership.Initialize((IStateOwnershipContainer)this);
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
        protected override bool __LS_ReplayStateMemberCore(IStateMemberReplay source, StateMember member)
        {
            if (source is SpinModifier typed)
            {
                if (member == Members.Frequency)
                {
                    __LS_Set_frequency(typed.frequency);
                    return true;
                }
                if (member == Members.Spread)
                {
                    __LS_Set_spread(typed.spread);
                    return true;
                }
            }
            return base.__LS_ReplayStateMemberCore(source, member);
        }

        protected override BaseModifier __LS_CreateStateCopyCore()
        {
            return new SpinModifier();
        }

        protected override void __LS_CopyStateCore(object source, StateCopyContext context)
        {
            base.__LS_CopyStateCore(source, context);
            var typed = (SpinModifier)source;
            frequency = typed.frequency;
            spread = typed.spread;
        }

        protected override void __LS_ReplayStateCore(object source, StateCopyContext context)
        {
            base.__LS_ReplayStateCore(source, context);
            var typed = (SpinModifier)source;
            __LS_Set_frequency(typed.frequency);
            __LS_Set_spread(typed.spread);
        }
        public static class Param
        {
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")]
            public static readonly ParameterDescriptor<SpinModifier, float> Frequency =
                ParameterDescriptor.From<SpinModifier, float>(StateAccess.Frequency, 0, null);
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")]
            public static readonly ParameterDescriptor<SpinModifier, float> Spread =
                ParameterDescriptor.From<SpinModifier, float>(StateAccess.Spread, 1, null);

            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")]
            public static readonly ParameterDescriptorSet All =
                new ParameterDescriptorSet(typeof(SpinModifier), 2, GlyphParamModifier<Params>.Param.All, Frequency, Spread);
        }

        [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")]
        protected internal override ParameterDescriptorSet Descriptors => Param.All;

        public struct Params
        {
            public float frequency;
            public float spread;
        }
    }
}

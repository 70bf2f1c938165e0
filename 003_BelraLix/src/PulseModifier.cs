using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using UnityEngine;

namespace BelraLix
{
    /// <summary>Glyphs pulse in scale.</summary>
    [Serializable]
    [TypeDescription("Glyphs pulse in scale."), TypeGroup("Animation", 3)]
    [GenerateParameters]
    public class PulseModifier : GlyphParamModifier<PulseModifier.Params>, IStateAccessSource, IPropertySource
    {
        public static class Param
        {
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")]
            public static readonly ParameterDescriptor<PulseModifier, float> Amount = ParameterDescriptor.From<PulseModifier, float>(StateAccess.Amount, 0);
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")]
            public static readonly ParameterDescriptor<PulseModifier, float> Frequency = ParameterDescriptor.From<PulseModifier, float>(StateAccess.Frequency, 1);
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")]
            public static readonly ParameterDescriptor<PulseModifier, float> Spread = ParameterDescriptor.From<PulseModifier, float>(StateAccess.Spread, 2);
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")]
            public static readonly ParameterDescriptorSet All = new ParameterDescriptorSet(typeof(PulseModifier), 3,
                GlyphParamModifier<Params>.Param.All, Amount, Frequency, Spread);
        }

        /// <summary>By-value copy of the resolved parameters.</summary>
        public struct Params
        {
            public float amount, frequency, spread;
        }

        /// <summary>Peak scale deviation: 0.15 pulses between 85% and 115%.</summary>
        [Tooltip("Peak scale deviation: 0.15 pulses between 85% and 115%."), SerializeField, Parameter, Essential, StateProperty(nameof(MarkParamsDirty))] private float amount = 0.15f;
        /// <summary>Pulses per phase unit.</summary>
        [Tooltip("Pulses per phase unit."), SerializeField, Parameter, Essential, StateProperty(nameof(MarkParamsDirty))] private float frequency = 3f;
        /// <summary>Phase offset between neighboring glyphs, in radians; 0 pulses every glyph in sync.</summary>
        [Tooltip("Phase offset between neighboring glyphs, in radians; 0 pulses every glyph in sync."), SerializeField, Parameter, StateProperty(nameof(MarkParamsDirty))] private float spread = 0.3f;

        protected override string AttributeKey => "pulse";

        protected override PulseModifier.Params ResolveParams(in RangeApplyContext context) => new PulseModifier.Params
        {
            amount = PulseModifier.Param.Amount.Resolve(this, in context),
            frequency = PulseModifier.Param.Frequency.Resolve(this, in context),
            spread = PulseModifier.Param.Spread.Resolve(this, in context),
        };

        protected override void OnGlyph(UniTextMeshGenerator gen, int cluster, in Params p, float phase)
        {
            float scale = 1f + Mathf.Sin(phase * p.frequency + cluster * p.spread) * p.amount;
            var quad = gen.Vertices;
            var center = UniText.Glyph.Center(quad, gen.faceBaseIdx);
            UniText.Glyph.Scale(quad, gen.faceBaseIdx, center.x, center.y, scale, scale);
        }

        // --- IStateAccessSource ---------------------------------------------

        StateAccessor[] global::BelraLix.IStateAccessSource.StateAccessors => PulseModifier.StateAccess.All;

        StateAccessor[] global::BelraLix.IStateAccessSource.MarkedStateAccessors => PulseModifier.StateAccess.Marked;

        // --- IPropertySource ------------------------------------------------

        IPropertyReader[] global::BelraLix.IPropertySource.PropertyAccessors => PulseModifier.PropertyAccess.__LS_Table;

        public PulseModifier()
        {
        }

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public float Amount
        {
            get { return amount; }
            set { __LS_Set_amount(value); }
        }

        private void __LS_Set_amount(float __lsCandidate)
        {
            if (amount.Equals(__lsCandidate)) {
                amount = __lsCandidate;
                return;
            }
            float __lsPrevious = amount;
            amount = __lsCandidate;
            try {
                MarkParamsDirty(Members.Amount);
            }
            catch (Exception __lsOriginal) {
                var __lsValue = amount;
                amount = __lsPrevious;
                try {
                    MarkParamsDirty(Members.Amount);
                }
                catch (Exception __lsRollback) {
                    throw new AggregateException("State transition failed and its rollback also failed.", __lsOriginal, __lsRollback);
                }
                throw;
            }
        }

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public float Frequency
        {
            get { return frequency; }
            set { __LS_Set_frequency(value); }
        }

        private void __LS_Set_frequency(float __lsCandidate)
        {
            if (frequency.Equals(__lsCandidate)) {
                frequency = __lsCandidate;
                return;
            }
            float __lsPrevious = frequency;
            frequency = __lsCandidate;
            try {
                MarkParamsDirty(Members.Frequency);
            }
            catch (Exception __lsOriginal) {
                var __lsValue = frequency;
                frequency = __lsPrevious;
                try {
                    MarkParamsDirty(Members.Frequency);
                }
                catch (Exception __lsRollback) {
                    throw new AggregateException("State transition failed and its rollback also failed.", __lsOriginal, __lsRollback);
                }
                throw;
            }
        }

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public float Spread
        {
            get { return spread; }
            set { __LS_Set_spread(value); }
        }

        private void __LS_Set_spread(float __lsCandidate)
        {
            if (spread.Equals(__lsCandidate)) {
                spread = __lsCandidate;
                return;
            }
            float __lsPrevious = spread;
            spread = __lsCandidate;
            try {
                MarkParamsDirty(Members.Spread);
            }
            catch (Exception __lsOriginal) {
                var __lsValue = spread;
                spread = __lsPrevious;
                try {
                    MarkParamsDirty(Members.Spread);
                }
                catch (Exception __lsRollback) {
                    throw new AggregateException("State transition failed and its rollback also failed.", __lsOriginal, __lsRollback);
                }
                throw;
            }
        }

        [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")]
        protected internal override ParameterDescriptorSet Descriptors => PulseModifier.Param.All;

        public static class Members
        {
            public static readonly global::BelraLix.StateMember Amount = global::BelraLix.StateMember.Create<global::BelraLix.PulseModifier>(1);
            public static readonly global::BelraLix.StateMember Frequency = global::BelraLix.StateMember.Create<global::BelraLix.PulseModifier>(2);
            public static readonly global::BelraLix.StateMember Spread = global::BelraLix.StateMember.Create<global::BelraLix.PulseModifier>(3);
        }

        public static class StateAccess
        {
            public static readonly global::BelraLix.StateAccessor<global::BelraLix.PulseModifier, float> Amount = new global::BelraLix.StateAccessor<global::BelraLix.PulseModifier, float>(PulseModifier.Members.Amount, "amount", (global::BelraLix.PulseModifier __lsOwner) => __lsOwner.amount, (global::BelraLix.PulseModifier __lsOwner, float __lsValue) => __lsOwner.__LS_Set_amount(__lsValue), (global::BelraLix.PulseModifier __lsOwner) => __lsOwner.MarkParamsDirty(PulseModifier.Members.Amount), global::BelraLix.PropertyValueAdapters.Get<float>());
            public static readonly global::BelraLix.StateAccessor<global::BelraLix.PulseModifier, float> Frequency = new global::BelraLix.StateAccessor<global::BelraLix.PulseModifier, float>(PulseModifier.Members.Frequency, "frequency", (global::BelraLix.PulseModifier __lsOwner) => __lsOwner.frequency, (global::BelraLix.PulseModifier __lsOwner, float __lsValue) => __lsOwner.__LS_Set_frequency(__lsValue), (global::BelraLix.PulseModifier __lsOwner) => __lsOwner.MarkParamsDirty(PulseModifier.Members.Frequency), global::BelraLix.PropertyValueAdapters.Get<float>());
            public static readonly global::BelraLix.StateAccessor<global::BelraLix.PulseModifier, float> Spread = new global::BelraLix.StateAccessor<global::BelraLix.PulseModifier, float>(PulseModifier.Members.Spread, "spread", (global::BelraLix.PulseModifier __lsOwner) => __lsOwner.spread, (global::BelraLix.PulseModifier __lsOwner, float __lsValue) => __lsOwner.__LS_Set_spread(__lsValue), (global::BelraLix.PulseModifier __lsOwner) => __lsOwner.MarkParamsDirty(PulseModifier.Members.Spread), global::BelraLix.PropertyValueAdapters.Get<float>());
            static readonly global::BelraLix.StateAccessor[] __lsOwnAccess = new global::BelraLix.StateAccessor[]
            {
                PulseModifier.StateAccess.Amount,
                PulseModifier.StateAccess.Frequency,
                PulseModifier.StateAccess.Spread,
            };
            public static readonly global::BelraLix.StateAccessor[] All = global::BelraLix.StateArray.Concat<global::BelraLix.StateAccessor>(GlyphParamModifier<PulseModifier.Params>.StateAccess.All, __lsOwnAccess);
            static readonly global::BelraLix.StateAccessor[] __lsOwnMarked = new global::BelraLix.StateAccessor[]
            {
                PulseModifier.StateAccess.Amount,
                PulseModifier.StateAccess.Frequency,
                PulseModifier.StateAccess.Spread,
            };
            public static readonly global::BelraLix.StateAccessor[] Marked = global::BelraLix.StateArray.Concat<global::BelraLix.StateAccessor>(GlyphParamModifier<PulseModifier.Params>.StateAccess.Marked, __lsOwnMarked);
        }

        public static class PropertyAccess
        {
            static readonly global::BelraLix.IPropertyReader[] __lsOwnProperties = new global::BelraLix.IPropertyReader[]
            {
                PulseModifier.StateAccess.Amount,
                PulseModifier.StateAccess.Frequency,
                PulseModifier.StateAccess.Spread,
            };
            public static readonly global::BelraLix.IPropertyReader[] __LS_Table = global::BelraLix.StateArray.Concat<global::BelraLix.IPropertyReader>(GlyphParamModifier<PulseModifier.Params>.PropertyAccess.__LS_Table, __lsOwnProperties);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public struct __LS_ValueSnapshot
        {
            internal PulseModifier value;
            internal GlyphParamModifier<PulseModifier.Params>.__LS_ValueSnapshot baseState;
            internal float state_amount;
            internal float state_frequency;
            internal float state_spread;
            public bool StateEquals(PulseModifier current)
            {
                if (current == null) return value == null;
                if (value == null) return false;
                if (!ReferenceEquals(value, current)) return false;
                if (!baseState.StateEquals(current)) return false;
                if (!state_amount.Equals(current.amount)) return false;
                if (!state_frequency.Equals(current.frequency)) return false;
                if (!state_spread.Equals(current.spread)) return false;
                return true;
            }

            public bool StateEquals(in PulseModifier.__LS_ValueSnapshot current)
            {
                if ((value == null) != (current.value == null)) return false;
                if (value == null) return true;
                if (!ReferenceEquals(value, current.value)) return false;
                if (!baseState.StateEquals(in current.baseState)) return false;
                if (!state_amount.Equals(current.state_amount)) return false;
                if (!state_frequency.Equals(current.state_frequency)) return false;
                if (!state_spread.Equals(current.state_spread)) return false;
                return true;
            }

            public PulseModifier Restore()
            {
                if (value == null) return null;
                value.__LS_RestoreValueSnapshot(in this);
                value.__LS_BindStateCollectionsCore();
                return value;
            }

            public void CopyFrom(in PulseModifier.__LS_ValueSnapshot source)
            {
                if (source.value == null) {
                    this = default;
                    return;
                }
                value = source.value;
                baseState.CopyFrom(in source.baseState);
                state_amount = source.state_amount;
                state_frequency = source.state_frequency;
                state_spread = source.state_spread;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public readonly struct __LS_ValueSnapshotStrategy : IStateCollectionElementSnapshot<PulseModifier, PulseModifier.__LS_ValueSnapshot>
        {
            public void Capture(PulseModifier value, ref PulseModifier.__LS_ValueSnapshot snapshot)
            {
                if (value == null) {
                    snapshot = default;
                    return;
                }
                value.__LS_CaptureValueSnapshot(ref snapshot);
            }

            public void CopySnapshot(in PulseModifier.__LS_ValueSnapshot source, ref PulseModifier.__LS_ValueSnapshot destination) => destination.CopyFrom(in source);

            public bool StateEquals(PulseModifier value, in PulseModifier.__LS_ValueSnapshot snapshot) => snapshot.StateEquals(value);

            public bool SnapshotEquals(in PulseModifier.__LS_ValueSnapshot previous, in PulseModifier.__LS_ValueSnapshot current) => previous.StateEquals(in current);

            public bool SnapshotValuesEqual(in PulseModifier.__LS_ValueSnapshot previous, in PulseModifier.__LS_ValueSnapshot current) => __LS_ValueEquals(previous.value, current.value);

            public PulseModifier Restore(in PulseModifier.__LS_ValueSnapshot snapshot)
            {
                var __lsCopy = snapshot;
                return __lsCopy.Restore();
            }

            void IStateCollectionElementSnapshot<PulseModifier, PulseModifier.__LS_ValueSnapshot>.CopySnapshot(in PulseModifier.__LS_ValueSnapshot source, ref PulseModifier.__LS_ValueSnapshot destination) => CopySnapshot(in source, ref destination);

            bool IStateCollectionElementSnapshot<PulseModifier, PulseModifier.__LS_ValueSnapshot>.StateEquals(PulseModifier value, in PulseModifier.__LS_ValueSnapshot snapshot) => StateEquals(value, in snapshot);

            bool IStateCollectionElementSnapshot<PulseModifier, PulseModifier.__LS_ValueSnapshot>.SnapshotEquals(in PulseModifier.__LS_ValueSnapshot previous, in PulseModifier.__LS_ValueSnapshot current) => SnapshotEquals(in previous, in current);

            bool IStateCollectionElementSnapshot<PulseModifier, PulseModifier.__LS_ValueSnapshot>.SnapshotValuesEqual(in PulseModifier.__LS_ValueSnapshot previous, in PulseModifier.__LS_ValueSnapshot current) => SnapshotValuesEqual(in previous, in current);

            PulseModifier IStateCollectionElementSnapshot<PulseModifier, PulseModifier.__LS_ValueSnapshot>.Restore(in PulseModifier.__LS_ValueSnapshot snapshot) => Restore(in snapshot);

            PulseModifier IStateCollectionElementSnapshot<PulseModifier, PulseModifier.__LS_ValueSnapshot>.SnapshotValue(in PulseModifier.__LS_ValueSnapshot snapshot) => SnapshotValue(in snapshot);
            public PulseModifier SnapshotValue(in PulseModifier.__LS_ValueSnapshot snapshot) => snapshot.value;

            public bool ValuesEqual(PulseModifier previous, PulseModifier current) => __LS_ValueEquals(previous, current);
        }

        protected override void __LS_InitializeOwnedStateCore()
        {
            StateOwnership.Initialize((global::BelraLix.IStateOwnershipContainer)this);
        }

        protected override void __LS_VisitOwnedStateCore(global::BelraLix.IStateOwnershipVisitor visitor)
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

        protected override bool __LS_ReplayStateMemberCore(global::BelraLix.IStateMemberReplay source, StateMember member)
        {
            var __lsTyped = source as PulseModifier;
            if (__lsTyped != null) {
                if (member == Members.Amount) {
                    __LS_Set_amount(__lsTyped.amount);
                    return true;
                }
                if (member == Members.Frequency) {
                    __LS_Set_frequency(__lsTyped.frequency);
                    return true;
                }
                if (member == Members.Spread) {
                    __LS_Set_spread(__lsTyped.spread);
                    return true;
                }
            }
            return base.__LS_ReplayStateMemberCore(source, member);
        }

        protected override BaseModifier __LS_CreateStateCopyCore()
        {
            return new PulseModifier();
        }

        protected override void __LS_CopyStateCore(object source, global::BelraLix.StateCopyContext context)
        {
            base.__LS_CopyStateCore(source, context);
            var __lsTyped = (PulseModifier)source;
            amount = __lsTyped.amount;
            frequency = __lsTyped.frequency;
            spread = __lsTyped.spread;
        }

        protected override void __LS_ReplayStateCore(object source, global::BelraLix.StateCopyContext context)
        {
            base.__LS_ReplayStateCore(source, context);
            var __lsTyped = (PulseModifier)source;
            __LS_Set_amount(__lsTyped.amount);
            __LS_Set_frequency(__lsTyped.frequency);
            __LS_Set_spread(__lsTyped.spread);
        }

        internal static bool __LS_ValueEquals(PulseModifier previous, PulseModifier current) => ReferenceEquals(previous, current);

        protected internal void __LS_CaptureValueSnapshot(ref PulseModifier.__LS_ValueSnapshot snapshot)
        {
            snapshot.value = this;
            base.__LS_CaptureValueSnapshot(ref snapshot.baseState);
            snapshot.state_amount = this.amount;
            snapshot.state_frequency = this.frequency;
            snapshot.state_spread = this.spread;
        }

        protected internal void __LS_RestoreValueSnapshot(in PulseModifier.__LS_ValueSnapshot snapshot)
        {
            base.__LS_RestoreValueSnapshot(in snapshot.baseState);
            this.amount = snapshot.state_amount;
            this.frequency = snapshot.state_frequency;
            this.spread = snapshot.state_spread;
        }
    }
}

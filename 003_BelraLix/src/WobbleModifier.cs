using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// Glyphs rock around their centers.
    /// </summary>
    [Serializable]
    [TypeGroup("Animation", 2)]
    [TypeDescription("Glyphs rock around their centers.")]
    [GenerateParameters]
    public class WobbleModifier : GlyphParamModifier<WobbleModifier.Params>, IStateAccessSource, IPropertySource
    {
        protected override string AttributeKey { get { return "wobble"; } }

        protected override Params ResolveParams(in RangeApplyContext context)
        {
            return new Params
            {
                angle = Param.Angle.Resolve(this, in context),
                frequency = Param.Frequency.Resolve(this, in context),
                spread = Param.Spread.Resolve(this, in context)
            };
        }

        protected override void OnGlyph(UniTextMeshGenerator gen, int cluster, in Params p, float phase)
        {
            var a = Mathf.Sin(phase * p.frequency + cluster * p.spread) * p.angle * Mathf.Deg2Rad;
            var vs = gen.Vertices;
            var origin = UniText.Glyph.Center(vs, gen.faceBaseIdx);
            UniText.Glyph.Rotate(vs, gen.faceBaseIdx, origin.x, origin.y, a);
        }

        [SerializeField, Essential, Parameter, TooltipAttribute("Peak tilt in degrees."), StateProperty(nameof(MarkParamsDirty))] private float angle = 8f;
        [SerializeField, Essential, Parameter, TooltipAttribute("Oscillations per phase unit."), StateProperty(nameof(MarkParamsDirty))] private float frequency = 4f;
        [SerializeField, Parameter, TooltipAttribute("Phase offset between neighboring glyphs, in radians; 0 rocks every glyph in sync."), StateProperty(nameof(MarkParamsDirty))] private float spread = 0.8f;

        public static class Members
        {
            public static readonly StateMember Angle = StateMember.Create<WobbleModifier>(1);
            public static readonly StateMember Frequency = StateMember.Create<WobbleModifier>(2);
            public static readonly StateMember Spread = StateMember.Create<WobbleModifier>(3);
        }

        public static class StateAccess
        {
            public static readonly StateAccessor<WobbleModifier, float> Angle = new StateAccessor<WobbleModifier, float>(Members.Angle, "angle", __lsOwner => __lsOwner.angle, (__lsOwner, __lsValue) => __lsOwner.__LS_Set_angle(__lsValue), __lsOwner => __lsOwner.MarkParamsDirty(Members.Angle), PropertyValueAdapters.Get<float>());
            public static readonly StateAccessor<WobbleModifier, float> Frequency = new StateAccessor<WobbleModifier, float>(Members.Frequency, "frequency", __lsOwner => __lsOwner.frequency, (__lsOwner, __lsValue) => __lsOwner.__LS_Set_frequency(__lsValue), __lsOwner => __lsOwner.MarkParamsDirty(Members.Frequency), PropertyValueAdapters.Get<float>());
            public static readonly StateAccessor<WobbleModifier, float> Spread = new StateAccessor<WobbleModifier, float>(Members.Spread, "spread", __lsOwner => __lsOwner.spread, (__lsOwner, __lsValue) => __lsOwner.__LS_Set_spread(__lsValue), __lsOwner => __lsOwner.MarkParamsDirty(Members.Spread), PropertyValueAdapters.Get<float>());
            private static readonly StateAccessor[] __lsOwnAccess = new StateAccessor[] { Angle, Frequency, Spread };
            public static readonly StateAccessor[] All = StateArray.Concat<StateAccessor>(GlyphParamModifier<WobbleModifier.Params>.StateAccess.All, __lsOwnAccess);
            private static readonly StateAccessor[] __lsOwnMarked = new StateAccessor[] { Angle, Frequency, Spread };
            public static readonly StateAccessor[] Marked = StateArray.Concat<StateAccessor>(GlyphParamModifier<WobbleModifier.Params>.StateAccess.Marked, __lsOwnMarked);
        }

        StateAccessor[] IStateAccessSource.StateAccessors => StateAccess.All;
        StateAccessor[] IStateAccessSource.MarkedStateAccessors => StateAccess.Marked;

        public static class PropertyAccess
        {
            private static readonly IPropertyReader[] __lsOwnProperties = new IPropertyReader[] { StateAccess.Angle, StateAccess.Frequency, StateAccess.Spread };
            public static readonly IPropertyReader[] __LS_Table = StateArray.Concat<IPropertyReader>(GlyphParamModifier<WobbleModifier.Params>.PropertyAccess.__LS_Table, __lsOwnProperties);
        }

        IPropertyReader[] IPropertySource.PropertyAccessors => PropertyAccess.__LS_Table;

        protected internal void __LS_CaptureValueSnapshot(ref __LS_ValueSnapshot snapshot)
        {
            snapshot.value = this;
            base.__LS_CaptureValueSnapshot(ref snapshot.baseState);
            snapshot.state_angle = angle;
            snapshot.state_frequency = frequency;
            snapshot.state_spread = spread;
        }

        protected internal void __LS_RestoreValueSnapshot(in __LS_ValueSnapshot snapshot)
        {
            base.__LS_RestoreValueSnapshot(in snapshot.baseState);
            angle = snapshot.state_angle;
            frequency = snapshot.state_frequency;
            spread = snapshot.state_spread;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public struct __LS_ValueSnapshot
        {
            internal WobbleModifier value;
            internal GlyphParamModifier<WobbleModifier.Params>.__LS_ValueSnapshot baseState;
            internal float state_angle;
            internal float state_frequency;
            internal float state_spread;

            public bool StateEquals(WobbleModifier current)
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
                    return false;
                if (!baseState.StateEquals(current))
                    return false;
                if (!state_angle.Equals(current.angle))
                    return false;
                if (!state_frequency.Equals(current.frequency))
                    return false;
                if (!state_spread.Equals(current.spread))
                    return false;
                return true;
            }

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
                    return false;
                if (!baseState.StateEquals(in current.baseState))
                    return false;
                if (!state_angle.Equals(current.state_angle))
                    return false;
                if (!state_frequency.Equals(current.state_frequency))
                    return false;
                if (!state_spread.Equals(current.state_spread))
                    return false;
                return true;
            }

            public WobbleModifier Restore()
            {
                if (value == null)
                {
                    return null;
                }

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
                baseState.CopyFrom(in source.baseState);
                state_angle = source.state_angle;
                state_frequency = source.state_frequency;
                state_spread = source.state_spread;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public readonly struct __LS_ValueSnapshotStrategy : IStateCollectionElementSnapshot<WobbleModifier, __LS_ValueSnapshot>
        {
            public void Capture(WobbleModifier value, ref __LS_ValueSnapshot snapshot)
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

            public bool StateEquals(WobbleModifier value, in __LS_ValueSnapshot snapshot)
            {
                return snapshot.StateEquals(value);
            }

            public bool SnapshotEquals(in __LS_ValueSnapshot previous, in __LS_ValueSnapshot current)
            {
                return previous.StateEquals(in current);
            }

            public bool SnapshotValuesEqual(in __LS_ValueSnapshot previous, in __LS_ValueSnapshot current)
            {
                return __LS_ValueEquals(previous.value, current.value);
            }

            public WobbleModifier Restore(in __LS_ValueSnapshot snapshot)
            {
                return snapshot.Restore();
            }

            public WobbleModifier SnapshotValue(in __LS_ValueSnapshot snapshot)
            {
                return snapshot.value;
            }

            public bool ValuesEqual(WobbleModifier previous, WobbleModifier current)
            {
                return __LS_ValueEquals(previous, current);
            }

            void IStateCollectionElementSnapshot<WobbleModifier, __LS_ValueSnapshot>.CopySnapshot(in __LS_ValueSnapshot source, ref __LS_ValueSnapshot destination)
            {
                CopySnapshot(in source, ref destination);
            }

            bool IStateCollectionElementSnapshot<WobbleModifier, __LS_ValueSnapshot>.StateEquals(WobbleModifier value, in __LS_ValueSnapshot snapshot)
            {
                return StateEquals(value, in snapshot);
            }

            bool IStateCollectionElementSnapshot<WobbleModifier, __LS_ValueSnapshot>.SnapshotEquals(in __LS_ValueSnapshot previous, in __LS_ValueSnapshot current)
            {
                return SnapshotEquals(in previous, in current);
            }

            bool IStateCollectionElementSnapshot<WobbleModifier, __LS_ValueSnapshot>.SnapshotValuesEqual(in __LS_ValueSnapshot previous, in __LS_ValueSnapshot current)
            {
                return SnapshotValuesEqual(in previous, in current);
            }

            WobbleModifier IStateCollectionElementSnapshot<WobbleModifier, __LS_ValueSnapshot>.Restore(in __LS_ValueSnapshot snapshot)
            {
                return Restore(in snapshot);
            }

            WobbleModifier IStateCollectionElementSnapshot<WobbleModifier, __LS_ValueSnapshot>.SnapshotValue(in __LS_ValueSnapshot snapshot)
            {
                return SnapshotValue(in snapshot);
            }
        }

        internal static bool __LS_ValueEquals(WobbleModifier previous, WobbleModifier current) { return ReferenceEquals(previous, current); }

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

            var previousValue = angle;
            angle = candidate;
            try
            {
                MarkParamsDirty(WobbleModifier.Members.Angle);
            }
            catch (Exception originalException)
            {
                _ = angle;
                angle = previousValue;

                try
                {
                    MarkParamsDirty(WobbleModifier.Members.Angle);
                }
                catch (Exception rollbackException)
                {
                    throw new AggregateException("State transition failed and its rollback also failed.", new[] { originalException, rollbackException });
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

        private void __LS_Set_frequency(float candidate)
        {
            if (frequency.Equals(candidate))
            {
                frequency = candidate;
                return;
            }

            var previousValue = frequency;
            frequency = candidate;
            try
            {
                MarkParamsDirty(WobbleModifier.Members.Frequency);
            }
            catch (Exception originalException)
            {
                _ = frequency;
                frequency = previousValue;

                try
                {
                    MarkParamsDirty(WobbleModifier.Members.Frequency);
                }
                catch (Exception rollbackException)
                {
                    throw new AggregateException("State transition failed and its rollback also failed.", new[] { originalException, rollbackException });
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

        private void __LS_Set_spread(float candidate)
        {
            if (spread.Equals(candidate))
            {
                spread = candidate;
                return;
            }

            var previousValue = spread;
            spread = candidate;
            try
            {
                MarkParamsDirty(WobbleModifier.Members.Spread);
            }
            catch (Exception originalException)
            {
                _ = spread;
                spread = previousValue;

                try
                {
                    MarkParamsDirty(WobbleModifier.Members.Spread);
                }
                catch (Exception rollbackException)
                {
                    throw new AggregateException("State transition failed and its rollback also failed.", new[] { originalException, rollbackException });
                }

                throw;
            }
        }

        protected override void __LS_InitializeOwnedStateCore()
        {
            global::BelraLix.StateOwnership.Initialize(this);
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
            if (source is WobbleModifier concrete)
            {
                if (member == Members.Angle)
                {
                    __LS_Set_angle(concrete.angle);
                    return true;
                }

                if (member == Members.Frequency)
                {
                    __LS_Set_frequency(concrete.frequency);
                    return true;
                }

                if (member == Members.Spread)
                {
                    __LS_Set_spread(concrete.spread);
                    return true;
                }
            }

            return base.__LS_ReplayStateMemberCore(source, member);
        }

        protected override BaseModifier __LS_CreateStateCopyCore()
        {
            return new WobbleModifier();
        }

        protected override void __LS_CopyStateCore(object source, StateCopyContext context)
        {
            base.__LS_CopyStateCore(source, context);
            var concrete = (WobbleModifier)source;
            angle = concrete.angle;
            frequency = concrete.frequency;
            spread = concrete.spread;
        }

        protected override void __LS_ReplayStateCore(object source, StateCopyContext context)
        {
            base.__LS_ReplayStateCore(source, context);
            var concrete = (WobbleModifier)source;
            __LS_Set_angle(concrete.angle);
            __LS_Set_frequency(concrete.frequency);
            __LS_Set_spread(concrete.spread);
        }

        [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")]
        protected internal override ParameterDescriptorSet Descriptors => Param.All;

        public static class Param
        {
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")]
            public static readonly ParameterDescriptor<WobbleModifier, float> Angle = ParameterDescriptor.From(StateAccess.Angle, (byte)0);
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")]
            public static readonly ParameterDescriptor<WobbleModifier, float> Frequency = ParameterDescriptor.From(StateAccess.Frequency, (byte)1);
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")]
            public static readonly ParameterDescriptor<WobbleModifier, float> Spread = ParameterDescriptor.From(StateAccess.Spread, (byte)2);
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")]
            public static readonly ParameterDescriptorSet All = new ParameterDescriptorSet(typeof(WobbleModifier), 3, GlyphParamModifier<WobbleModifier.Params>.Param.All, new ParameterDescriptor[]
            {
                Angle,
                Frequency,
                Spread
            });
        }

        public struct Params
        {
            public float angle;
            public float frequency;
            public float spread;
        }
    }
}

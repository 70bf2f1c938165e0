using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using UnityEngine;

namespace BelraLix
{
    /// <summary>Random per-glyph jitter.</summary>
    /// <description>Applies deterministic per-glyph jitter. Amplitude sets the positional offset; angle sets the rotation offset. Rate sets how often the jitter re-rolls per phase unit.</description>
    [Serializable]
    [TypeGroup("Animation", 5)]
    [TypeDescription("Random per-glyph jitter.")]
    [GenerateParameters]
    public class ShakeModifier : GlyphParamModifier<ShakeModifier.Params>, IStateAccessSource, IPropertySource
    {
        protected override string AttributeKey => "shake";

        [Tooltip("Peak positional jitter in pixels.")]
        [SerializeField][Parameter] [Essential] [StateProperty(nameof(MarkParamsDirty))]
        private float amplitude = 1.5f;

        [Tooltip("Peak tilt in degrees. 0 keeps glyphs upright.")]
        [SerializeField][Parameter] [StateProperty(nameof(MarkParamsDirty))]
        private float angle = 6f;

        [Tooltip("Jitter re-rolls per phase unit.")]
        [SerializeField][Parameter] [Essential] [StateProperty(nameof(MarkParamsDirty))]
        private float rate = 15f;

        public struct Params
        {
            public float amplitude;
            public float angle;
            public float rate;
        }

        protected override Params ResolveParams(in RangeApplyContext context)
        {
            return new Params
            {
                amplitude = Param.Amplitude.Resolve(this, in context),
                angle = Param.Angle.Resolve(this, in context),
                rate = Param.Rate.Resolve(this, in context),
            };
        }

        protected override void OnGlyph(UniTextMeshGenerator gen, int cluster, in Params p, float phase)
        {
            int stage = Mathf.FloorToInt(phase * p.rate);
            var verts = gen.Vertices;
            int i = gen.faceBaseIdx;
            if (p.amplitude != 0f)
            {
                float amp = p.amplitude;
                float dx = HashNoise.HashSigned(cluster, stage, 1) * amp;
                float dy = HashNoise.HashSigned(cluster, stage, 2) * amp;
                gen.OffsetQuad(i, dx, dy);
            }
            if (p.angle != 0f)
            {
                var center = UniText.Glyph.Center(verts, i);
                float rad = HashNoise.HashSigned(cluster, stage, 3) * p.angle * Mathf.Deg2Rad;
                UniText.Glyph.Rotate(verts, i, center.x, center.y, rad);
            }
        }

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public float Amplitude
        {
            get => amplitude;
            set => __LS_Set_amplitude(value);
        }

        private void __LS_Set_amplitude(float candidate)
        {
            if (amplitude.Equals(candidate))
            {
                amplitude = candidate;
                return;
            }

            float __lsPrevious = amplitude;
            amplitude = candidate;
            try
            {
                MarkParamsDirty(Members.Amplitude);
            }
            catch (Exception __lsFirst)
            {
                amplitude = __lsPrevious;
                try
                {
                    MarkParamsDirty(Members.Amplitude);
                }
                catch (Exception __lsSecond)
                {
                    throw new AggregateException("State transition failed and its rollback also failed.", __lsFirst, __lsSecond);
                }
                throw;
            }
        }

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public float Angle
        {
            get => angle;
            set => __LS_Set_angle(value);
        }

        private void __LS_Set_angle(float candidate)
        {
            if (angle.Equals(candidate))
            {
                angle = candidate;
                return;
            }

            float __lsPrevious = angle;
            angle = candidate;
            try
            {
                MarkParamsDirty(Members.Angle);
            }
            catch (Exception __lsFirst)
            {
                angle = __lsPrevious;
                try
                {
                    MarkParamsDirty(Members.Angle);
                }
                catch (Exception __lsSecond)
                {
                    throw new AggregateException("State transition failed and its rollback also failed.", __lsFirst, __lsSecond);
                }
                throw;
            }
        }

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public float Rate
        {
            get => rate;
            set => __LS_Set_rate(value);
        }

        private void __LS_Set_rate(float candidate)
        {
            if (rate.Equals(candidate))
            {
                rate = candidate;
                return;
            }

            float __lsPrevious = rate;
            rate = candidate;
            try
            {
                MarkParamsDirty(Members.Rate);
            }
            catch (Exception __lsFirst)
            {
                rate = __lsPrevious;
                try
                {
                    MarkParamsDirty(Members.Rate);
                }
                catch (Exception __lsSecond)
                {
                    throw new AggregateException("State transition failed and its rollback also failed.", __lsFirst, __lsSecond);
                }
                throw;
            }
        }

        public static class Members
        {
            public static readonly StateMember Amplitude = StateMember.Create<ShakeModifier>(1);
            public static readonly StateMember Angle = StateMember.Create<ShakeModifier>(2);
            public static readonly StateMember Rate = StateMember.Create<ShakeModifier>(3);
        }



        public static class StateAccess
        {
            public static readonly StateAccessor<ShakeModifier, float> Amplitude = new StateAccessor<ShakeModifier, float>(global::BelraLix.ShakeModifier.Members.Amplitude, "amplitude", __lsOwner => __lsOwner.amplitude, (__lsOwner, __lsValue) =>     __lsOwner.__LS_Set_amplitude(__lsValue), __lsOwner => __lsOwner.MarkParamsDirty(global::BelraLix.ShakeModifier.Members.Amplitude), PropertyValueAdapters.Get<float>());
            public static readonly StateAccessor<ShakeModifier, float> Angle = new StateAccessor<ShakeModifier, float>(global::BelraLix.ShakeModifier.Members.Angle, "angle", __lsOwner => __lsOwner.angle, (__lsOwner, __lsValue) =>     __lsOwner.__LS_Set_angle(__lsValue), __lsOwner => __lsOwner.MarkParamsDirty(global::BelraLix.ShakeModifier.Members.Angle), PropertyValueAdapters.Get<float>());
            public static readonly StateAccessor<ShakeModifier, float> Rate = new StateAccessor<ShakeModifier, float>(global::BelraLix.ShakeModifier.Members.Rate, "rate", __lsOwner => __lsOwner.rate, (__lsOwner, __lsValue) =>     __lsOwner.__LS_Set_rate(__lsValue), __lsOwner => __lsOwner.MarkParamsDirty(global::BelraLix.ShakeModifier.Members.Rate), PropertyValueAdapters.Get<float>());

            private static readonly StateAccessor[] __lsOwnAccess = { Amplitude, Angle, Rate };
            public static readonly StateAccessor[] All = StateArray.Concat(GlyphParamModifier<global::BelraLix.ShakeModifier.Params>.StateAccess.All, __lsOwnAccess);
            private static readonly StateAccessor[] __lsOwnMarked = { Amplitude, Angle, Rate };
            public static readonly StateAccessor[] Marked = StateArray.Concat(GlyphParamModifier<global::BelraLix.ShakeModifier.Params>.StateAccess.Marked, __lsOwnMarked);
        }

        StateAccessor[] IStateAccessSource.StateAccessors => StateAccess.All;
        StateAccessor[] IStateAccessSource.MarkedStateAccessors => StateAccess.Marked;

        [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")] protected internal override ParameterDescriptorSet Descriptors => Param.All;
        public static class Param
        {
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")] public static readonly ParameterDescriptor<ShakeModifier, float> Amplitude = ParameterDescriptor.From(StateAccess.Amplitude, 0);
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")] public static readonly ParameterDescriptor<ShakeModifier, float> Angle = ParameterDescriptor.From(StateAccess.Angle, 1);
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")] public static readonly ParameterDescriptor<ShakeModifier, float> Rate = ParameterDescriptor.From(StateAccess.Rate, 2);

            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")] public static readonly ParameterDescriptorSet All = new ParameterDescriptorSet(typeof(ShakeModifier), 3,
                GlyphParamModifier<global::BelraLix.ShakeModifier.Params>.Param.All,
                Amplitude, Angle, Rate);
        }



        [EditorBrowsable(EditorBrowsableState.Never)] public struct __LS_ValueSnapshot
        {
            internal ShakeModifier value;
            internal GlyphParamModifier<global::BelraLix.ShakeModifier.Params>.__LS_ValueSnapshot baseState;
            internal float state_amplitude;
            internal float state_angle;
            internal float state_rate;

            public bool StateEquals(ShakeModifier current)
            {
                if (current == null) return value == null;
                if (value == null) return false;
                if (!ReferenceEquals(value, current)) return false;

                if (!baseState.StateEquals(current)) return false;
                if (!state_amplitude.Equals(current.amplitude)) return false;
                if (!state_angle.Equals(current.angle)) return false;
                if (!state_rate.Equals(current.rate)) return false;
                return true;
            }

            public bool StateEquals(in global::BelraLix.ShakeModifier.__LS_ValueSnapshot current)
            {
                if ((value == null) != (current.value == null)) return false;
                if (value == null) return true;
                if (!ReferenceEquals(value, current.value)) return false;

                if (!baseState.StateEquals(in current.baseState)) return false;
                if (!state_amplitude.Equals(current.state_amplitude)) return false;
                if (!state_angle.Equals(current.state_angle)) return false;
                if (!state_rate.Equals(current.state_rate)) return false;
                return true;
            }

            public ShakeModifier Restore()
            {
                if (value == null) return null;
                value.__LS_RestoreValueSnapshot(this);
                value.__LS_BindStateCollectionsCore();
                return value;
            }

            public void CopyFrom(in global::BelraLix.ShakeModifier.__LS_ValueSnapshot source)
            {
                if (source.value == null)
                {
                    this = default;
                    return;
                }

                value = source.value;
                baseState.CopyFrom(in source.baseState);
                state_amplitude = source.state_amplitude;
                state_angle = source.state_angle;
                state_rate = source.state_rate;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public readonly struct __LS_ValueSnapshotStrategy : IStateCollectionElementSnapshot<ShakeModifier, global::BelraLix.ShakeModifier.__LS_ValueSnapshot>
        {
            public void Capture(ShakeModifier value, ref global::BelraLix.ShakeModifier.__LS_ValueSnapshot snapshot)
            {
                if (value == null)
                {
                    snapshot = default;
                    return;
                }

                value.__LS_CaptureValueSnapshot(ref snapshot);
            }
            public void CopySnapshot(in global::BelraLix.ShakeModifier.__LS_ValueSnapshot source, ref global::BelraLix.ShakeModifier.__LS_ValueSnapshot destination) { destination.CopyFrom(in source); }
            public bool StateEquals(ShakeModifier value, in global::BelraLix.ShakeModifier.__LS_ValueSnapshot snapshot) { global::BelraLix.ShakeModifier.__LS_ValueSnapshot current = snapshot; return current.StateEquals(value); }
            public bool SnapshotEquals(in global::BelraLix.ShakeModifier.__LS_ValueSnapshot previous, in global::BelraLix.ShakeModifier.__LS_ValueSnapshot current) { global::BelraLix.ShakeModifier.__LS_ValueSnapshot left = previous; return left.StateEquals(in current); }
            public bool SnapshotValuesEqual(in global::BelraLix.ShakeModifier.__LS_ValueSnapshot previous, in global::BelraLix.ShakeModifier.__LS_ValueSnapshot current) => __LS_ValueEquals(previous.value, current.value);
            public ShakeModifier Restore(in global::BelraLix.ShakeModifier.__LS_ValueSnapshot snapshot) { global::BelraLix.ShakeModifier.__LS_ValueSnapshot current = snapshot; return current.Restore(); }
            public ShakeModifier SnapshotValue(in global::BelraLix.ShakeModifier.__LS_ValueSnapshot snapshot) => snapshot.value;
            public bool ValuesEqual(ShakeModifier previous, ShakeModifier current) => __LS_ValueEquals(previous, current);
            void IStateCollectionElementSnapshot<ShakeModifier, global::BelraLix.ShakeModifier.__LS_ValueSnapshot>.CopySnapshot(in global::BelraLix.ShakeModifier.__LS_ValueSnapshot source, ref global::BelraLix.ShakeModifier.__LS_ValueSnapshot destination) { CopySnapshot(in source, ref destination); }
            bool IStateCollectionElementSnapshot<ShakeModifier, global::BelraLix.ShakeModifier.__LS_ValueSnapshot>.StateEquals(ShakeModifier value, in global::BelraLix.ShakeModifier.__LS_ValueSnapshot snapshot) => StateEquals(value, in snapshot);
            bool IStateCollectionElementSnapshot<ShakeModifier, global::BelraLix.ShakeModifier.__LS_ValueSnapshot>.SnapshotEquals(in global::BelraLix.ShakeModifier.__LS_ValueSnapshot previous, in global::BelraLix.ShakeModifier.__LS_ValueSnapshot current) => SnapshotEquals(in previous, in current);
            bool IStateCollectionElementSnapshot<ShakeModifier, global::BelraLix.ShakeModifier.__LS_ValueSnapshot>.SnapshotValuesEqual(in global::BelraLix.ShakeModifier.__LS_ValueSnapshot previous, in global::BelraLix.ShakeModifier.__LS_ValueSnapshot current) => SnapshotValuesEqual(in previous, in current);
            ShakeModifier IStateCollectionElementSnapshot<ShakeModifier, global::BelraLix.ShakeModifier.__LS_ValueSnapshot>.Restore(in global::BelraLix.ShakeModifier.__LS_ValueSnapshot snapshot) => Restore(in snapshot);
            ShakeModifier IStateCollectionElementSnapshot<ShakeModifier, global::BelraLix.ShakeModifier.__LS_ValueSnapshot>.SnapshotValue(in global::BelraLix.ShakeModifier.__LS_ValueSnapshot snapshot) => SnapshotValue(in snapshot);
        }

        IPropertyReader[] IPropertySource.PropertyAccessors => PropertyAccess.__LS_Table;

        public static class PropertyAccess
        {
            private static readonly IPropertyReader[] __lsOwnProperties = { StateAccess.Amplitude, StateAccess.Angle, StateAccess.Rate };
            public static readonly IPropertyReader[] __LS_Table = StateArray.Concat(GlyphParamModifier<global::BelraLix.ShakeModifier.Params>.PropertyAccess.__LS_Table, __lsOwnProperties);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        protected internal void __LS_CaptureValueSnapshot(ref global::BelraLix.ShakeModifier.__LS_ValueSnapshot snapshot)
        {
            snapshot.value = this;
            base.__LS_CaptureValueSnapshot(ref snapshot.baseState);
            snapshot.state_amplitude = amplitude;
            snapshot.state_angle = angle;
            snapshot.state_rate = rate;
        }
        protected internal void __LS_RestoreValueSnapshot(in global::BelraLix.ShakeModifier.__LS_ValueSnapshot snapshot)
        {
            base.__LS_RestoreValueSnapshot(snapshot.baseState);
            amplitude = snapshot.state_amplitude;
            angle = snapshot.state_angle;
            rate = snapshot.state_rate;
        }
        internal static bool __LS_ValueEquals(ShakeModifier previous, ShakeModifier current) => ReferenceEquals(previous, current);

        protected override void __LS_InitializeOwnedStateCore() { StateOwnership.Initialize(this); }
        protected override void __LS_VisitOwnedStateCore(IStateOwnershipVisitor visitor) { base.__LS_VisitOwnedStateCore(visitor); }
        protected override void __LS_BindStateCollectionsCore() { base.__LS_BindStateCollectionsCore(); }
        protected override void __LS_ValidateDeserializedStateCore() { base.__LS_ValidateDeserializedStateCore(); }
        protected override bool __LS_ReplayStateMemberCore(IStateMemberReplay source, StateMember member)
        {
            if (source is ShakeModifier o)
            {
                if (member == Members.Amplitude) { __LS_Set_amplitude(o.amplitude); return true; }
                if (member == Members.Angle) { __LS_Set_angle(o.angle); return true; }
                if (member == Members.Rate) { __LS_Set_rate(o.rate); return true; }
            }

            return base.__LS_ReplayStateMemberCore(source, member);
        }

        protected override BaseModifier __LS_CreateStateCopyCore() { return new global::BelraLix.ShakeModifier(); }
        protected override void __LS_CopyStateCore(object source, StateCopyContext context)
        {
            base.__LS_CopyStateCore(source, context);

            global::BelraLix.ShakeModifier typedSource = (global::BelraLix.ShakeModifier)source;
            amplitude = typedSource.amplitude;
            angle = typedSource.angle;
            rate = typedSource.rate;
        }

        protected override void __LS_ReplayStateCore(object source, StateCopyContext context)
        {
            base.__LS_ReplayStateCore(source, context);

            global::BelraLix.ShakeModifier typedSource = (global::BelraLix.ShakeModifier)source;
            __LS_Set_amplitude(typedSource.amplitude);
            __LS_Set_angle(typedSource.angle);
            __LS_Set_rate(typedSource.rate);
        }
    }
}

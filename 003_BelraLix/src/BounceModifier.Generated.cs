// Generated half of BounceModifier, written in the forms BelraLix.StateCodeGen and BelraLix.UniText.ParamCodeGen give.
using System.CodeDom.Compiler;
using UnityEngine;

namespace BelraLix
{
    public partial class BounceModifier : IStateAccessSource, IPropertySource
    {
        public static class Members
        {
            public static readonly StateMember Amplitude = StateMember.Create<BounceModifier>(1);
            public static readonly StateMember Frequency = StateMember.Create<BounceModifier>(2);
            public static readonly StateMember Spread = StateMember.Create<BounceModifier>(3);
        }

        public new static class StateAccess
        {
            public static readonly StateAccessor<BounceModifier, float> Amplitude = new(Members.Amplitude, nameof(amplitude), owner => owner.amplitude, (owner, value) => owner.Amplitude = value, owner => owner.MarkParamsDirty(Members.Amplitude), PropertyValueAdapters.Get<float>());
            public static readonly StateAccessor<BounceModifier, float> Frequency = new(Members.Frequency, nameof(frequency), owner => owner.frequency, (owner, value) => owner.Frequency = value, owner => owner.MarkParamsDirty(Members.Frequency), PropertyValueAdapters.Get<float>());
            public static readonly StateAccessor<BounceModifier, float> Spread = new(Members.Spread, nameof(spread), owner => owner.spread, (owner, value) => owner.Spread = value, owner => owner.MarkParamsDirty(Members.Spread), PropertyValueAdapters.Get<float>());

            private static readonly StateAccessor[] __lsOwnAccess = { Amplitude, Frequency, Spread };
            public static readonly StateAccessor[] All = StateArray.Concat(GlyphParamModifier<BounceModifier.Params>.StateAccess.All, __lsOwnAccess);
            public static readonly StateAccessor[] Marked = StateArray.Concat(GlyphParamModifier<BounceModifier.Params>.StateAccess.Marked, __lsOwnAccess);
        }

        public new static class PropertyAccess
        {
            private static readonly IPropertyReader[] __lsOwnProperties = { StateAccess.Amplitude, StateAccess.Frequency, StateAccess.Spread };
            public static readonly IPropertyReader[] __LS_Table = StateArray.Concat(GlyphParamModifier<BounceModifier.Params>.PropertyAccess.__LS_Table, __lsOwnProperties);
        }

        StateAccessor[] IStateAccessSource.StateAccessors => StateAccess.All;
        StateAccessor[] IStateAccessSource.MarkedStateAccessors => StateAccess.Marked;
        IPropertyReader[] IPropertySource.PropertyAccessors => PropertyAccess.__LS_Table;

        public new static class Param
        {
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")] public static readonly ParameterDescriptor<BounceModifier, float> Amplitude = ParameterDescriptor.From(StateAccess.Amplitude, 0);
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")] public static readonly ParameterDescriptor<BounceModifier, float> Frequency = ParameterDescriptor.From(StateAccess.Frequency, 1);
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")] public static readonly ParameterDescriptor<BounceModifier, float> Spread = ParameterDescriptor.From(StateAccess.Spread, 2);
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")] public static readonly ParameterDescriptorSet All = new(typeof(BounceModifier), 3, GlyphParamModifier<BounceModifier.Params>.Param.All, Amplitude, Frequency, Spread);
        }

        [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")]
        protected internal override ParameterDescriptorSet Descriptors => Param.All;

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public float Amplitude
        {
            get => amplitude;
            set
            {
                if (ValueEquality<float>.Same(amplitude, value)) return;
                amplitude = value;
                MarkParamsDirty(Members.Amplitude);
            }
        }

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public float Frequency
        {
            get => frequency;
            set
            {
                if (ValueEquality<float>.Same(frequency, value)) return;
                frequency = value;
                MarkParamsDirty(Members.Frequency);
            }
        }

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public float Spread
        {
            get => spread;
            set
            {
                if (ValueEquality<float>.Same(spread, value)) return;
                spread = value;
                MarkParamsDirty(Members.Spread);
            }
        }
    }
}

// Generated half of PendulumModifier, written in the forms BelraLix.StateCodeGen and BelraLix.UniText.ParamCodeGen give.
using System.CodeDom.Compiler;
using UnityEngine;

namespace BelraLix
{
    public partial class PendulumModifier : IStateAccessSource, IPropertySource
    {
        public struct Params
        {
            public float angle;
            public float frequency;
            public float spread;
        }

        public static class Members
        {
            public static readonly StateMember Angle = StateMember.Create<PendulumModifier>(1);
            public static readonly StateMember Frequency = StateMember.Create<PendulumModifier>(2);
            public static readonly StateMember Spread = StateMember.Create<PendulumModifier>(3);
        }

        public new static class StateAccess
        {
            public static readonly StateAccessor<PendulumModifier, float> Angle = new(Members.Angle, nameof(angle), owner => owner.angle, (owner, value) => owner.Angle = value, owner => owner.MarkParamsDirty(Members.Angle), PropertyValueAdapters.Get<float>());
            public static readonly StateAccessor<PendulumModifier, float> Frequency = new(Members.Frequency, nameof(frequency), owner => owner.frequency, (owner, value) => owner.Frequency = value, owner => owner.MarkParamsDirty(Members.Frequency), PropertyValueAdapters.Get<float>());
            public static readonly StateAccessor<PendulumModifier, float> Spread = new(Members.Spread, nameof(spread), owner => owner.spread, (owner, value) => owner.Spread = value, owner => owner.MarkParamsDirty(Members.Spread), PropertyValueAdapters.Get<float>());

            private static readonly StateAccessor[] __lsOwnAccess = { Angle, Frequency, Spread };
            public static readonly StateAccessor[] All = StateArray.Concat(GlyphParamModifier<PendulumModifier.Params>.StateAccess.All, __lsOwnAccess);
            public static readonly StateAccessor[] Marked = StateArray.Concat(GlyphParamModifier<PendulumModifier.Params>.StateAccess.Marked, __lsOwnAccess);
        }

        public new static class PropertyAccess
        {
            private static readonly IPropertyReader[] __lsOwnProperties = { StateAccess.Angle, StateAccess.Frequency, StateAccess.Spread };
            public static readonly IPropertyReader[] __LS_Table = StateArray.Concat(GlyphParamModifier<PendulumModifier.Params>.PropertyAccess.__LS_Table, __lsOwnProperties);
        }

        StateAccessor[] IStateAccessSource.StateAccessors => StateAccess.All;
        StateAccessor[] IStateAccessSource.MarkedStateAccessors => StateAccess.Marked;
        IPropertyReader[] IPropertySource.PropertyAccessors => PropertyAccess.__LS_Table;

        public new static class Param
        {
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")] public static readonly ParameterDescriptor<PendulumModifier, float> Angle = ParameterDescriptor.From(StateAccess.Angle, 0);
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")] public static readonly ParameterDescriptor<PendulumModifier, float> Frequency = ParameterDescriptor.From(StateAccess.Frequency, 1);
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")] public static readonly ParameterDescriptor<PendulumModifier, float> Spread = ParameterDescriptor.From(StateAccess.Spread, 2);
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")] public static readonly ParameterDescriptorSet All = new(typeof(PendulumModifier), 3, GlyphParamModifier<PendulumModifier.Params>.Param.All, Angle, Frequency, Spread);
        }

        [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")]
        protected internal override ParameterDescriptorSet Descriptors => Param.All;

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public float Angle
        {
            get => angle;
            set
            {
                if (ValueEquality<float>.Same(angle, value)) return;
                angle = value;
                MarkParamsDirty(Members.Angle);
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

using System;
using System.CodeDom.Compiler;
using UnityEngine;

namespace BelraLix
{
    public sealed partial class AlphaModifier
    {
        public static class Members
        {
            public static readonly StateMember Alpha = StateMember.Create<AlphaModifier>(1);
        }

        public static class StateAccess
        {
            public static readonly StateAccessor<AlphaModifier, float> Alpha = new(Members.Alpha, nameof(alpha), owner => owner.alpha, (owner, value) => owner.Alpha = value, owner => owner.MarkMeshDirty(Members.Alpha), PropertyValueAdapters.Get<float>());
        }

        public static class Param
        {
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")] public static readonly ParameterDescriptor<AlphaModifier, float> Alpha = ParameterDescriptor.From<AlphaModifier, float>(StateAccess.Alpha, 0, ParseAlpha);
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")] public static readonly ParameterDescriptorSet All = new(typeof(AlphaModifier), 1, null, Alpha);
        }

        [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")]
        protected internal override ParameterDescriptorSet Descriptors => Param.All;

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public float Alpha
        {
            get => alpha;
            set
            {
                value = Mathf.Clamp01(value);
                if (ValueEquality<float>.Same(alpha, value)) return;
                alpha = value;
                MarkMeshDirty(Members.Alpha);
            }
        }
    }
}

using System;
using System.CodeDom.Compiler;
using UnityEngine;

namespace BelraLix
{
    public partial class LetterSpacingModifier
    {
        public static class Members
        {
            public static readonly StateMember Spacing = StateMember.Create<LetterSpacingModifier>(1);
        }

        public static class StateAccess
        {
            public static readonly StateAccessor<LetterSpacingModifier, float> Spacing = new(Members.Spacing, nameof(spacing), owner => owner.spacing, (owner, value) => owner.Spacing = value, owner => owner.MarkLayoutDirty(Members.Spacing), PropertyValueAdapters.Get<float>());
        }

        public static class Param
        {
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")] public static readonly ParameterDescriptor<LetterSpacingModifier, float> Spacing = ParameterDescriptor.From<LetterSpacingModifier, float>(StateAccess.Spacing, 0);
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")] public static readonly ParameterDescriptorSet All = new(typeof(LetterSpacingModifier), 1, null, Spacing);
        }

        [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")]
        protected internal override ParameterDescriptorSet Descriptors => Param.All;

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public float Spacing
        {
            get => spacing;
            set
            {
                if (ValueEquality<float>.Same(spacing, value)) return;
                spacing = value;
                MarkLayoutDirty(Members.Spacing);
            }
        }
    }
}

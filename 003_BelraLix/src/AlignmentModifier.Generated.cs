using System;
using System.CodeDom.Compiler;
using UnityEngine;

namespace BelraLix
{
    public partial class AlignmentModifier
    {
        public static class Members
        {
            public static readonly StateMember Alignment = StateMember.Create<AlignmentModifier>(1);
        }

        public static class StateAccess
        {
            public static readonly StateAccessor<AlignmentModifier, HorizontalAlignment> Alignment = new(Members.Alignment, nameof(alignment), owner => owner.alignment, (owner, value) => owner.Alignment = value, owner => owner.MarkLayoutDirty(Members.Alignment), PropertyValueAdapters.Enum<HorizontalAlignment>(value => (byte)value, value => (HorizontalAlignment)(byte)value));
        }

        public static class Param
        {
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")] public static readonly ParameterDescriptor<AlignmentModifier, HorizontalAlignment> Alignment = ParameterDescriptor.FromEnum<AlignmentModifier, HorizontalAlignment>(StateAccess.Alignment, 0);
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")] public static readonly ParameterDescriptorSet All = new(typeof(AlignmentModifier), 1, null, Alignment);
        }

        [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")]
        protected internal override ParameterDescriptorSet Descriptors => Param.All;

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public HorizontalAlignment Alignment
        {
            get => alignment;
            set
            {
                if (ValueEquality<HorizontalAlignment>.Same(alignment, value)) return;
                alignment = value;
                MarkLayoutDirty(Members.Alignment);
            }
        }
    }
}

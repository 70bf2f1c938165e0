using System;
using System.CodeDom.Compiler;
using UnityEngine;

namespace BelraLix
{
    public partial class SizeModifier
    {
        public static class Members
        {
            public static readonly StateMember Size = StateMember.Create<SizeModifier>(1);
        }

        public static class StateAccess
        {
            public static readonly StateAccessor<SizeModifier, UnitValue> Size = new(Members.Size, nameof(size), owner => owner.size, (owner, value) => owner.Size = value, owner => owner.MarkTextDirty(Members.Size), BelraLix.GeneratedPropertyValues.__Value_BelraLix_002eUnitValue.Adapter);
        }

        public static class Param
        {
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")] public static readonly ParameterDescriptor<SizeModifier, UnitValue> Size = ParameterDescriptor.From<SizeModifier, UnitValue>(StateAccess.Size, 0);
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")] public static readonly ParameterDescriptorSet All = new(typeof(SizeModifier), 1, null, Size);
        }

        [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")]
        protected internal override ParameterDescriptorSet Descriptors => Param.All;

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public UnitValue Size
        {
            get => size;
            set
            {
                if (ValueEquality<UnitValue>.Same(size, value)) return;
                size = value;
                MarkTextDirty(Members.Size);
            }
        }
    }
}

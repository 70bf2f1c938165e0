using System;
using System.CodeDom.Compiler;
using UnityEngine;

namespace BelraLix
{
    public partial class ColorModifier
    {
        public static class Members
        {
            public static readonly StateMember Color = StateMember.Create<ColorModifier>(1);
        }

        public static class StateAccess
        {
            public static readonly StateAccessor<ColorModifier, Color> Color = new(Members.Color, nameof(color), owner => owner.color, (owner, value) => owner.Color = value, owner => owner.MarkMeshDirty(Members.Color), PropertyValueAdapters.Get<Color>());
        }

        public static class Param
        {
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")] public static readonly ParameterDescriptor<ColorModifier, Color> Color = ParameterDescriptor.From<ColorModifier, Color>(StateAccess.Color, 0);
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")] public static readonly ParameterDescriptorSet All = new(typeof(ColorModifier), 1, null, Color);
        }

        [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")]
        protected internal override ParameterDescriptorSet Descriptors => Param.All;

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public Color Color
        {
            get => color;
            set
            {
                if (ValueEquality<Color>.Same(color, value)) return;
                color = value;
                MarkMeshDirty(Members.Color);
            }
        }
    }
}

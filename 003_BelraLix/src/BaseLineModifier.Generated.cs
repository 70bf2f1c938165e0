using System;
using System.CodeDom.Compiler;
using UnityEngine;

namespace BelraLix
{
    public abstract partial class BaseLineModifier
    {
        public static class Members
        {
            public static readonly StateMember Style = StateMember.Create<BaseLineModifier>(1);
            public static readonly StateMember Thickness = StateMember.Create<BaseLineModifier>(2);
            public static readonly StateMember Offset = StateMember.Create<BaseLineModifier>(3);
            public static readonly StateMember Color = StateMember.Create<BaseLineModifier>(4);
        }

        public static class StateAccess
        {
            public static readonly StateAccessor<BaseLineModifier, LineStyle> Style = new(Members.Style, nameof(style), owner => owner.style, (owner, value) => owner.Style = value, owner => owner.MarkMeshDirty(Members.Style), PropertyValueAdapters.Enum<LineStyle>(value => (byte)value, value => (LineStyle)(byte)value));
            public static readonly StateAccessor<BaseLineModifier, UnitValue> Thickness = new(Members.Thickness, nameof(thickness), owner => owner.thickness, (owner, value) => owner.Thickness = value, owner => owner.MarkMeshDirty(Members.Thickness), BelraLix.GeneratedPropertyValues.__Value_BelraLix_002eUnitValue.Adapter);
            public static readonly StateAccessor<BaseLineModifier, UnitValue> Offset = new(Members.Offset, nameof(offset), owner => owner.offset, (owner, value) => owner.Offset = value, owner => owner.MarkMeshDirty(Members.Offset), BelraLix.GeneratedPropertyValues.__Value_BelraLix_002eUnitValue.Adapter);
            public static readonly StateAccessor<BaseLineModifier, string> Color = new(Members.Color, nameof(color), owner => owner.color, (owner, value) => owner.Color = value, owner => owner.MarkMeshDirty(Members.Color), PropertyValueAdapters.Get<string>());
        }

        /// <summary>Slots 0, 1, 2 and 4 of the parameter; slot 3 is read by none.</summary>
        public static class Param
        {
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")] public static readonly ParameterDescriptor<BaseLineModifier, LineStyle> Style = ParameterDescriptor.FromEnum<BaseLineModifier, LineStyle>(StateAccess.Style, 0);
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")] public static readonly ParameterDescriptor<BaseLineModifier, UnitValue> Thickness = ParameterDescriptor.From<BaseLineModifier, UnitValue>(StateAccess.Thickness, 1);
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")] public static readonly ParameterDescriptor<BaseLineModifier, UnitValue> Offset = ParameterDescriptor.From<BaseLineModifier, UnitValue>(StateAccess.Offset, 2);
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")] public static readonly ParameterDescriptor<BaseLineModifier, string> Color = ParameterDescriptor.From<BaseLineModifier, string>(StateAccess.Color, 4);
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")] public static readonly ParameterDescriptorSet All = new(typeof(BaseLineModifier), 5, null, Style, Thickness, Offset, Color);
        }

        [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")]
        protected internal override ParameterDescriptorSet Descriptors => Param.All;

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public LineStyle Style { get => style; set { if (style == value) return; style = value; MarkMeshDirty(Members.Style); } }

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public UnitValue Thickness { get => thickness; set { if (ValueEquality<UnitValue>.Same(thickness, value)) return; thickness = value; MarkMeshDirty(Members.Thickness); } }

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public UnitValue Offset { get => offset; set { if (ValueEquality<UnitValue>.Same(offset, value)) return; offset = value; MarkMeshDirty(Members.Offset); } }

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public string Color { get => color; set { if (color == value) return; color = value; MarkMeshDirty(Members.Color); } }
    }
}

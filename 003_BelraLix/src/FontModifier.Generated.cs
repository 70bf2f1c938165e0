// Generated half of FontModifier, written in the forms BelraLix.StateCodeGen and BelraLix.UniText.ParamCodeGen give.
using System.CodeDom.Compiler;

namespace BelraLix
{
    public partial class FontModifier : IStateAccessSource, IPropertySource
    {
        public static class Members
        {
            public static readonly StateMember FamilyName = StateMember.Create<FontModifier>(1);
        }

        public new static class StateAccess
        {
            public static readonly StateAccessor<FontModifier, string> FamilyName = new(Members.FamilyName, nameof(familyName), owner => owner.familyName, (owner, value) => owner.FamilyName = value, owner => owner.MarkTextDirty(Members.FamilyName), PropertyValueAdapters.Get<string>());

            private static readonly StateAccessor[] __lsOwnAccess = { FamilyName };
            public static readonly StateAccessor[] All = StateArray.Concat(BaseModifier.StateAccess.All, __lsOwnAccess);
            public static readonly StateAccessor[] Marked = StateArray.Concat(BaseModifier.StateAccess.Marked, __lsOwnAccess);
        }

        public new static class PropertyAccess
        {
            private static readonly IPropertyReader[] __lsOwnProperties = { StateAccess.FamilyName };
            public static readonly IPropertyReader[] __LS_Table = StateArray.Concat(BaseModifier.PropertyAccess.__LS_Table, __lsOwnProperties);
        }

        StateAccessor[] IStateAccessSource.StateAccessors => StateAccess.All;
        StateAccessor[] IStateAccessSource.MarkedStateAccessors => StateAccess.Marked;
        IPropertyReader[] IPropertySource.PropertyAccessors => PropertyAccess.__LS_Table;

        public static class Param
        {
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")] public static readonly ParameterDescriptor<FontModifier, string> FamilyName = ParameterDescriptor.From(StateAccess.FamilyName, 0);
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")] public static readonly ParameterDescriptorSet All = new(typeof(FontModifier), 1, null, FamilyName);
        }

        [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")]
        protected internal override ParameterDescriptorSet Descriptors => Param.All;

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public string FamilyName
        {
            get => familyName;
            set
            {
                if (familyName == value) return;
                familyName = value;
                MarkTextDirty(Members.FamilyName);
            }
        }
    }
}

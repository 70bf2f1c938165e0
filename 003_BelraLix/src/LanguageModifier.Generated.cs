using System;
using System.CodeDom.Compiler;
using UnityEngine;

namespace BelraLix
{
    public partial class LanguageModifier
    {
        public static class Members
        {
            public static readonly StateMember Language = StateMember.Create<LanguageModifier>(1);
        }

        public static class StateAccess
        {
            public static readonly StateAccessor<LanguageModifier, string> Language = new(Members.Language, nameof(language), owner => owner.language, (owner, value) => owner.Language = value, owner => owner.MarkTextDirty(Members.Language), PropertyValueAdapters.Get<string>());
        }

        public static class Param
        {
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")] public static readonly ParameterDescriptor<LanguageModifier, string> Language = ParameterDescriptor.From<LanguageModifier, string>(StateAccess.Language, 0);
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")] public static readonly ParameterDescriptorSet All = new(typeof(LanguageModifier), 1, null, Language);
        }

        [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")]
        protected internal override ParameterDescriptorSet Descriptors => Param.All;

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public string Language
        {
            get => language;
            set
            {
                if (ValueEquality<string>.Same(language, value)) return;
                language = value;
                MarkTextDirty(Members.Language);
            }
        }
    }
}

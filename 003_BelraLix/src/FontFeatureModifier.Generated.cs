using System;
using System.CodeDom.Compiler;
using UnityEngine;

namespace BelraLix
{
    public partial class FontFeatureModifier
    {
        public static class Members
        {
            public static readonly StateMember Features = StateMember.Create<FontFeatureModifier>(1);
        }

        public static class StateAccess
        {
            public static readonly StateAccessor<FontFeatureModifier, string> Features = new(Members.Features, nameof(features), owner => owner.features, (owner, value) => owner.Features = value, owner => owner.MarkTextDirty(Members.Features), PropertyValueAdapters.Get<string>());
        }

        public static class Param
        {
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")] public static readonly ParameterDescriptor<FontFeatureModifier, string> Features = ParameterDescriptor.From<FontFeatureModifier, string>(StateAccess.Features, 0);
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")] public static readonly ParameterDescriptorSet All = new(typeof(FontFeatureModifier), 1, null, Features);
        }

        [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")]
        protected internal override ParameterDescriptorSet Descriptors => Param.All;

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public string Features
        {
            get => features;
            set
            {
                if (ValueEquality<string>.Same(features, value)) return;
                features = value;
                MarkTextDirty(Members.Features);
            }
        }
    }
}

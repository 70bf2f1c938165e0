using System;
using System.CodeDom.Compiler;
using UnityEngine;

namespace BelraLix
{
    public abstract partial class InteractiveModifierBase
    {
        public static class Members
        {
            public static readonly StateMember InteractionPriority = StateMember.Create<InteractiveModifierBase>(1);
            public static readonly StateMember ActivationScope = StateMember.Create<InteractiveModifierBase>(2);
            public static readonly StateMember HitPadding = StateMember.Create<InteractiveModifierBase>(3);
            public static readonly StateMember MinimumHitSize = StateMember.Create<InteractiveModifierBase>(4);
            public static readonly StateMember WrappedGapPolicy = StateMember.Create<InteractiveModifierBase>(5);
            public static readonly StateMember WhitespacePolicy = StateMember.Create<InteractiveModifierBase>(6);
            public static readonly StateMember InlineObjectPolicy = StateMember.Create<InteractiveModifierBase>(7);
            public static readonly StateMember RoutingProfile = StateMember.Create<InteractiveModifierBase>(8);
            public static readonly StateMember Focusable = StateMember.Create<InteractiveModifierBase>(9);
        }

        public static class StateAccess
        {
            public static readonly StateAccessor<InteractiveModifierBase, int> InteractionPriority = new(Members.InteractionPriority, nameof(interactionPriority), owner => owner.interactionPriority, (owner, value) => { owner.interactionPriority = value; owner.MarkMeshDirty(Members.InteractionPriority); }, owner => owner.MarkMeshDirty(Members.InteractionPriority), PropertyValueAdapters.Get<int>());
            public static readonly StateAccessor<InteractiveModifierBase, RangeInteractionScope> ActivationScope = new(Members.ActivationScope, nameof(activationScope), owner => owner.activationScope, (owner, value) => { owner.activationScope = value; owner.MarkMeshDirty(Members.ActivationScope); }, owner => owner.MarkMeshDirty(Members.ActivationScope), PropertyValueAdapters.Enum<RangeInteractionScope>(value => (byte)value, value => (RangeInteractionScope)(byte)value));
            public static readonly StateAccessor<InteractiveModifierBase, UnitVector2> HitPadding = new(Members.HitPadding, nameof(hitPadding), owner => owner.hitPadding, (owner, value) => { owner.hitPadding = value; owner.MarkMeshDirty(Members.HitPadding); }, owner => owner.MarkMeshDirty(Members.HitPadding), GeneratedPropertyValues.__Value_BelraLix_002eUnitVector2.Adapter);
            public static readonly StateAccessor<InteractiveModifierBase, UnitVector2> MinimumHitSize = new(Members.MinimumHitSize, nameof(minimumHitSize), owner => owner.minimumHitSize, (owner, value) => { owner.minimumHitSize = value; owner.MarkMeshDirty(Members.MinimumHitSize); }, owner => owner.MarkMeshDirty(Members.MinimumHitSize), GeneratedPropertyValues.__Value_BelraLix_002eUnitVector2.Adapter);
            public static readonly StateAccessor<InteractiveModifierBase, WrappedGapPolicy> WrappedGapPolicy = new(Members.WrappedGapPolicy, nameof(wrappedGapPolicy), owner => owner.wrappedGapPolicy, (owner, value) => { owner.wrappedGapPolicy = value; owner.MarkMeshDirty(Members.WrappedGapPolicy); }, owner => owner.MarkMeshDirty(Members.WrappedGapPolicy), PropertyValueAdapters.Enum<WrappedGapPolicy>(value => (byte)value, value => (WrappedGapPolicy)(byte)value));
            public static readonly StateAccessor<InteractiveModifierBase, RangeWhitespacePolicy> WhitespacePolicy = new(Members.WhitespacePolicy, nameof(whitespacePolicy), owner => owner.whitespacePolicy, (owner, value) => { owner.whitespacePolicy = value; owner.MarkMeshDirty(Members.WhitespacePolicy); }, owner => owner.MarkMeshDirty(Members.WhitespacePolicy), PropertyValueAdapters.Enum<RangeWhitespacePolicy>(value => (byte)value, value => (RangeWhitespacePolicy)(byte)value));
            public static readonly StateAccessor<InteractiveModifierBase, InlineObjectPolicy> InlineObjectPolicy = new(Members.InlineObjectPolicy, nameof(inlineObjectPolicy), owner => owner.inlineObjectPolicy, (owner, value) => { owner.inlineObjectPolicy = value; owner.MarkMeshDirty(Members.InlineObjectPolicy); }, owner => owner.MarkMeshDirty(Members.InlineObjectPolicy), PropertyValueAdapters.Enum<InlineObjectPolicy>(value => (byte)value, value => (InlineObjectPolicy)(byte)value));
            public static readonly StateAccessor<InteractiveModifierBase, string> RoutingProfile = new(Members.RoutingProfile, nameof(routingProfile), owner => owner.routingProfile, (owner, value) => { owner.routingProfile = value; owner.MarkMeshDirty(Members.RoutingProfile); }, owner => owner.MarkMeshDirty(Members.RoutingProfile), PropertyValueAdapters.Get<string>());
            public static readonly StateAccessor<InteractiveModifierBase, bool> Focusable = new(Members.Focusable, nameof(focusable), owner => owner.focusable, (owner, value) => { owner.focusable = value; owner.MarkMeshDirty(Members.Focusable); }, owner => owner.MarkMeshDirty(Members.Focusable), PropertyValueAdapters.Get<bool>());
        }

        public static class Param
        {
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")] public static readonly ParameterDescriptor<InteractiveModifierBase, int> InteractionPriority = ParameterDescriptor.From<InteractiveModifierBase, int>(StateAccess.InteractionPriority, 0);
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")] public static readonly ParameterDescriptor<InteractiveModifierBase, RangeInteractionScope> ActivationScope = ParameterDescriptor.From<InteractiveModifierBase, RangeInteractionScope>(StateAccess.ActivationScope, 1);
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")] public static readonly ParameterDescriptor<InteractiveModifierBase, UnitVector2> HitPadding = ParameterDescriptor.From<InteractiveModifierBase, UnitVector2>(StateAccess.HitPadding, 2, ParseUnitVector2);
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")] public static readonly ParameterDescriptor<InteractiveModifierBase, UnitVector2> MinimumHitSize = ParameterDescriptor.From<InteractiveModifierBase, UnitVector2>(StateAccess.MinimumHitSize, 3, ParseUnitVector2);
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")] public static readonly ParameterDescriptor<InteractiveModifierBase, WrappedGapPolicy> WrappedGapPolicy = ParameterDescriptor.From<InteractiveModifierBase, WrappedGapPolicy>(StateAccess.WrappedGapPolicy, 4);
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")] public static readonly ParameterDescriptor<InteractiveModifierBase, RangeWhitespacePolicy> WhitespacePolicy = ParameterDescriptor.From<InteractiveModifierBase, RangeWhitespacePolicy>(StateAccess.WhitespacePolicy, 5);
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")] public static readonly ParameterDescriptor<InteractiveModifierBase, InlineObjectPolicy> InlineObjectPolicy = ParameterDescriptor.From<InteractiveModifierBase, InlineObjectPolicy>(StateAccess.InlineObjectPolicy, 6);
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")] public static readonly ParameterDescriptor<InteractiveModifierBase, string> RoutingProfile = ParameterDescriptor.From<InteractiveModifierBase, string>(StateAccess.RoutingProfile, 7);
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")] public static readonly ParameterDescriptor<InteractiveModifierBase, bool> Focusable = ParameterDescriptor.From<InteractiveModifierBase, bool>(StateAccess.Focusable, 8);
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")] public static readonly ParameterDescriptorSet All = new(typeof(InteractiveModifierBase), 9, null, InteractionPriority, ActivationScope, HitPadding, MinimumHitSize, WrappedGapPolicy, WhitespacePolicy, InlineObjectPolicy, RoutingProfile, Focusable);
        }

        /// <summary>The authored rules, as the validator reads them.</summary>
        internal RangeStateRule[] Rules => rules;

        [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")]
        protected internal override ParameterDescriptorSet Descriptors => Param.All;

        // "x" or "x y", each a number with px or em; both take the unit of the last.
        private static bool ParseUnitVector2(ReadOnlySpan<char> token, out UnitVector2 value)
        {
            value = default;
            string[] parts = token.ToString().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0 || parts.Length > 2) return false;
            UnitKind unit = UnitKind.Absolute;
            var numbers = new float[parts.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                ReadOnlySpan<char> part = parts[i];
                if (part.EndsWith("em", StringComparison.OrdinalIgnoreCase)) { unit = UnitKind.Em; part = part.Slice(0, part.Length - 2); }
                else if (part.EndsWith("px", StringComparison.OrdinalIgnoreCase)) { unit = UnitKind.Absolute; part = part.Slice(0, part.Length - 2); }
                if (!ParameterReader.ParseFloat(part, out numbers[i])) return false;
            }
            value = new UnitVector2(new Vector2(numbers[0], numbers[numbers.Length - 1]), unit);
            return true;
        }
    }
}

using System;
using System.Collections.Generic;

namespace BelraLix
{
    /// <summary>
    /// Checks the range rules of an interactive modifier: every change must name a target modifier and
    /// a parameter. Authoring leaves the rules that fail out; at run time a failing rule throws.
    /// </summary>
    internal static class ModifierGraphValidator
    {
        /// <summary>The modifier whose rules make up the graph: modifiers hold no child modifiers, so the modifier itself.</summary>
        public static BaseModifier FindRoot(BaseModifier modifier) => modifier;

        public static void ThrowIfInvalid(BaseModifier root)
        {
            if (root is not InteractiveModifierBase interactive) return;
            foreach (RangeStateRule rule in interactive.Rules)
                if (rule != null && Problem(rule) is string problem)
                    throw new InvalidOperationException($"{root.GetType().Name}: {problem}");
        }

        public static void CollectConfiguredRules(BaseModifier root, IReadOnlyList<RangeStateRule> rules, List<RangeStateRule> configured)
        {
            foreach (RangeStateRule rule in rules)
                if (rule != null && Problem(rule) == null) configured.Add(rule);
        }

        private static string Problem(RangeStateRule rule)
        {
            StateList<ParameterChange> changes = rule.Changes;
            for (int c = 0; c < changes.Count; c++)
            {
                ParameterChange change = changes[c];
                if (change == null) return "a range rule has an empty change.";
                if (!change.TargetNode.IsValid) return "a range rule changes no modifier.";
                if (string.IsNullOrEmpty(change.ParameterId)) return "a range rule changes no parameter.";
                if (change.TargetValue == null) return "a range rule changes a parameter to no value.";
            }
            return null;
        }
    }
}

using System.Collections.Generic;

namespace BelraLix
{
    public sealed partial class TextProcessor
    {
        /// <summary>The rule whose style the last parse applied to a markup range; null for markup that styles nothing.</summary>
        internal ParseRule RuleOf(in ParsedRange range)
        {
            foreach (AppliedRange applied in this.applied)
                if (applied.sourceStart == range.start && applied.sourceEnd == range.end) return applied.rule;
            return null;
        }

        /// <summary>The ranges the last parse applied a style's modifier to, in text order: each range's identity and shown code points.</summary>
        internal void CollectRangesOf(BaseModifier modifier, List<(RangeIdentity identity, TextRange range)> into)
        {
            foreach (AppliedRange range in applied)
            {
                foreach (UniTextStyle style in styles)
                {
                    if (style?.rule != range.rule || style.modifiers == null || !style.modifiers.Contains(modifier)) continue;
                    into.Add((new RangeIdentity(range.sourceStart, range.sourceEnd), range.range));
                    break;
                }
            }
        }
    }
}

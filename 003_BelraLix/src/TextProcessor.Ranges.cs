using System.Collections.Generic;

namespace BelraLix
{
    public sealed partial class TextProcessor
    {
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

namespace BelraLix
{
    public sealed partial class TextProcessor
    {
        /// <summary>The object replacement character a self-closing media tag leaves in the shown text.</summary>
        public const char ObjectReplacement = '\uFFFC';

        // A self-closing range with no text of its own becomes one replacement cluster when a style of
        // its rule has an inline media modifier; every other range keeps what its rule gave.
        private string ReplacementFor(in ParsedRange range, int rule)
        {
            if (!range.selfClosing || !string.IsNullOrEmpty(range.replacement) || rule < 0) return range.replacement;
            foreach (UniTextStyle style in styles)
            {
                if (style?.rule != rules[rule] || style.modifiers == null) continue;
                foreach (BaseModifier modifier in style.modifiers)
                    if (modifier is IInlineMediaModifier) return ObjectReplacement.ToString();
            }
            return range.replacement;
        }
    }
}

using System;

namespace BelraLix
{
    /// <summary>
    /// One piece of markup a parse rule found in the source text, in source char indices. An
    /// element's opening markup is start..contentStart, its content contentStart..contentEnd and its
    /// closing markup contentEnd..end; the markup is left out of the shown text and the content
    /// gets the rule's modifiers with the parameter. A markup-only range (contentStart = contentEnd
    /// = end) shows its replacement text in place of the markup, and a self-closing one also hands
    /// that text to the modifiers.
    /// </summary>
    public struct ParsedRange
    {
        public int start;
        public int contentStart;
        public int contentEnd;
        public int end;
        public string parameter;
        /// <summary>What the markup shows in its place; null or empty shows nothing.</summary>
        public string replacement;
        /// <summary>Whether the modifiers apply to the replacement text.</summary>
        public bool selfClosing;
        /// <summary>An element whose closing markup was never found; its content runs to the end of the text.</summary>
        public bool unclosed;
        /// <summary>What the rule keeps for its modifiers, such as a parsed table.</summary>
        public object payload;

        /// <summary>A range of content start..end with no markup around it.</summary>
        public ParsedRange(int start, int end, string parameter)
        {
            this.start = contentStart = start;
            this.end = contentEnd = end;
            this.parameter = parameter;
            replacement = null;
            selfClosing = false;
            unclosed = false;
            payload = null;
        }

        public ParsedRange(int start, int contentStart, int contentEnd, int end, string parameter)
        {
            this.start = start;
            this.contentStart = contentStart;
            this.contentEnd = contentEnd;
            this.end = end;
            this.parameter = parameter;
            replacement = null;
            selfClosing = false;
            unclosed = false;
            payload = null;
        }

        /// <summary>Markup start..end that shows replacement instead, with nothing for the modifiers.</summary>
        public static ParsedRange Markup(int start, int end, string replacement) =>
            new ParsedRange(start, end, end, end, null) { replacement = replacement };

        /// <summary>Markup start..end that shows text instead and hands it to the modifiers with the parameter.</summary>
        public static ParsedRange SelfClosing(int start, int end, string text, string parameter) =>
            new ParsedRange(start, end, end, end, parameter) { replacement = text, selfClosing = true };

        /// <summary>Whether the modifiers get anything: content or a self-closing element.</summary>
        public bool HasContent => selfClosing || contentEnd > contentStart || (unclosed && contentStart < end);

        /// <summary>Fills the parameter's empty slots from defaults; the parameter's own values win.</summary>
        public void SetDefaultParameter(string defaults)
        {
            if (string.IsNullOrEmpty(defaults)) return;
            parameter = ParameterLayerResolver.Apply(parameter.AsSpan(), defaults.AsSpan());
        }
    }
}

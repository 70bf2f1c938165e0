/*
 * Matches one tag name in markup and turns tag pairs into parsed ranges. TryMatch reads the tag at
 * a '<' with TryReadTag and, for a name equal to TagName, does one of three things: it emits a
 * self-closing range, it pushes an opening tag onto a stack kept across calls, or it pops the
 * latest opening tag into a range. Finalize emits what is still open as unclosed ranges that run
 * to the end of the text. Reset empties the stack, and Apply writes content back as tag markup.
 */
using System;
using System.Collections.Generic;

namespace BelraLix
{
    /// <summary>
    /// XML-like tags: &lt;name&gt;content&lt;/name&gt;, with a parameter as &lt;name=value&gt; (quotes
    /// optional) and a self-closing &lt;name/&gt; or &lt;name=value/&gt;. Names match ignoring case;
    /// a closing tag closes the nearest open tag of the name, and one with none open stays text. A
    /// backslash before '&lt;' shows it literally. Tags still open at the end of the text run to it.
    /// </summary>
    [Serializable]
    public abstract class TagParseRule : ParseRule
    {
        /// <summary>
        /// These are the open tags of this rule, innermost last, created on the first opening tag.
        /// </summary>
        [NonSerialized] private List<OpenTag> open;
        [NonSerialized] private string identityKey;
        [NonSerialized] private string identityValue;

        /// <summary>The tag name without angle brackets.</summary>
        public abstract string TagName { get; }

        public override int Priority => 10;

        public override string MarkupTriggers => "<";

        public override char EscapePrefix => '\\';

        public override bool CanWrap => !string.IsNullOrEmpty(TagName);

        public override string Identity => CachedIdentity("tag:", TagName, ref identityKey, ref identityValue);

        public override bool IsEscapable(char c) => c == '<';

        public override void Reset()
        {
            open?.Clear();
        }

        public override int TryMatch(ReadOnlySpan<char> text, int index, PooledList<ParsedRange> results)
        {
            // Every path that matches nothing returns index unchanged, and every match returns the
            // position past the tag.
            if (!TryReadTag(text, index, out bool closing, out ReadOnlySpan<char> name, out string parameter, out bool selfClosing, out int end)
                || !name.EqualsIgnoreCase(TagName))
                return index;

            if (selfClosing)
            {
                // A self-closing tag gets an empty replacement and is never pushed.
                results.Add(ParsedRange.SelfClosing(index, end, string.Empty, parameter));
                return end;
            }
            if (!closing)
            {
                (open ??= new List<OpenTag>()).Add(new OpenTag { start = index, contentStart = end, parameter = parameter });
                return end;
            }
            if (open == null || open.Count == 0)
                return index;
            // Closing pairs only with the top of the stack: in `<b>x<b>y</b></b>`, the first
            // `</b>` closes the second `<b>`.
            OpenTag tag = open[open.Count - 1];
            open.RemoveAt(open.Count - 1);
            // The range runs from the opening tag's '<' to past the closing '>', and its content
            // lies between the two tags.
            results.Add(new ParsedRange(tag.start, tag.contentStart, index, end, tag.parameter));
            return end;
        }

        public override void Finalize(ReadOnlySpan<char> text, PooledList<ParsedRange> results)
        {
            if (open == null) return;
            // Open tags are emitted innermost first. For "a<b>c" with no `</b>`: start 1, content
            // start 4, and both ends 5.
            for (int i = open.Count - 1; i >= 0; i--)
            {
                results.Add(new ParsedRange(open[i].start, open[i].contentStart, text.Length, text.Length, open[i].parameter) { unclosed = true });
            }
            open.Clear();
        }

        public override string Apply(ReadOnlySpan<char> content, string parameter)
        {
            // The parameter goes in without quotes, so Apply("hi", "red") gives
            // `<name=red>hi</name>`.
            string head = string.IsNullOrEmpty(parameter) ? "<" + TagName + ">" : "<" + TagName + "=" + parameter + ">";
            return head + content.ToString() + "</" + TagName + ">";
        }

        /// <summary>Reads the tag at index: '&lt;', an optional '/', the name, an optional =value and '&gt;'.</summary>
        private static bool TryReadTag(ReadOnlySpan<char> text, int index, out bool closing, out ReadOnlySpan<char> name,
            out string parameter, out bool selfClosing, out int end)
        {
            closing = selfClosing = false;
            name = default;
            parameter = null;
            end = index;
            int i = index + 1;
            // A '<' that is the last char fails.
            if (text[index] != '<' || i >= text.Length) return false;
            if (text[i] == '/')
            {
                closing = true;
                i++;
            }
            int nameStart = i;
            while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '-' || text[i] == '_' || text[i] == ':' || text[i] == '.')) i++;
            if (i == nameStart) return false;
            name = text.Slice(nameStart, i - nameStart);
            // Only an opening tag reads a value; an '=' after a closing tag's name then fails the
            // '>' check.
            if (i < text.Length && text[i] == '=' && !closing)
            {
                int valueStart = ++i;
                if (i < text.Length && (text[i] == '"' || text[i] == '\''))
                {
                    char quote = text[i];
                    // A missing closing quote fails the whole tag. For `<b="x">`, the quote is at
                    // 3, close is 1, and i moves to 6, the '>'.
                    int close = text.Slice(i + 1).IndexOf(quote);
                    if (close < 0) return false;
                    parameter = SpanIntern.Get(text.Slice(i + 1, close));
                    i += close + 2;
                }
                else
                {
                    while (i < text.Length && text[i] != '>' && text[i] != '<' && !(text[i] == '/' && i + 1 < text.Length && text[i + 1] == '>')) i++;
                    TryParameter(text.Slice(valueStart, i - valueStart), out parameter);
                }
            }
            while (i < text.Length && text[i] == ' ') i++;
            // A closing tag cannot self-close, so `</b/>` fails at the '/'.
            if (i < text.Length && text[i] == '/' && !closing)
            {
                selfClosing = true;
                i++;
            }
            if (i >= text.Length || text[i] != '>') return false;
            end = i + 1;
            return true;
        }

        private struct OpenTag
        {
            public int start;
            public int contentStart;
            public string parameter;
        }
    }
}

/*
 * Turns LaTeX vertical spacing into self-closing ranges whose parameter is a gap amount. A `\\`
 * followed by a length emits a line break, unless EndsNoLine or FollowsBlockEnd holds at that
 * spot, in which case it emits no break text. A `\\` without a usable length is not matched. Named
 * skip commands get a fixed em amount from EmOfSkip. `\vspace` and `\addvspace` read their braced
 * length and fall back to `0em` when it cannot be parsed. The command's syntax is covered by the
 * range, which inserts no text of its own.
 */
using System;
using System.Globalization;

namespace BelraLix
{
    /// <summary>
    /// Matches LaTeX vertical spacing, \\[length] and \vspace{length}, for
    /// <c>LineGapModifier</c>. LaTeX's form is an explicit line-gap length: the line opened
    /// by the break takes exactly that much extra space.
    /// </summary>
    [TypeGroup("LaTeX", 6)]
    [TypeDescription("Matches LaTeX \\vspace and \\\\[length] for LineGapModifier.")]
    [Serializable]
    public sealed partial class LatexSpacingRule : ParseRule
    {
        const string LineBreak = "\u2028"; // visual-line break

        public override int Priority => 22;
        public override string MarkupTriggers => "\\";
        public override string TypingTriggers => "\\{}[]";

        public override int TryMatch(ReadOnlySpan<char> text, int index, PooledList<ParsedRange> results)
        {
            // Both forms need at least one character after the backslash.
            if (text[index] != '\\' || index + 1 >= text.Length)
                return index;

            if (text[index + 1] == '\\')
            {
                int end = LatexSyntax.LineBreakEnd(text, index + 2, out int lengthStart, out int lengthEnd);
                // An empty or unparsable length means no match, so a bare `\\` is not consumed.
                if (lengthEnd <= lengthStart || !TryParameter(text.Slice(lengthStart, lengthEnd - lengthStart), out string amount))
                    return index;
                results.Add(ParsedRange.SelfClosing(index, end,
                    LatexSyntax.EndsNoLine(text, end) || LatexSyntax.FollowsBlockEnd(text, index) ? string.Empty : LineBreak,
                    amount));
                return end;
            }

            var name = LatexSyntax.CommandName(text, index);
            if (name.IsEmpty)
                return index;

            int afterName = index + 1 + name.Length;
            float em = LatexSyntax.EmOfSkip(name);
            string parameter;
            // EmOfSkip returns NaN for names that are not skip commands.
            if (!float.IsNaN(em))
            {
                parameter = Em(em);
            }
            else if (name.SequenceEqual("vspace") || name.SequenceEqual("addvspace"))
            {
                // The starred forms `\vspace*` and `\addvspace*` are accepted the same way.
                if (afterName < text.Length && text[afterName] == '*')
                    afterName++;
                if (!LatexSyntax.TryReadGroup(text, afterName, out int valueStart, out int valueEnd, out int end))
                    return index;
                // An unparsable length still consumes the command, with a zero gap.
                if (!TryParameter(text.Slice(valueStart, valueEnd - valueStart), out parameter))
                    parameter = Em(0f);
                afterName = end;
            }
            else
            {
                return index;
            }

            LatexSyntax.CommandExtent(text, index, afterName, out int from, out int to);
            results.Add(ParsedRange.SelfClosing(from, to, string.Empty, parameter));
            return to;
        }

        /// <summary>
        /// Invariant formatting with up to four decimals: 1.5 gives `1.5em`, and 0 gives `0em`.
        /// </summary>
        static string Em(float value) => value.ToString("0.####", CultureInfo.InvariantCulture) + "em";
    }
}

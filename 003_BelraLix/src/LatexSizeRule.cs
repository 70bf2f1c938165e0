/*
 * Recognizes LaTeX size declarations and size environments, hides their syntax behind empty markup
 * ranges, and hands each size to a LatexScopedValues stack so nested sizes split their enclosing
 * ranges. A declaration's size lasts until the end of its scope as found by ScopeEnd. An
 * environment's `\begin` looks ahead for its matching `\end` and stores that position in
 * `environmentEnds`, so the later `\end` at exactly that spot is the only one consumed. If no
 * `\end` is found, the size runs to the end of the text and is marked unclosed. Finalize flushes
 * the remaining scopes.
 */
using System;
using System.Collections.Generic;

namespace BelraLix
{
    /// <summary>
    /// Matches LaTeX size declarations (\small, \large, ...) and environments
    /// (\begin{tiny} ... \end{tiny}) for <c>SizeModifier</c>.
    /// </summary>
    [TypeGroup("LaTeX", 3)]
    [TypeDescription("Matches LaTeX size declarations such as \\small for SizeModifier.")]
    [Serializable]
    public sealed class LatexSizeRule : ParseRule
    {
        public override int Priority => 32;
        public override string MarkupTriggers => "\\";
        public override string TypingTriggers => "\\{}";

        readonly LatexScopedValues sizes = new LatexScopedValues();
        /// <summary>
        /// Stack of `\end` positions for size environments opened so far, innermost last.
        /// </summary>
        readonly List<int> environmentEnds = new List<int>();

        public override void Reset()
        {
            sizes.Reset();
            environmentEnds.Clear();
        }

        public override int TryMatch(ReadOnlySpan<char> text, int index, PooledList<ParsedRange> results)
        {
            if (text[index] != '\\')
                return index;

            var name = LatexSyntax.CommandName(text, index);
            if (name.IsEmpty)
                return index;
            int afterName = index + 1 + name.Length;

            if (name.SequenceEqual("begin") || name.SequenceEqual("end"))
                return MatchEnvironment(text, index, afterName, name.SequenceEqual("begin"), results);

            // A non-positive percent means the command is not a size command.
            float percent = LatexSyntax.PercentOfSize(name);
            if (percent <= 0f)
                return index;

            LatexSyntax.CommandExtent(text, index, afterName, out int from, out int to);
            results.Add(ParsedRange.Markup(from, to, string.Empty));
            // The outer scope is cut at the backslash (`index`), while the new size starts after
            // the hidden command extent (`to`).
            sizes.Declare(index, to, LatexSyntax.ScopeEnd(text, afterName), Parameter(percent), results);
            return to;
        }

        public override void Finalize(ReadOnlySpan<char> text, PooledList<ParsedRange> results)
        {
            sizes.Finish(results);
            environmentEnds.Clear();
        }

        int MatchEnvironment(ReadOnlySpan<char> text, int index, int afterName, bool begin, PooledList<ParsedRange> results)
        {
            if (!LatexSyntax.TryReadGroup(text, afterName, out int nameStart, out int nameEnd, out int after))
                return index;

            var environment = text.Slice(nameStart, nameEnd - nameStart);
            float percent = LatexSyntax.PercentOfSize(environment);
            if (percent <= 0f)
                return index;

            if (!begin)
            {
                // Only an `\end` at the exact position recorded for the innermost open environment
                // is consumed; any other `\end` is left unmatched.
                if (environmentEnds.Count == 0 || environmentEnds[environmentEnds.Count - 1] != index)
                    return index;
                environmentEnds.RemoveAt(environmentEnds.Count - 1);
                MarkerExtent(text, index, after, out int from, out int to);
                results.Add(ParsedRange.Markup(from, to, string.Empty));
                return to;
            }

            int end = LatexSyntax.FindEnvironmentEnd(text, after, environment);
            // Without a matching `\end`, the size runs to the end of the text.
            int scopeEnd = end < 0 ? text.Length : end;
            if (end >= 0)
                environmentEnds.Add(end);

            // The marker takes the indentation and gap modifiers' enter runs, like a
            // paragraph tag, so it must cover the leading whitespace it arrived on.
            MarkerExtent(text, index, after, out int markerStart, out int markerEnd);
            results.Add(ParsedRange.Markup(markerStart, markerEnd, string.Empty));

            // The last argument marks the range unclosed when no `\end` was found.
            sizes.Declare(index, markerEnd, scopeEnd, Parameter(percent), results, end < 0);
            return markerEnd;
        }

        static void MarkerExtent(ReadOnlySpan<char> text, int start, int end, out int from, out int to)
        {
            LatexSyntax.CommandExtent(text, start, end, out from, out to);
            // When the extent stops just after the spaces that follow the command, it is pulled
            // back to the command's end, so those spaces stay outside the marker.
            if (to == LatexSyntax.SkipSpaces(text, end))
                to = end;
        }

        static string Parameter(float percent)
        {
            // Exact float matches: a value of 144 gives `144%`, and any value not listed falls
            // through to `248.8%`.
            return percent switch
            {
                50f => "50%",
                70f => "70%",
                80f => "80%",
                90f => "90%",
                100f => "100%",
                120f => "120%",
                144f => "144%",
                172.8f => "172.8%",
                207.4f => "207.4%",
                _ => "248.8%",
            };
        }
    }
}

/*
 * Finds LaTeX alignment markup and turns it into alignment scopes plus hidden markup ranges. For
 * each backslash, TryMatch sends `\begin` to MatchBegin, `\end` to MatchEnd, and alignment
 * declarations to a direct scope. Tables and minipages push their end offsets onto boxEnds, and
 * the stack depth picks which per-depth LatexScopedValues receives a scope. MatchBegin records
 * where each alignment environment's `\end` is, and MatchEnd consumes only that exact `\end`.
 * lastBreakEnd links the two so that a paragraph break is not emitted twice. Reset prepares a
 * parse, and Finalize flushes every depth's scopes into the results.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// <c>\begin{center}</c> and friends engage <see cref="AlignmentModifier"/> until the
    /// matching <c>\end</c>. <c>\centering</c> and declarations such as
    /// <c>\raggedright</c> extend to the end of the nearest enclosing argument scope.
    /// </summary>
    [Serializable]
    [TypeGroup("LaTeX", 4)]
    [TypeDescription("Matches LaTeX center, flushleft, flushright and \\centering for AlignmentModifier.")]
    public sealed class LatexAlignmentRule : ParseRule
    {
        /// <summary>
        /// The Unicode paragraph separator, used as replacement text when an environment boundary
        /// must become a paragraph break.
        /// </summary>
        private const string ParagraphBreak = "\u2029";

        public override int Priority { get { return 34; } }
        public override string MarkupTriggers { get { return "\\"; } }

        public override string TypingTriggers { get { return "\\{}"; } }

        /// <summary>
        /// One scope tracker per box nesting depth, with index 0 as the top level; Alignments()
        /// grows this list on demand.
        /// </summary>
        private readonly List<LatexScopedValues> alignments = new List<LatexScopedValues>();
        /// <summary>
        /// End offsets of the open table and minipage boxes; the count is the current box depth.
        /// </summary>
        private readonly List<int> boxEnds = new List<int>();
        /// <summary>
        /// Open alignment environments, innermost last, each holding the offset of its matching
        /// `\end`.
        /// </summary>
        private PooledBuffer<OpenEnvironment> environments;
        /// <summary>
        /// End of the last emitted begin or break markup, which MatchBegin uses to tell whether a
        /// `\begin` already starts a paragraph.
        /// </summary>
        private int lastBreakEnd;

        /// <summary>
        /// Trackers are reset rather than removed, so later parses reuse them.
        /// </summary>
        public override void Reset()
        {
            for (int i = 0; i < alignments.Count; i++)
            {
                alignments[i].Reset();
            }
            PooledBuffer.Clear(ref environments);
            boxEnds.Clear();
            lastBreakEnd = 0;
        }

        public override int TryMatch(ReadOnlySpan<char> text, int index, PooledList<ParsedRange> results)
        {
            if (text[index] != '\\')
            {
                return index;
            }

            // Pops boxes that end at or before this index so that the depth is correct here; for
            // boxEnds [120, 40] at index 50, 40 is popped, 120 stays, and the depth is 1.
            while (boxEnds.Count > 0 && boxEnds[boxEnds.Count - 1] <= index)
            {
                boxEnds.RemoveAt(boxEnds.Count - 1);
            }

            ReadOnlySpan<char> name = LatexSyntax.CommandName(text, index);
            if (name.IsEmpty)
            {
                return index;
            }
            // Skips the backslash and the name.
            int afterName = index + 1 + name.Length;

            if (name.SequenceEqual("begin"))
            {
                return MatchBegin(text, index, afterName, results);
            }
            if (name.SequenceEqual("end"))
            {
                return MatchEnd(text, index, afterName, results);
            }

            HorizontalAlignment? align = LatexSyntax.AlignmentOfDeclaration(name);
            if (!align.HasValue)
            {
                return index;
            }

            int markupStart;
            int markupEnd;
            // The command is hidden with empty replacement, and the alignment runs from it to the
            // end of its enclosing scope; false marks the scope as closed, unlike an unterminated
            // environment.
            LatexSyntax.CommandExtent(text, index, afterName, out markupStart, out markupEnd);
            results.Add(ParsedRange.Markup(markupStart, markupEnd, string.Empty));
            Alignments().Declare(index, markupEnd, LatexSyntax.ScopeEnd(text, afterName), Parameter(align.Value), results, false);
            return markupEnd;
        }

        public override void Finalize(ReadOnlySpan<char> text, PooledList<ParsedRange> results)
        {
            for (int i = 0; i < alignments.Count; i++)
            {
                alignments[i].Finish(results);
            }
            PooledBuffer.Clear(ref environments);
            boxEnds.Clear();
        }

        /// <summary>
        /// For depth 2 with one tracker present, trackers 1 and 2 are added, each AlignmentFlow
        /// receiving its own index.
        /// </summary>
        private LatexScopedValues Alignments()
        {
            int depth = boxEnds.Count;
            while (alignments.Count <= depth)
            {
                alignments.Add(new LatexScopedValues(new AlignmentFlow(alignments.Count)));
            }
            return alignments[depth];
        }

        private int MatchBegin(ReadOnlySpan<char> text, int index, int afterName, PooledList<ParsedRange> results)
        {
            int nameStart;
            int nameEnd;
            int afterGroup;
            if (!LatexSyntax.TryReadGroup(text, afterName, out nameStart, out nameEnd, out afterGroup))
            {
                return index;
            }

            ReadOnlySpan<char> environment = text.Slice(nameStart, nameEnd - nameStart);
            HorizontalAlignment? align = LatexSyntax.AlignmentOfEnvironment(environment);
            if (!align.HasValue)
            {
                // A non-alignment environment claims nothing, but a table or minipage still
                // records its end to deepen later scopes.
                int end = BoxEnd(text, environment, afterGroup);
                if (end >= 0)
                {
                    boxEnds.Add(end);
                }
                return index;
            }

            int close = LatexSyntax.FindEnvironmentEnd(text, afterGroup, environment);
            // When the `\begin` already sits at a paragraph start, no break is emitted and the
            // hidden markup starts at IndentStart instead of the backslash.
            bool breaksParagraph = !LatexSyntax.AtParagraphStart(text, lastBreakEnd, index);
            int paragraphStart = breaksParagraph ? index : LatexSyntax.IndentStart(text, lastBreakEnd, index);
            int contentStart = LatexSyntax.SkipBlank(text, afterGroup);
            results.Add(ParsedRange.Markup(paragraphStart, contentStart, breaksParagraph ? ParagraphBreak : string.Empty));
            lastBreakEnd = contentStart;
            // An unclosed environment aligns to the end of the text; otherwise the scope reaches
            // past the whole `\end{name}` block.
            int scopeEnd = close < 0 ? text.Length : AfterEnd(text, close);
            PooledBuffer.Add(ref environments, new OpenEnvironment { name = environment.ToString(), contentStart = contentStart, end = close });
            Alignments().Declare(index, contentStart, scopeEnd, Parameter(align.Value), results, close < 0);
            // Scanning resumes inside the environment so nested markup is still matched.
            return contentStart;
        }

        /// <summary>
        /// Returns a table's end, or text.Length when its `\end` is absent, or a minipage's
        /// FindEnvironmentEnd result; other environments and unreadable arguments give -1.
        /// </summary>
        private static int BoxEnd(ReadOnlySpan<char> text, ReadOnlySpan<char> environment, int at)
        {
            if (LatexSyntax.IsTableEnvironment(environment))
            {
                ReadOnlySpan<char> vertical;
                ReadOnlySpan<char> columns;
                ReadOnlySpan<char> open;
                int afterOpen;
                if (!LatexSyntax.TryReadTableArguments(
                        text, environment, at, out vertical, out columns, out open, out afterOpen))
                {
                    return -1;
                }

                int end = LatexSyntax.FindEnvironmentEnd(text, afterOpen, environment);
                return end >= 0 ? end : text.Length;
            }

            if (!environment.SequenceEqual("minipage"))
            {
                return -1;
            }

            ReadOnlySpan<char> vAlign;
            LatexLength width;
            int afterArguments;
            return LatexSyntax.TryReadMinipageArguments(text, at, out vAlign, out width, out afterArguments)
                ? LatexSyntax.FindEnvironmentEnd(text, afterArguments, environment)
                : -1;
        }

        private int MatchEnd(ReadOnlySpan<char> text, int index, int afterName, PooledList<ParsedRange> results)
        {
            if (environments.count == 0)
            {
                return index;
            }

            OpenEnvironment open = environments[environments.count - 1];
            // Any `\end` other than the one recorded for the innermost open environment is left
            // unclaimed.
            if (open.end != index)
            {
                return index;
            }

            PooledBuffer.RemoveAt(ref environments, environments.count - 1);
            int close = AfterEnd(text, index);
            // Trailing blanks before `\end` are hidden together with it.
            int contentEnd = LatexSyntax.TrimBlankEnd(text, open.contentStart, index);
            // The `\end` becomes a paragraph break only when content follows it.
            bool breaks = LatexSyntax.ContentFollows(text, close);
            results.Add(ParsedRange.Markup(contentEnd, close, breaks ? ParagraphBreak : string.Empty));
            if (breaks)
            {
                lastBreakEnd = close;
            }
            return close;
        }

        private static int AfterEnd(ReadOnlySpan<char> text, int close)
        {
            int nameStart;
            int nameEnd;
            int afterClose;
            // close + 4 skips the four characters of `\end`; without a following group, only those
            // are covered.
            if (!LatexSyntax.TryReadGroup(text, close + 4, out nameStart, out nameEnd, out afterClose))
            {
                return close + 4;
            }
            return LatexSyntax.AfterBlock(text, afterClose);
        }

        /// <summary>
        /// Converts the alignment into the modifier's parameter text; any value not listed, Start
        /// included, gives "Start".
        /// </summary>
        private static string Parameter(HorizontalAlignment align)
        {
            switch (align)
            {
                case HorizontalAlignment.Center: return "Center";
                case HorizontalAlignment.Justify: return "Justify";
                case HorizontalAlignment.End: return "End";
                default: return "Start";
            }
        }

        /// <summary>
        /// Entry on the environments stack, pairing where content begins with where its `\end` was
        /// found.
        /// </summary>
        private struct OpenEnvironment
        {
            public string name;
            public int contentStart;
            public int end;
        }
    }
}

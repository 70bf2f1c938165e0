/*
 * Tracks nested LaTeX list environments while the parser scans forward, and emits two kinds of
 * ranges: markup ranges that hide the `\begin`, `\item` and `\end` syntax, and item ranges whose
 * parameter text describes each item. `\begin` pushes a ListState and `\end` pops it. Each `\item`
 * closes the innermost list's open item and opens the next one, so an item's range runs up to the
 * following marker. The shared `lastBreakEnd` records where the last emitted break ended, so later
 * markers can decide whether they already start a paragraph or must insert one. Finalize emits any
 * items still open, flags the ranges it added as unclosed, and empties the stack.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace BelraLix
{
    /// <summary>
    /// Matches LaTeX list environments and turns <c>\item</c> markers into ranges for
    /// <c>ListModifier</c>. Itemized environments produce plain parameters; enumerated
    /// environments produce <c>level,number</c>.
    ///
    /// Child content emits before its container, preserving nested list boundaries.
    /// </summary>
    [TypeGroup("LaTeX", 5)]
    [TypeDescription("Matches LaTeX itemize and enumerate lists for ListModifier.")]
    [Serializable]
    public sealed class LatexListRule : ParseRule
    {
        /// <summary>
        /// Per-environment state, kept on the `lists` stack for as long as that environment is
        /// open.
        /// </summary>
        sealed class ListState
        {
            public string environment;
            public bool numbered;
            /// <summary>
            /// Counts only unlabelled items; an `\item[...]` keeps the count where it was.
            /// </summary>
            public int number;
            public int contentStart;           // content start before any item
            public string label;
            public int itemStart = -1;         // -1 when no item is open
        }

        /// <summary>
        /// Stack of open lists, innermost last; an entry's index is the level written into its
        /// items' parameters, with 0 as the outermost.
        /// </summary>
        readonly List<ListState> lists = new List<ListState>();
        const string ParagraphBreak = "\u2029";

        /// <summary>
        /// End of the last range that supplied or implied a paragraph break; it bounds the backward
        /// search in AtParagraphStart and IndentStart.
        /// </summary>
        int lastBreakEnd;

        public override int Priority => 28;
        public override string MarkupTriggers => "\\";
        public override string TypingTriggers => "\\{}[]";

        public override void Reset()
        {
            lists.Clear();
            lastBreakEnd = 0;
        }

        public override int TryMatch(ReadOnlySpan<char> text, int index, PooledList<ParsedRange> results)
        {
            if (text[index] != '\\')
                return index;

            var name = LatexSyntax.CommandName(text, index);
            if (name.IsEmpty)
                return index;
            int afterName = index + 1 + name.Length;

            if (name.SequenceEqual("begin"))
                return MatchBegin(text, index, afterName, results);
            if (name.SequenceEqual("end"))
                return MatchEnd(text, index, afterName, results);
            // `\item` outside any list is not matched here.
            if (name.SequenceEqual("item") && lists.Count > 0)
                return MatchItem(text, index, afterName, results);

            // Returning the incoming index means nothing was consumed.
            return index;
        }

        public override void Finalize(ReadOnlySpan<char> text, PooledList<ParsedRange> results)
        {
            // Records where this pass starts adding results, so only the items emitted here get
            // flagged as unclosed.
            int firstResult = results.Count;
            // Walks innermost to outermost so child items come before their containers; each open
            // item runs to the end of the text, less trailing blanks.
            for (int level = lists.Count - 1; level >= 0; level--)
            {
                var list = lists[level];
                if (list.itemStart >= 0)
                    EmitItem(list, level, LatexSyntax.TrimBlankEnd(text, list.itemStart, text.Length), results);
            }
            for (int i = firstResult; i < results.Count; i++)
                results[i].unclosed = true;
            lists.Clear();
        }

        int MatchBegin(ReadOnlySpan<char> text, int index, int afterName, PooledList<ParsedRange> results)
        {
            if (!LatexSyntax.TryReadGroup(text, afterName, out int nameStart, out int nameEnd, out int after))
                return index;

            var environment = text.Slice(nameStart, nameEnd - nameStart);
            if (!LatexSyntax.IsListEnvironment(environment))
                return index;

            // An optional argument such as `[label=...]` is skipped over and its contents are
            // ignored.
            int contentStart = LatexSyntax.TryReadOptional(text, after, out _, out _, out int beyondOptional)
                ? beyondOptional
                : after;

            // The text before \begin carries the indentation and gap modifiers' enter runs
            // (if any), and up to IndentStart chars before it are leading indent. Coverage is
            // safe: extra cover only swaps enter runs we replace below and widens the leading
            // indent we trim again after each item's content.
            bool sameline = !LatexSyntax.AtParagraphStart(text, lastBreakEnd, index);
            // When `\begin` follows other text on its line, the cover starts at the backslash and
            // inserts a paragraph break; otherwise it reaches back over the leading indent and
            // adds nothing, because a break is already there.
            int coverStart = sameline ? index : LatexSyntax.IndentStart(text, lastBreakEnd, index);
            int innerStart = LatexSyntax.SkipBlank(text, contentStart);
            // The cover runs to the first non-blank character after the opener, so the list's
            // content starts exactly where the markup ends.
            results.Add(ParsedRange.Markup(coverStart, innerStart, sameline ? ParagraphBreak : string.Empty));

            lists.Add(new ListState
            {
                environment = environment.ToString(),
                numbered = environment.SequenceEqual("enumerate"),
                contentStart = innerStart
            });
            // The opener counts as a break, so an `\item` that directly follows is judged from
            // here.
            lastBreakEnd = innerStart;
            return innerStart;
        }

        int MatchItem(ReadOnlySpan<char> text, int index, int afterName, PooledList<ParsedRange> results)
        {
            // An item always belongs to the innermost open list.
            int level = lists.Count - 1;
            var list = lists[level];

            int coverStart;
            string cover;
            if (list.itemStart >= 0)
            {
                // The item's text runs to this \item: its own line breaks stay in the range.
                int itemEnd = LatexSyntax.TrimBlankEnd(text, list.itemStart, index);
                EmitItem(list, level, itemEnd, results);
                coverStart = itemEnd;
                // A nested list's \end between the item's text and this \item already broke the paragraph.
                cover = coverStart <= lastBreakEnd ? string.Empty : ParagraphBreak;
            }
            else
            {
                // First item: from the first \item the \begin's enter runs stop applying.
                bool sameline = !LatexSyntax.AtParagraphStart(text, lastBreakEnd, index);
                coverStart = sameline ? index : LatexSyntax.IndentStart(text, lastBreakEnd, index);
                cover = sameline ? ParagraphBreak : string.Empty;
            }

            int itemStart;
            // With a label, the count is not advanced: in an enumerate, `\item a`, `\item[x] b`,
            // `\item c` give numbers 1, label x, then 2.
            if (LatexSyntax.TryReadOptional(text, afterName, out int labelStart, out int labelEnd, out int afterLabel))
            {
                list.label = LabelText(text.Slice(labelStart, labelEnd - labelStart));
                itemStart = LatexSyntax.SkipBlank(text, afterLabel);
            }
            else
            {
                list.number++;
                // Clears a label left by an earlier item so it does not carry over to this one.
                list.label = null;
                itemStart = LatexSyntax.SkipBlank(text, afterName);
            }

            // The cover spans from the previous item's trimmed end, or from the marker, up to this
            // item's text, which hides `\item`, its label and the whitespace around them.
            results.Add(ParsedRange.Markup(coverStart, itemStart, cover));
            list.itemStart = itemStart;
            lastBreakEnd = itemStart;
            return itemStart;
        }

        int MatchEnd(ReadOnlySpan<char> text, int index, int afterName, PooledList<ParsedRange> results)
        {
            if (lists.Count == 0 || !LatexSyntax.TryReadGroup(text, afterName, out int nameStart, out int nameEnd, out int after))
                return index;

            int level = lists.Count - 1;
            var list = lists[level];
            if (!text.Slice(nameStart, nameEnd - nameStart).SequenceEqual(list.environment))
                return index;

            // With no open item (a list with nothing in it, or text before any `\item`), trimming
            // starts from the list's content start instead.
            int contentEnd = LatexSyntax.TrimBlankEnd(text, list.itemStart >= 0 ? list.itemStart : list.contentStart, index);
            if (list.itemStart >= 0)
                EmitItem(list, level, contentEnd, results);
            // Pops before the closer is emitted, so a following `\item` is attached to the
            // enclosing list.
            lists.RemoveAt(level);

            int end = LatexSyntax.AfterBlock(text, after);
            bool content = LatexSyntax.ContentFollows(text, end);
            // The closer covers from the trimmed content through `\end{...}` and whatever
            // AfterBlock skips, and breaks the paragraph only when content follows.
            results.Add(ParsedRange.Markup(contentEnd, end, content ? ParagraphBreak : string.Empty));
            // Moving `lastBreakEnd` here lets the next outer `\item` see that a break already
            // exists and skip adding its own.
            if (content)
                lastBreakEnd = end;
            return end;
        }

        /// <summary>
        /// Consumes the open item: `itemStart` is reset before any output, so the same item cannot
        /// be emitted twice, and an item with no text yields no range.
        /// </summary>
        static void EmitItem(ListState list, int level, int end, PooledList<ParsedRange> results)
        {
            int start = list.itemStart;
            list.itemStart = -1;
            if (end <= start)
                return;

            string levelText = level.ToString(CultureInfo.InvariantCulture);
            // Labelled items give `level,-1,` plus the encoded label, with an empty label encoded
            // as a single space. Numbered items give `level,number`, so the second plain item in a
            // nested enumerate is `1,2`. All others give just the level.
            string text = list.label != null
                ? levelText + ",-1," + ParameterTokenizer.Encode(list.label.Length == 0 ? " " : list.label)
                : list.numbered
                    ? levelText + "," + list.number.ToString(CultureInfo.InvariantCulture)
                    : levelText;
            results.Add(new ParsedRange(start, end, text));
        }

        /// <summary>The literal characters of a label, with simple math inlined.</summary>
        static string LabelText(ReadOnlySpan<char> label)
        {
            var builder = new System.Text.StringBuilder(label.Length);
            for (int i = 0; i < label.Length; i++)
            {
                char c = label[i];
                // Dollar signs and braces are dropped, so `$i$` becomes `i`.
                if (c == '$' || c == '{' || c == '}')
                    continue;
                if (c == '~')
                {
                    builder.Append('\u00A0');
                    continue;
                }
                // `--` becomes an en dash and `---` an em dash; for `a---b` the index skips the
                // two extra hyphens, giving `a`, em dash, `b`.
                if (c == '-' && i + 1 < label.Length && label[i + 1] == '-')
                {
                    bool emdash = i + 2 < label.Length && label[i + 2] == '-';
                    builder.Append(emdash ? '\u2014' : '\u2013');
                    i += emdash ? 2 : 1;
                    continue;
                }
                // A backslash as the final character fails this test and is appended as-is.
                if (c == '\\' && i + 1 < label.Length)
                {
                    char next = label[i + 1];
                    if (!LatexSyntax.IsLetter(next))
                    {
                        // A control symbol yields its character (`\%` gives `%`), except the
                        // spacing commands `\,` `\;` `\:` `\!`, which produce nothing.
                        if (next != ',' && next != ';' && next != ':' && next != '!')
                            builder.Append(next);
                        i++;
                        continue;
                    }

                    int end = i + 1;
                    while (end < label.Length && LatexSyntax.IsLetter(label[end]))
                        end++;
                    var name = label.Slice(i + 1, end - i - 1);
                    // A control word is looked up as a text character first, then as a non-accent
                    // math symbol; a name neither lookup knows is dropped.
                    int codepoint = MathParser.TextCharacter(name);
                    if (codepoint == 0 && MathSymbols.TryLookup(name, out var symbol) && !symbol.isAccent)
                        codepoint = symbol.codepoint;
                    if (codepoint > 0)
                        builder.Append(char.ConvertFromUtf32(codepoint));
                    i = end - 1;
                    // Spaces after a control word are swallowed, matching how LaTeX treats them.
                    while (i + 1 < label.Length && label[i + 1] == ' ')
                        i++;
                    continue;
                }
                builder.Append(c);
            }
            return builder.ToString();
        }
    }
}

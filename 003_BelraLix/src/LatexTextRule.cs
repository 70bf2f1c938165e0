/*
 * Converts LaTeX text markup at one position into a markup range that replaces the source span
 * with Unicode text. TryMatch switches on the current character, and a backslash goes to
 * MatchBackslash. MatchBackslash tries single-character escapes first, then control symbols, then
 * named commands. Every match adds one range through Emit or EmitNothing and returns the index
 * just past what it consumed. A failed match returns the starting index and adds nothing. The
 * helpers are static and share no state.
 */
using System;
using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// Renders common LaTeX text commands as plain Unicode text. Escapes, ties,
    /// dashes, quotes and named symbols become their characters, line breaks use
    /// U+2028 and paragraph breaks U+2029. Each match is a standalone markup range.
    /// </summary>
    [Serializable]
    [TypeGroup("LaTeX", 1)]
    [TypeDescription("Renders LaTeX line breaks, escapes, ties, dashes and quotes in text.")]
    public sealed class LatexTextRule : ParseRule
    {
        /// <summary>
        /// The line separator is emitted by EmitLineBreak, and the paragraph separator only by a
        /// \par that has content after it.
        /// </summary>
        private const string LineBreak = "\u2028";
        private const string ParagraphBreak = "\u2029";

        public override int Priority => 20;
        public override bool IsStandalone => true;
        public override char EscapePrefix => '\\';
        public override string MarkupTriggers => "\\~-`'{}";
        public override string TypingTriggers => "\\~-`'{}";

        /// <summary>
        /// A character is escapable exactly when LatexSyntax.EscapedText maps it to non-null text,
        /// which is the same test MatchBackslash applies first.
        /// </summary>
        public override bool IsEscapable(char c)
        {
            return LatexSyntax.EscapedText(c) != null;
        }

        public override int TryMatch(ReadOnlySpan<char> text, int index, PooledList<ParsedRange> results)
        {
            switch (text[index])
            {
                case '\\':
                    return MatchBackslash(text, index, results);
                case '~':
                    return Emit(index, index + 1, "\u00A0", results);
                case '-':
                    // A lone hyphen stays as text. Two hyphens give an en dash and three give an
                    // em dash. For example, "a---b" at index 1 reaches text[3] and emits the range
                    // 1 to 4.
                    if (index + 1 >= text.Length || text[index + 1] != '-') return index;
                    if (index + 2 >= text.Length || text[index + 2] != '-')
                        return Emit(index, index + 2, "–", results);
                    return Emit(index, index + 3, "—", results);
                case '`':
                    // Only a doubled backquote or a doubled apostrophe becomes a curly quote; a
                    // single one returns index unmatched.
                    if (index + 1 >= text.Length || text[index + 1] != '`') return index;
                    return Emit(index, index + 2, "“", results);
                case '\'':
                    if (index + 1 >= text.Length || text[index + 1] != '\'') return index;
                    return Emit(index, index + 2, "”", results);
                case '{':
                    // An opening brace is dropped only when LatexSyntax.FindClosingBrace,
                    // searching from the next character, returns a non-negative result. Otherwise
                    // the brace stays literal.
                    if (LatexSyntax.FindClosingBrace(text, index + 1) < 0) return index;
                    return Emit(index, index + 1, string.Empty, results);
                case '}':
                    // A closing brace is dropped unconditionally, even without a matching opener.
                    return Emit(index, index + 1, string.Empty, results);
                default:
                    return index;
            }
        }

        private static int MatchBackslash(ReadOnlySpan<char> text, int index, PooledList<ParsedRange> results)
        {
            // A backslash that is the last character has nothing to escape and stays as text.
            if (index + 1 >= text.Length) return index;
            char c = text[index + 1];

            // This lookup runs before the switch below, so any character it maps overrides the
            // control-symbol cases.
            string plain = LatexSyntax.EscapedText(c);
            if (plain != null)
                return Emit(index, index + 2, plain, results);

            switch (c)
            {
                case '\\':
                {
                    // For a double backslash, the range end comes from LineBreakEnd scanning after
                    // both backslashes. Its two out values are discarded.
                    int end = LatexSyntax.LineBreakEnd(text, index + 2, out _, out _);
                    return EmitLineBreak(text, index, end, results);
                }
                case ',':
                    return Emit(index, index + 2, "\u2009", results);
                case ' ':
                    return Emit(index, index + 2, " ", results);
                case '-':
                    return Emit(index, index + 2, "\u00AD", results);
                case '/':
                case '@':
                    return Emit(index, index + 2, string.Empty, results);
            }

            ReadOnlySpan<char> name = LatexSyntax.CommandName(text, index);
            if (name.IsEmpty) return index;
            // This is the position just past the backslash and the name. For "\par" at index 0,
            // with name "par", it is 4.
            int afterCommand = index + 1 + name.Length;

            if (name.SequenceEqual("newline"))
                return EmitLineBreak(text, index, LatexSyntax.SkipLineEnd(text, afterCommand), results);

            if (name.SequenceEqual("linebreak"))
            {
                // A bracketed optional argument after \linebreak is consumed when TryReadOptional
                // succeeds; otherwise scanning continues from afterCommand.
                int position = LatexSyntax.TryReadOptional(text, afterCommand, out _, out _, out int end)
                    ? end
                    : afterCommand;
                return EmitLineBreak(text, index, LatexSyntax.SkipLineEnd(text, position), results);
            }

            if (name.SequenceEqual("par"))
            {
                int end = LatexSyntax.AfterLineEnd(text, afterCommand);
                // A paragraph separator is written only when content follows and the text from 0
                // to index is not already at a paragraph start. Otherwise the span is removed with
                // an empty insert.
                bool paragraph = LatexSyntax.ContentFollows(text, end)
                    && !LatexSyntax.AtParagraphStart(text, 0, index);
                return Emit(index, end, paragraph ? ParagraphBreak : string.Empty, results);
            }

            if (name.SequenceEqual("noindent") || name.SequenceEqual("indent"))
                return EmitNothing(text, index, afterCommand, results);

            if (name.SequenceEqual("label"))
            {
                // A \label without a readable group is left unmatched instead of being partly
                // consumed.
                if (!LatexSyntax.TryReadGroup(text, afterCommand, out _, out _, out int end))
                    return index;
                return EmitNothing(text, index, end, results);
            }

            string named = NamedCharacter(name);
            // An unknown command name returns index, so the backslash and name remain as text.
            if (named == null) return index;

            // Whatever LatexSyntax.SkipSpaces passes over is consumed, and an immediately
            // following empty "{}" pair is swallowed too. For example, "\S{}x" at index 0 emits
            // the range 0 to 4 and leaves x.
            int tail = LatexSyntax.SkipSpaces(text, afterCommand);
            if (tail + 1 < text.Length && text[tail] == '{' && text[tail + 1] == '}')
                tail += 2;

            return Emit(index, tail, named, results);
        }

        /// <summary>
        /// Names are compared exactly and case-sensitively. A null result means the name is not a
        /// named character.
        /// </summary>
        private static string NamedCharacter(ReadOnlySpan<char> name)
        {
            if (name.SequenceEqual("ldots") || name.SequenceEqual("dots") || name.SequenceEqual("textellipsis")) return "…";
            if (name.SequenceEqual("textbackslash")) return "\\";
            if (name.SequenceEqual("textendash")) return "–";
            if (name.SequenceEqual("textemdash")) return "—";
            if (name.SequenceEqual("textdegree")) return "°";
            if (name.SequenceEqual("quad")) return "\u2003";
            if (name.SequenceEqual("qquad")) return "\u2003\u2003";
            if (name.SequenceEqual("S")) return "§";
            if (name.SequenceEqual("P")) return "¶";
            if (name.SequenceEqual("copyright")) return "©";
            if (name.SequenceEqual("textregistered")) return "®";
            if (name.SequenceEqual("texttrademark")) return "™";
            if (name.SequenceEqual("LaTeX")) return "LaTeX";
            if (name.SequenceEqual("TeX")) return "TeX";
            return null;
        }

        private static int EmitLineBreak(ReadOnlySpan<char> text, int index, int end, PooledList<ParsedRange> results)
        {
            // The source span is consumed either way, but no separator is inserted when EndsNoLine
            // holds at end or FollowsBlockEnd holds at index.
            bool inert = LatexSyntax.EndsNoLine(text, end)
                || LatexSyntax.FollowsBlockEnd(text, index);
            return Emit(index, end, inert ? string.Empty : LineBreak, results);
        }

        private static int EmitNothing(ReadOnlySpan<char> text, int index, int end, PooledList<ParsedRange> results)
        {
            // The recorded range and the returned position both come from CommandExtent, which can
            // differ from index and end.
            LatexSyntax.CommandExtent(text, index, end, out int extentStart, out int extentEnd);
            results.Add(ParsedRange.Markup(extentStart, extentEnd, string.Empty));
            return extentEnd;
        }

        private static int Emit(int start, int end, string insert, PooledList<ParsedRange> results)
        {
            // Returning end lets each caller pass the result straight back as its own return
            // value.
            results.Add(ParsedRange.Markup(start, end, insert));
            return end;
        }
    }
}

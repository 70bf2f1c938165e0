using System;
using System.Collections.Generic;
using System.Globalization;

namespace BelraLix
{
    /// <summary>
    /// Low-level LaTeX reading shared by the parser's scanners: commands, braced and optional
    /// arguments, lengths, table column specifications, and the structure that decides where
    /// paragraphs and blocks begin. Works on spans and indices, with no string per token.
    /// </summary>
    internal static class LatexSyntax
    {
        /// <summary>
        /// Ems per TeX point at a nominal 10pt size.
        /// </summary>
        const float EmPerPoint = 0.1f;

        /// <summary>
        /// The ex unit's size in ems, used for lengths written in ex.
        /// </summary>
        const float EmPerEx = 0.43f;

        /// <summary>
        /// The distance between successive baselines, in ems.
        /// </summary>
        public const float BaselineSkip = 1.2f;

        /// <summary>
        /// The most columns a table specification may name, and the most repetitions its
        /// <c>*{n}{columns}</c> expansions may make.
        /// </summary>
        public const int MaxTableSpan = 1024;

        public static bool IsLetter(char c)
        {
            // Setting bit 0x20 folds ASCII capitals onto lower case, and the unsigned subtraction
            // turns anything below 'a' into a large number, so one comparison tests the range.
            // Only ASCII letters pass: '@' becomes '`' and '[' becomes '{', both outside.
            return (uint)((c | 0x20) - 'a') <= 'z' - 'a';
        }

        /// <summary>
        /// The text an escaped special character types - <c>#</c>, <c>$</c>, <c>%</c>,
        /// <c>&amp;</c>, <c>_</c>, <c>{</c> or <c>}</c> - or null for any other character.
        /// </summary>
        public static string EscapedText(char c)
        {
            switch (c)
            {
                case '#':
                    return "#";
                case '$':
                    return "$";
                case '%':
                    return "%";
                case '&':
                    return "&";
                case '_':
                    return "_";
                case '{':
                    return "{";
                case '}':
                    return "}";
                default:
                    return null;
            }
        }

        /// <summary>
        /// <paramref name="i"/> advanced past blanks and tabs on the one line.
        /// </summary>
        public static int SkipSpaces(ReadOnlySpan<char> text, int i)
        {
            while (i < text.Length && (text[i] == ' ' || text[i] == '\t')) i++;
            return i;
        }

        /// <summary>
        /// <paramref name="i"/> advanced past blanks, newlines, and LaTeX comments, each of which
        /// runs from its <c>%</c> to the end of its line.
        /// </summary>
        public static int SkipWhitespace(ReadOnlySpan<char> text, int i)
        {
            while (i < text.Length)
            {
                char c = text[i];
                if (c == ' ' || c == '\t' || c == '\n' || c == '\r') i++;
                else if (c == '%')
                {
                    while (i < text.Length && text[i] != '\n') i++;
                }
                else break;
            }
            return i;
        }

        /// <summary>
        /// Whether <paramref name="text"/> holds <c>\command</c> at <paramref name="i"/>, and
        /// where the command ends. A letter command matches only when no further letter follows.
        /// </summary>
        public static bool IsCommand(ReadOnlySpan<char> text, int i, string name,
            out int end)
        {
            // name must hold at least one character, since its last is read below. end stays at i
            // on every failed match.
            end = i;
            if (i >= text.Length || text[i] != '\\') return false;
            int after = i + 1 + name.Length;
            if (after > text.Length) return false;
            for (int k = 0; k < name.Length; k++)
                if (text[i + 1 + k] != name[k]) return false;
            // A letter command would otherwise match the front of a longer one.
            if (IsLetter(name[name.Length - 1]) && after < text.Length && IsLetter(text[after]))
                return false;
            end = after;
            return true;
        }

        /// <summary>
        /// The letters of the command beginning at <paramref name="i"/>, or empty when it sits
        /// on a control symbol - spelt <c>\</c> followed by one character - which has no name.
        /// </summary>
        public static ReadOnlySpan<char> CommandName(ReadOnlySpan<char> text, int i)
        {
            if (i >= text.Length || text[i] != '\\') return ReadOnlySpan<char>.Empty;
            int end = i + 1;
            while (end < text.Length && IsLetter(text[end])) end++;
            return text.Slice(i + 1, end - i - 1);
        }

        /// <summary>
        /// The argument written <c>{...}</c> and its span of text, beyond the blanks before it.
        /// </summary>
        public static bool TryReadGroup(ReadOnlySpan<char> text, int i,
            out int contentStart, out int contentEnd, out int next)
        {
            // Blanks, line breaks, blank lines and % comments may come before the {, unlike an
            // optional argument, which must follow on the same line. On failure all three outs
            // hold the position past them.
            i = SkipWhitespace(text, i);
            contentStart = contentEnd = next = i;
            if (i >= text.Length || text[i] != '{') return false;
            int close = FindClosingBrace(text, i + 1);
            if (close < 0) return false;
            contentStart = i + 1;
            contentEnd = close;
            next = close + 1;
            return true;
        }

        /// <summary>
        /// The index of the <c>}</c> closing the group whose <c>{</c> is one before
        /// <paramref name="i"/>, or -1 when it is unclosed. A <c>\{</c> or
        /// <c>\}</c> stays text, and a brace nested inside is counted with it.
        /// </summary>
        public static int FindClosingBrace(ReadOnlySpan<char> text, int i)
        {
            int depth = 0;
            for (; i < text.Length; i++)
            {
                char c = text[i];
                // A backslash steps over the next character, so \{ and \} are text, and \\ is a
                // pair that leaves a following brace live.
                if (c == '\\') i++;
                else if (c == '{') depth++;
                else if (c == '}')
                {
                    if (depth == 0) return i;
                    depth--;
                }
            }
            return -1;
        }

        /// <summary>
        /// The optional argument written <c>[...]</c>. Braces are honoured inside it, where a
        /// <c>]</c> ends the argument only at <c>{</c>-depth zero.
        /// </summary>
        public static bool TryReadOptional(ReadOnlySpan<char> text, int i,
            out int contentStart, out int contentEnd, out int next)
        {
            // Only blanks and tabs on this line are skipped: a [ after a line break is not an
            // argument. On failure the outs keep i, not the skipped position.
            int at = SkipSpaces(text, i);
            contentStart = contentEnd = next = i;
            if (at >= text.Length || text[at] != '[') return false;
            int depth = 0;
            for (int k = at + 1; k < text.Length; k++)
            {
                char c = text[k];
                // Backslashes are not special here, so \{ and \] count as brace and bracket. A
                // stray } takes depth below zero, where ] still closes: in [a{]}b] the first ] is
                // inside the braces and the second closes.
                if (c == '{') depth++;
                else if (c == '}') depth--;
                else if (c == ']' && depth <= 0)
                {
                    contentStart = at + 1;
                    contentEnd = k;
                    next = k + 1;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A length written as a number and a unit: <c>3em</c>, <c>2.5pt</c>, <c>1\linewidth</c>,
        /// <c>-0.1in</c>, <c>0.2\textwidth</c>, or one of a few bare commands such as
        /// <c>\baselineskip</c>.
        /// </summary>
        public static bool TryParseLength(ReadOnlySpan<char> text, out LatexLength length)
        {
            length = default;
            text = text.Trim();
            if (text.IsEmpty) return false;
            int i = 0;
            bool negative = false;
            // A sign with no digits still needs a unit command: -\linewidth is -1 of the width,
            // but -pt fails below.
            if (text[i] == '-' || text[i] == '+')
            {
                negative = text[i] == '-';
                i++;
            }
            int digits = i;
            // A comma is read as a decimal point, so 2,5pt is 2.5pt. Two separators leave the
            // number unreadable and the length fails.
            while (i < text.Length && (char.IsDigit(text[i]) || text[i] == '.' || text[i] == ','))
                i++;
            // A bare unit such as \linewidth: length 1 of that unit.
            float value = 1f;
            if (i > digits)
            {
                if (!float.TryParse(text.Slice(digits, i - digits).ToString().Replace(',', '.'),
                    NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                    return false;
            }
            if (negative) value = -value;
            var unit = text.Slice(i).Trim();

            // \textwidth, \linewidth and the rest are fractions of the available width.
            if (unit.Length > 1 && unit[0] == '\\')
            {
                var command = unit.Slice(1);
                if (command.SequenceEqual("textwidth".AsSpan()) ||
                    command.SequenceEqual("linewidth".AsSpan()) ||
                    command.SequenceEqual("columnwidth".AsSpan()) ||
                    command.SequenceEqual("hsize".AsSpan()))
                {
                    length = new LatexLength(value, LatexLengthUnit.Width);
                    return true;
                }
                if (command.SequenceEqual("baselineskip".AsSpan()))
                {
                    // 2\baselineskip is 2 × 1.2 = 2.4 em.
                    length = LatexLength.Em(value * BaselineSkip);
                    return true;
                }
                return false;
            }
            // Any other unit needs a number before it: a bare pt fails.
            if (i == digits) return false;
            if (unit.SequenceEqual("px".AsSpan()))
            {
                // Pixels stay pixels; they are not turned into ems.
                length = new LatexLength(value, LatexLengthUnit.Pixel);
                return true;
            }
            float perPt;
            switch (unit.ToString())
            {
                // Units become ems at 0.1 em per point: 12pt is 1.2 em.
                case "pt": perPt = EmPerPoint; break;
                // A pica is 12pt, so 1.2 em, the same value as BaselineSkip.
                case "pc": perPt = BaselineSkip; break;
                // An inch is 72.27pt, so 1in is 7.227 em and 1cm is 7.227 / 2.54 ≈ 2.845 em.
                case "in": perPt = EmPerPoint * 72.27f; break;
                // A big point is 1/72 in, 72.27 / 72 ≈ 1.0038pt.
                case "bp": perPt = EmPerPoint * 72.27f / 72f; break;
                case "cm": perPt = EmPerPoint * 72.27f / 2.54f; break;
                // A millimetre is a tenth of a centimetre, hence 7.227 in place of 72.27.
                case "mm": perPt = EmPerPoint * 7.227f / 2.54f; break;
                // A didot point is 1238/1157 pt, about 1.07pt; a cicero is twelve of them.
                case "dd": perPt = EmPerPoint * 1238f / 1157f; break;
                case "cc": perPt = EmPerPoint * 12f * 1238f / 1157f; break;
                // TeX's \sp: a scaled point, 65536 to the point.
                case "sp": perPt = EmPerPoint / 65536f; break;
                case "em": perPt = 1f; break;
                case "ex": perPt = EmPerEx; break;
                // A math unit is 1/18 em.
                case "mu": perPt = 1f / 18f; break;
                default:
                    return false;
            }
            length = LatexLength.Em(value * perPt);
            return true;
        }

        /// <summary>
        /// A <c>tabular</c> column specification: <c>l</c>/<c>c</c>/<c>r</c> and their
        /// relatives, <c>p</c>/<c>m</c>/<c>b</c>, <c>w</c> and <c>X</c> columns, vertical rules,
        /// <c>@{...}</c> and <c>!{...}</c> material, <c>&gt;{...}</c> alignment declarations,
        /// <c>&lt;{...}</c>, and repetition by <c>*{n}{columns}</c>.
        /// </summary>
        public static void ParseColumnSpec(ReadOnlySpan<char> spec,
            PooledList<TableColumnSpec> columns, PooledList<TableVerticalRule> rules,
            List<string> warnings)
        {
            PooledList.Clear(columns);
            PooledList.Clear(rules);
            // rules always holds one entry more than columns: one before the first column and one
            // after each, so rules[k] is the gap left of column k.
            PooledList.Add(rules, default(TableVerticalRule)); // The rule left of the first column.
            // One count for the whole specification, shared by every nesting level, so nested
            // repetitions are limited in total rather than per level.
            int expansions = 0;
            ParseColumnItems(spec, columns, rules, warnings, 0, ref expansions);
        }

        static bool ParseColumnItems(ReadOnlySpan<char> spec,
            PooledList<TableColumnSpec> columns, PooledList<TableVerticalRule> rules,
            List<string> warnings, int depth, ref int expansions)
        {
            HorizontalAlignment? pending = null;
            // The inter-column material @{...} typeset before a column.
            float pendingGap = float.NaN;
            int i = 0;
            while (i < spec.Length)
            {
                char c = spec[i];
                if (c == ' ' || c == '\t' || c == '\n' || c == '\r') { i++; continue; }
                switch (c)
                {
                    case '|':
                    case ':':
                    case ';':
                        // Rules collect in the gap after the last column read, or before the
                        // first. || gives a count of two, and any : or ; in the gap marks all of
                        // it dashed.
                        var rule = rules[rules.Count - 1];
                        rule.count++;
                        rule.dashed |= c != '|';
                        rules[rules.Count - 1] = rule;
                        i++;
                        // The braced dash pattern of a ; rule is consumed and not read.
                        if (c == ';' && TryReadGroup(spec, i, out _, out _, out int afterRule))
                            i = afterRule;
                        continue;
                    case '!':
                    case '@':
                        i++;
                        TryReadGroup(spec, i, out int gs, out int ge, out int ga);
                        // When no group follows, ga is just past the blanks and gs equals ge, so
                        // the material reads as empty and gives a zero gap. The material of ! is
                        // never used.
                        if (ga > i) i = ga;
                        if (c == '@')
                        {
                            // An @{...} replaces the padding between two columns: the column
                            // before it loses its end padding, and the one after it starts with
                            // the width of its \hspace.
                            float spacer = HSpaceIn(spec.Slice(gs, ge - gs));
                            // An @{...} before the first column has no column to trim; its gap
                            // becomes the first column's start padding.
                            if (columns.Count > 0)
                            {
                                var last = columns[columns.Count - 1];
                                last.padEnd = 0;
                                columns[columns.Count - 1] = last;
                            }
                            // When two @{...} come before one column, only the later gap is kept.
                            pendingGap = spacer;
                        }
                        continue;
                    case '>':
                        i++;
                        if (TryReadGroup(spec, i, out int ds, out int de, out int da))
                        {
                            var declared = DeclaredAlignment(spec.Slice(ds, de - ds));
                            // A >{...} naming no known alignment is still consumed, and an earlier
                            // pending alignment stands.
                            if (declared.HasValue) pending = declared;
                            i = da;
                        }
                        continue;
                    case '<':
                        i++;
                        if (TryReadGroup(spec, i, out _, out _, out int bef)) i = bef;
                        continue;
                    case '*':
                        // *{n}{columns} repeats the columns n times, at most 64 times and
                        // eight levels deep.
                        i++;
                        if (!TryReadGroup(spec, i, out int cs, out int ce, out int cp)
                            || !TryReadGroup(spec, cp, out int rs, out int re, out int re2)
                            || !int.TryParse(spec.Slice(cs, ce - cs).Trim(),
                                NumberStyles.Integer, CultureInfo.InvariantCulture,
                                out int times))
                        {
                            Warn(warnings, "a malformed *{n}{columns} repetition");
                            // A malformed repetition stops reading this level. The columns added
                            // so far stay, and an enclosing level carries on, since true is
                            // returned.
                            return true;
                        }
                        // Past eight levels a repetition adds nothing, though its arguments are
                        // still stepped over. A count above 64 is cut to 64; zero or a negative
                        // count adds nothing.
                        if (depth < 8)
                            for (int t = 0; t < Math.Min(times, 64); t++)
                            {
                                // Every repetition at every level counts towards the one limit.
                                // *{64}{*{64}{c}} would make 64 + 64 × 64 repetitions, so it stops
                                // with a warning partway through, and false unwinds every level.
                                if (++expansions > MaxTableSpan)
                                {
                                    Warn(warnings, "a column specification "
                                        + $"repeating more than {MaxTableSpan} times");
                                    return false;
                                }
                                if (!ParseColumnItems(spec.Slice(rs, re - rs), columns, rules,
                                    warnings, depth + 1, ref expansions))
                                    return false;
                            }
                        i = re2;
                        continue;
                }
                // The column letter is consumed here; each case below reads only the arguments
                // after it.
                var column = TableColumnSpec.Auto(HorizontalAlignment.Start);
                i++;
                switch (c)
                {
                    case 'C':
                    case 'S':
                    case 'c':
                        column.align = HorizontalAlignment.Center;
                        if (c == 'S' && TryReadOptional(spec, i, out _, out _, out int afterDecimal))
                            i = afterDecimal; // S's [table-format=...] digit pattern.
                        break;
                    case 'R':
                    case 'r':
                        column.align = HorizontalAlignment.End;
                        break;
                    case 'J':
                        column.align = HorizontalAlignment.Justified;
                        break;
                    case 'D':
                        column.align = HorizontalAlignment.Center;
                        // D's {decimal sign}{integer digits}{fractional digits} - three braced
                        // arguments the parser must eat to keep their digits out of a cell.
                        for (int k = 0; k < 3 && TryReadGroup(spec, i, out _, out _, out int afterD); k++)
                            i = afterD;
                        break;
                    case 'B':
                    case 'M':
                    case 'P':
                    case 'b':
                    case 'm':
                    case 'p':
                        // When the group is there but its width does not parse, i stays just past
                        // the letter, so the braces are next met as a stray group and skipped
                        // whole. The column is still added, automatic and start-aligned.
                        if (!TryReadGroup(spec, i, out int ls, out int le, out int afterWidth)
                            || !TryParseLength(spec.Slice(ls, le - ls), out var width))
                        {
                            Warn(warnings, $"a {c} column without a readable width");
                            break;
                        }
                        i = afterWidth;
                        column.kind = TableColumnKind.Fixed;
                        column.width = width;
                        // An upper-case paragraph column is centred; a lower-case one leaves
                        // the alignment to the layout.
                        column.align = char.IsLower(c)
                            ? default(HorizontalAlignment?) : HorizontalAlignment.Center;
                        column.verticalAlign =
                            char.ToLowerInvariant(c) switch
                            {
                                'b' => TableCellVerticalAlign.Bottom,
                                'm' => TableCellVerticalAlign.Middle,
                                _ => TableCellVerticalAlign.Baseline
                            };
                        break;
                    case 'W':
                    case 'w':
                        if (!TryReadGroup(spec, i, out int ts, out int te, out int bs)
                            || !TryReadGroup(spec, bs, out int os, out int oe, out int afterFixed)
                            || !TryParseLength(spec.Slice(os, oe - os), out var fixedWidth))
                        {
                            // As with p, a failed read leaves i past the letter, and the groups
                            // that follow are skipped as stray groups.
                            Warn(warnings, $"a {c} column without a readable alignment and width");
                            break;
                        }
                        i = afterFixed;
                        column.kind = TableColumnKind.Fixed;
                        column.width = fixedWidth;
                        var alignment = spec.Slice(ts, te - ts).Trim();
                        // Only a single c or r is recognised; l and anything else give Start.
                        column.align = alignment.Length == 1 && alignment[0] == 'c'
                            ? HorizontalAlignment.Center
                            : alignment.Length == 1 && alignment[0] == 'r'
                                ? HorizontalAlignment.End
                                : HorizontalAlignment.Start;
                        break;
                    case 'X':
                        column.kind = TableColumnKind.Flex;
                        column.flexWeight = 1f;
                        column.align = null; // Left to the layout unless >{} says otherwise.
                        break;
                    case '{':
                        // A stray group: skipped whole rather than read as columns.
                        int close = FindClosingBrace(spec, i);
                        // An unclosed group takes the rest of the specification. No column is
                        // added, and a pending >{...} or @{...} waits for the next column letter.
                        i = close < 0 ? spec.Length : close + 1;
                        continue;
                    case 'L':
                    case 'l':
                        // Left-aligned: the default column.
                        break;
                    default:
                        // An unknown column type becomes a default column.
                        Warn(warnings, $"the column type '{c}'");
                        break;
                }
                // A >{...} alignment wins over the letter's own, including the centring of P, M
                // and B and the null left by p and X.
                if (pending.HasValue) { column.align = pending.Value; pending = null; }
                if (!float.IsNaN(pendingGap))
                {
                    column.padStart = pendingGap;
                    pendingGap = float.NaN;
                }
                // Checked before the add, so the list never holds more than MaxTableSpan columns;
                // false stops every enclosing level.
                if (columns.Count == MaxTableSpan)
                {
                    Warn(warnings, "a column specification wider than "
                        + $"{MaxTableSpan} columns");
                    return false;
                }
                PooledList.Add(columns, column);
                PooledList.Add(rules, default(TableVerticalRule)); // The rule right of this column.
            }
            // A trailing @{...} widens the right margin rather than the last column.
            if (!float.IsNaN(pendingGap) && columns.Count > 0)
            {
                var last = columns[columns.Count - 1];
                last.padEnd = pendingGap;
                columns[columns.Count - 1] = last;
            }
            return true;
        }

        /// <summary>
        /// The alignment a <c>{\centering}</c>/<c>{\raggedright}</c>/<c>{\raggedleft}</c>
        /// declaration names, if the declaration names one.
        /// </summary>
        static HorizontalAlignment? DeclaredAlignment(ReadOnlySpan<char> declaration)
        {
            if (declaration.IndexOf("\\centering".AsSpan()) >= 0) return HorizontalAlignment.Center;
            if (declaration.IndexOf("\\raggedleft".AsSpan()) >= 0) return HorizontalAlignment.End;
            if (declaration.IndexOf("\\raggedright".AsSpan()) >= 0) return HorizontalAlignment.Start;
            return null;
        }

        /// <summary>
        /// The width an <c>@{...}</c>'s <c>\hspace{...}</c> names in ems, zero where there is none
        /// or where the width is not in ems.
        /// </summary>
        static float HSpaceIn(ReadOnlySpan<char> argument)
        {
            int start = argument.IndexOf("\\hspace".AsSpan());
            if (start < 0) return 0f;
            var after = argument.Slice(start + "\\hspace".Length);
            if (after.Length > 0 && after[0] == '*') after = after.Slice(1);
            if (!TryReadGroup(after, 0, out int s, out int e, out _)) return 0f;
            return TryParseLength(after.Slice(s, e - s), out var length)
                && length.unit == LatexLengthUnit.Em ? length.value : 0f;
        }

        public static void Warn(List<string> warnings, string problem)
        {
            // A null list drops warnings, and each problem text is kept once.
            if (warnings != null && !warnings.Contains(problem)) warnings.Add(problem);
        }

        public static bool IsTableEnvironment(ReadOnlySpan<char> name)
        {
            return name.SequenceEqual("tabular".AsSpan())
                || name.SequenceEqual("tabular*".AsSpan())
                || name.SequenceEqual("tabularx".AsSpan())
                || name.SequenceEqual("tabulary".AsSpan())
                || name.SequenceEqual("longtable".AsSpan());
        }

        /// <summary>
        /// An environment that wraps a table - a float or a box around it.
        /// </summary>
        public static bool IsTableScopeEnvironment(ReadOnlySpan<char> name)
        {
            return name.SequenceEqual("table".AsSpan())
                || name.SequenceEqual("table*".AsSpan())
                || name.SequenceEqual("threeparttable".AsSpan())
                || name.SequenceEqual("adjustbox".AsSpan());
        }

        public static bool IsListEnvironment(ReadOnlySpan<char> name)
        {
            return name.SequenceEqual("itemize".AsSpan())
                || name.SequenceEqual("enumerate".AsSpan());
        }

        public static bool IsDisplayMathEnvironment(ReadOnlySpan<char> name)
        {
            return name.SequenceEqual("equation".AsSpan()) || name.SequenceEqual("equation*".AsSpan())
                || name.SequenceEqual("displaymath".AsSpan())
                || name.SequenceEqual("align".AsSpan()) || name.SequenceEqual("align*".AsSpan())
                || name.SequenceEqual("gather".AsSpan()) || name.SequenceEqual("gather*".AsSpan())
                || name.SequenceEqual("multline".AsSpan()) || name.SequenceEqual("multline*".AsSpan())
                || name.SequenceEqual("flalign".AsSpan()) || name.SequenceEqual("flalign*".AsSpan())
                || name.SequenceEqual("alignat".AsSpan()) || name.SequenceEqual("alignat*".AsSpan())
                || name.SequenceEqual("eqnarray".AsSpan()) || name.SequenceEqual("eqnarray*".AsSpan());
        }

        /// <summary>
        /// The alignment an environment centres or justifies its paragraphs on, where it has one.
        /// </summary>
        public static HorizontalAlignment? AlignmentOfEnvironment(ReadOnlySpan<char> name)
        {
            if (name.SequenceEqual("center".AsSpan()) || name.SequenceEqual("Center".AsSpan()))
                return HorizontalAlignment.Center;
            if (name.SequenceEqual("flushleft".AsSpan()) || name.SequenceEqual("FlushLeft".AsSpan()))
                return HorizontalAlignment.Start;
            if (name.SequenceEqual("flushright".AsSpan()) || name.SequenceEqual("FlushRight".AsSpan()))
                return HorizontalAlignment.End;
            if (name.SequenceEqual("justify".AsSpan())) return HorizontalAlignment.Justified;
            return null;
        }

        /// <summary>
        /// The alignment a switch typesets its paragraphs with, where it has one.
        /// </summary>
        public static HorizontalAlignment? AlignmentOfDeclaration(ReadOnlySpan<char> name)
        {
            if (name.SequenceEqual("centering".AsSpan()) || name.SequenceEqual("Centering".AsSpan()))
                return HorizontalAlignment.Center;
            if (name.SequenceEqual("raggedright".AsSpan()) || name.SequenceEqual("RaggedRight".AsSpan()))
                return HorizontalAlignment.Start;
            if (name.SequenceEqual("raggedleft".AsSpan()) || name.SequenceEqual("RaggedLeft".AsSpan()))
                return HorizontalAlignment.End;
            if (name.SequenceEqual("justifying".AsSpan()) || name.SequenceEqual("justify".AsSpan()))
                return HorizontalAlignment.Justified;
            return null;
        }

        /// <summary>
        /// The font size a size command names as a percentage of the enclosing environment's, or
        /// zero where the name is some other command.
        /// </summary>
        public static float PercentOfSize(ReadOnlySpan<char> name)
        {
            // Zero stands for no size command, so a caller tests for a positive value.
            if (name.SequenceEqual("normalsize".AsSpan())) return 100f;
            if (name.SequenceEqual("small".AsSpan())) return 90f;
            if (name.SequenceEqual("footnotesize".AsSpan())) return 80f;
            if (name.SequenceEqual("scriptsize".AsSpan())) return 70f;
            if (name.SequenceEqual("tiny".AsSpan())) return 50f;
            // Above normal size each step grows by a factor of 1.2: 1.2² is 1.44, 1.2³ is 1.728,
            // and 1.2⁴ and 1.2⁵ round to 2.074 and 2.488.
            if (name.SequenceEqual("large".AsSpan())) return 120f;
            if (name.SequenceEqual("Large".AsSpan())) return 144f;
            if (name.SequenceEqual("LARGE".AsSpan())) return 172.8f;
            if (name.SequenceEqual("huge".AsSpan())) return 207.4f;
            if (name.SequenceEqual("Huge".AsSpan())) return 248.8f;
            return 0f;
        }

        /// <summary>
        /// The height <c>\smallskip</c>, <c>\medskip</c>, <c>\bigskip</c> and <c>\vfill</c>
        /// reserve, in ems, or <c>NaN</c> for any other command.
        /// </summary>
        public static float EmOfSkip(ReadOnlySpan<char> name)
        {
            if (name.SequenceEqual("smallskip".AsSpan())) return 0.3f;
            if (name.SequenceEqual("medskip".AsSpan())) return 0.6f;
            if (name.SequenceEqual("bigskip".AsSpan())) return 1.2f;
            // \vfill reserves no fixed height, so zero is a real answer and NaN marks the other
            // commands.
            if (name.SequenceEqual("vfill".AsSpan())) return 0f;
            return float.NaN;
        }

        /// <summary>
        /// Whether <paramref name="name"/> opens a block a paragraph must not run through: a
        /// table or its float, an aligned environment, a list, display math or a minipage.
        /// </summary>
        public static bool IsBlockEnvironment(ReadOnlySpan<char> name)
        {
            return IsTableEnvironment(name) || IsTableScopeEnvironment(name)
                || AlignmentOfEnvironment(name).HasValue || IsListEnvironment(name)
                || IsDisplayMathEnvironment(name) || name.SequenceEqual("minipage".AsSpan());
        }

        /// <summary>
        /// The <c>{\arraystretch}{3}</c> of a <c>\renewcommand</c> or the <c>{\tabcolsep}{2em}</c>
        /// of a <c>\setlength</c>, read past the command: whether it sets the stretch, and the
        /// value's span.
        /// </summary>
        public static bool TryReadTableSetting(ReadOnlySpan<char> text, int at,
            out bool stretch, out int valueStart, out int valueEnd, out int next)
        {
            stretch = false;
            valueStart = valueEnd = next = at;
            ReadOnlySpan<char> command;
            int name, nameEnd, afterName;
            // Both {\arraystretch} and a bare \tabcolsep are accepted. Which outer command led
            // here is not checked.
            if (TryReadGroup(text, at, out name, out nameEnd, out afterName))
            {
                command = text.Slice(name, nameEnd - name).Trim();
                at = afterName;
            }
            else
            {
                at = SkipSpaces(text, at);
                var letters = CommandName(text, at);
                if (letters.IsEmpty) return false;
                // The slice keeps the backslash, so it is compared with the names including
                // theirs.
                command = text.Slice(at, letters.Length + 1); // \tabcolsep and kin.
                at = at + letters.Length + 1;
            }
            if (command.SequenceEqual("\\arraystretch".AsSpan()))
                stretch = true;
            else if (!command.SequenceEqual("\\tabcolsep".AsSpan()))
                return false;
            return TryReadGroup(text, at, out valueStart, out valueEnd, out next);
        }

        /// <summary>
        /// The end of a command that typesets nothing of its own - an alignment, size, skip or
        /// indent declaration, a <c>\label</c>, <c>\vspace</c> or <c>\addvspace</c> with its
        /// argument, or a table setting - or -1 for any other command.
        /// </summary>
        public static int SkipInvisible(ReadOnlySpan<char> text, int i)
        {
            var name = CommandName(text, i);
            if (name.IsEmpty) return -1;
            int next = i + 1 + name.Length;
            // These declarations take no argument here, so the command ends after its name.
            if (AlignmentOfDeclaration(name).HasValue || PercentOfSize(name) > 0
                || !float.IsNaN(EmOfSkip(name))
                || name.SequenceEqual("noindent".AsSpan()) || name.SequenceEqual("indent".AsSpan()))
                return next;
            int end;
            if (name.SequenceEqual("label".AsSpan()) || name.SequenceEqual("vspace".AsSpan())
                || name.SequenceEqual("addvspace".AsSpan()))
            {
                // A star may come between the name and the argument.
                if (next < text.Length && text[next] == '*') next++;
                // Without its braced argument the command is not invisible.
                return TryReadGroup(text, next, out _, out _, out end) ? end : -1;
            }
            if (name.SequenceEqual("setlength".AsSpan()) || name.SequenceEqual("renewcommand".AsSpan()))
            {
                // Only settings of \arraystretch or \tabcolsep count; any other \setlength or
                // \renewcommand is content.
                return TryReadTableSetting(text, next, out _, out _, out _, out end) ? end : -1;
            }
            return -1;
        }

        public static bool StartsBlock(ReadOnlySpan<char> text, int i)
        {
            // Every block start needs at least two characters: $$, \[, or a backslash and a name.
            if (i + 1 >= text.Length) return false;
            if (text[i] == '$') return text[i + 1] == '$';
            if (text[i] != '\\') return false;
            if (text[i + 1] == '[') return true;
            var name = CommandName(text, i);
            if (name.SequenceEqual("item".AsSpan()) || name.SequenceEqual("par".AsSpan())) return true;
            // i + 6 is just past \begin. CommandName matched exactly those letters, so a longer
            // name such as \beginning never gets here.
            return name.SequenceEqual("begin".AsSpan())
                && TryReadGroup(text, i + 6, out int s, out int e, out _)
                && IsBlockEnvironment(text.Slice(s, e - s));
        }

        /// <summary>
        /// Whether the rest of the scope is nothing but blocks.
        /// </summary>
        public static bool EndsNoLine(ReadOnlySpan<char> text, int i)
        {
            for (; ; )
            {
                i = SkipBlank(text, i);
                if (i >= text.Length) return true;
                // Braces are stepped over one at a time, so a closing or empty group does not
                // count as a line.
                if (text[i] == '{' || text[i] == '}') { i++; continue; }
                // Reaching the text's end, an \end or a block start before any content means no
                // line is left.
                if (IsCommand(text, i, "end", out _) || StartsBlock(text, i)) return true;
                int next = SkipInvisible(text, i);
                if (next < 0) return false;
                i = next;
            }
        }

        /// <summary>
        /// Whether anything but braces, line breaks and invisible commands follows before the
        /// scope's <c>\end</c> or the text's end.
        /// </summary>
        public static bool ContentFollows(ReadOnlySpan<char> text, int i)
        {
            for (; ; )
            {
                i = SkipBlank(text, i);
                if (i >= text.Length) return false;
                char c = text[i];
                if (c == '{' || c == '}') { i++; continue; }
                if (c != '\\') return true;
                // A \\ with its star and [skip] is not content. A block start, unlike in
                // EndsNoLine, is content here.
                if (i + 1 < text.Length && text[i + 1] == '\\') i = LineBreakEnd(text, i + 2, out _, out _);
                else if (IsCommand(text, i, "end", out _)) return false;
                else
                {
                    int next = SkipInvisible(text, i);
                    if (next < 0) return true;
                    i = next;
                }
            }
        }

        /// <summary>
        /// Whether <paramref name="index"/> is at the start of a paragraph: from the start of its
        /// line, extended back over the lines a line break joins to it but not before
        /// <paramref name="floor"/>, only blanks, braces, display math and block structure
        /// precede it.
        /// </summary>
        public static bool AtParagraphStart(ReadOnlySpan<char> text, int floor, int index)
        {
            // Lines ended by a \\, \newline or \linebreak belong to the run.
            int runStart = index;
            while (runStart > floor && !IsParagraphSeparator(text[runStart - 1])) runStart--;
            // Each pass moves the run's start back one line, for as long as that earlier line ends
            // in a break command reaching the current start. The walk never goes below floor.
            while (runStart > floor)
            {
                int last = runStart - 1;
                // A \r\n pair is one separator. last moves onto the \r so that the earlier line's
                // scan stops before both characters.
                if (text[last] == '\n' && last > floor && text[last - 1] == '\r') last--;
                int head = last;
                while (head > floor && !IsParagraphSeparator(text[head - 1])) head--;
                if (!BreakSwallows(text, head, last, runStart)) break;
                runStart = head;
            }
            // A run holding nothing, or only blanks and braces, counts as a paragraph start.
            bool start = true;
            int i = runStart;
            while (i < index)
            {
                char c = text[i];
                if (c == ' ' || c == '\t' || c == '{' || c == '}') { i++; continue; }
                // $$..$$ is display math. The single $ of inline math lies in text, not a run.
                if (c == '$' && i + 1 < text.Length && text[i + 1] == '$')
                {
                    // An unterminated $$ is not a display.
                    int close = FindDisplayDollars(text, i + 2);
                    // An unterminated $$ is text, and text before index means index is not at a
                    // paragraph start.
                    if (close < 0) return false;
                    i = close + 2;
                    start = true;
                    continue;
                }
                // Any other character, or a backslash that ends the text, is content.
                if (c != '\\' || i + 1 >= text.Length) { start = false; i++; continue; }
                // StructureEnd reads text[i + 1], which the check above guarantees. It may return
                // past index, which ends the loop with the state that structure left.
                i = StructureEnd(text, i, index, ref start);
            }
            return start;
        }

        /// <summary>
        /// Whether a <c>\\</c>, <c>\newline</c> or <c>\linebreak</c> inside
        /// <c>[<paramref name="lineStart"/>, <paramref name="lineEnd"/>)</c> ends where
        /// <paramref name="next"/> begins, joining the line to the one after it.
        /// </summary>
        static bool BreakSwallows(ReadOnlySpan<char> text, int lineStart, int lineEnd, int next)
        {
            for (int i = lineStart; i + 1 < lineEnd; i++)
            {
                if (text[i] != '\\') continue;
                if (text[i + 1] == '\\')
                {
                    // LineBreakEnd steps past the star, an optional [skip], one line break and the
                    // next line's leading blanks, so it can land past next rather than on it. With
                    // x\\ on one line and two blanks then y on the next, the break ends at y, two
                    // past the line's start; hence >= rather than ==.
                    if (LineBreakEnd(text, i + 2, out _, out _) >= next) return true;
                    // The second backslash is stepped over too, so four backslashes read as two
                    // breaks and not as a break followed by a command.
                    i++;
                    continue;
                }
                var name = CommandName(text, i);
                // A control symbol such as \% steps over its character, so an escaped backslash
                // never starts a command.
                if (name.IsEmpty) { i++; continue; }
                int afterName = i + 1 + name.Length;
                if (name.SequenceEqual("newline".AsSpan()) && SkipLineEnd(text, afterName) >= next)
                    return true;
                if (name.SequenceEqual("linebreak".AsSpan()))
                {
                    int skip = TryReadOptional(text, afterName, out _, out _, out int afterArg)
                        ? afterArg : afterName;
                    if (SkipLineEnd(text, skip) >= next) return true;
                }
                // Only the command's name is stepped over; its arguments are scanned as text.
                i = afterName - 1;
            }
            return false;
        }

        /// <summary>
        /// The index just past the structure whose <c>\</c> is at <paramref name="i"/>, setting
        /// <paramref name="start"/> to whether what follows it begins a paragraph.
        /// </summary>
        static int StructureEnd(ReadOnlySpan<char> text, int i, int limit, ref bool start)
        {
            char next = text[i + 1];
            if (next == '\\')
            {
                int breaking = LineBreakEnd(text, i + 2, out _, out _);
                // A break followed by more of the run does not leave a paragraph start.
                if (SkipBlank(text, breaking) < limit) start = false;
                return breaking;
            }
            if (next == '[')
            {
                int close = FindEscapedClose(text, i + 2, ']');
                // An unterminated \[ takes the rest of the text and leaves start as it was.
                if (close < 0) return text.Length;
                start = true;
                // close is the backslash of \], so close + 2 is past the bracket.
                return close + 2;
            }
            var name = CommandName(text, i);
            // A control symbol such as \& or \% typesets a character, which is content.
            if (name.IsEmpty) { start = false; return i + 2; }
            int after = i + 1 + name.Length;
            if (name.SequenceEqual("par".AsSpan())) { start = true; return after; }
            if (name.SequenceEqual("item".AsSpan()))
            {
                start = true;
                int end = TryReadOptional(text, after, out _, out _, out int afterLabel) ? afterLabel : after;
                return end;
            }
            if (name.SequenceEqual("begin".AsSpan()) || name.SequenceEqual("end".AsSpan()))
            {
                if (!TryReadGroup(text, after, out int eS, out int eE, out int afterName))
                {
                    start = false;
                    return after;
                }
                var environment = text.Slice(eS, eE - eS);
                // Size-changing environments leave the paragraph state as it is.
                if (PercentOfSize(environment) > 0) return afterName;
                // A \begin or \end of any other non-block environment counts as content.
                if (!IsBlockEnvironment(environment)) { start = false; return afterName; }
                start = true;
                if (name.SequenceEqual("end".AsSpan()))
                {
                    return afterName;
                }
                // A display environment is skipped through its \end{...}.
                if (IsDisplayMathEnvironment(environment))
                {
                    // The body is skipped whole so that a \\ or & inside the display is not read
                    // as structure. Without a matching \end the rest of the text is taken.
                    int end = FindEnvironmentEnd(text, afterName, environment);
                    if (end < 0) return text.Length;
                    // \end is four characters; its {name} group follows.
                    int afterEndCommand = end + "\\end".Length;
                    return TryReadGroup(text, afterEndCommand, out _, out _, out int afterEnd)
                        ? afterEnd : afterEndCommand;
                }
                // Other blocks skip only their arguments; their body is then scanned like any
                // other text.
                return EnvironmentArgumentsEnd(text, environment, afterName);
            }
            // Invisible commands leave start unchanged; any other command is content.
            int skipped = SkipInvisible(text, i);
            if (skipped >= 0) return skipped;
            start = false;
            return after;
        }

        /// <summary>
        /// Past the arguments of the environment <paramref name="name"/> opened just before
        /// <paramref name="at"/>: the width of <c>tabular*</c>, <c>tabularx</c> and
        /// <c>tabulary</c>, up to three optional arguments, then the column specification or
        /// the required argument of the others that take one.
        /// </summary>
        public static int EnvironmentArgumentsEnd(ReadOnlySpan<char> text,
            ReadOnlySpan<char> name, int at)
        {
            int missing;
            // missing counts the required braced arguments after the options: the column
            // specification or the single argument of adjustbox, alignat and minipage, plus a
            // width before the specification for tabular*, tabularx and tabulary.
            if (name.SequenceEqual("tabular".AsSpan()) || name.SequenceEqual("longtable".AsSpan())
                || name.SequenceEqual("adjustbox".AsSpan())
                || name.SequenceEqual("alignat".AsSpan()) || name.SequenceEqual("alignat*".AsSpan()))
                missing = 1;
            else if (name.SequenceEqual("tabular*".AsSpan()) || name.SequenceEqual("tabularx".AsSpan())
                || name.SequenceEqual("tabulary".AsSpan()))
                missing = 2;
            else if (name.SequenceEqual("minipage".AsSpan())) missing = 1;
            else missing = 0;
            int name0, nameEnd, afterName;
            // If the width group is absent, missing stays 2 and the last group is not read either;
            // only optional arguments are stepped over.
            if (missing == 2 && TryReadGroup(text, at, out name0, out nameEnd, out afterName))
            {
                // A width argument precedes the specification.
                at = afterName;
                missing = 1;
            }
            // Options come after the width and before the last group, as in tabular*{w}[t]{lc} or
            // minipage[t][h][c]{w}.
            for (int k = 0; k < 3 && TryReadOptional(text, at, out _, out _, out int afterOption); k++)
                at = afterOption; // A single position option, usually.
            if (missing == 1 && TryReadGroup(text, at, out name0, out nameEnd, out afterName))
                at = afterName;
            return at;
        }

        /// <summary>
        /// A table environment's arguments, read past its name: the width every table but
        /// <c>tabular</c> and <c>longtable</c> takes, the optional position, and the column
        /// specification. False when a required argument is missing.
        /// </summary>
        public static bool TryReadTableArguments(ReadOnlySpan<char> text,
            ReadOnlySpan<char> name, int at,
            out ReadOnlySpan<char> width, out ReadOnlySpan<char> position,
            out ReadOnlySpan<char> spec, out int next)
        {
            width = position = spec = default;
            next = at;
            if (!name.SequenceEqual("tabular".AsSpan()) && !name.SequenceEqual("longtable".AsSpan()))
            {
                // tabular* carries its width here; so do tabularx, tabulary and adjustbox.
                if (!TryReadGroup(text, at, out int ws, out int we, out at)) return false;
                width = text.Slice(ws, we - ws);
            }
            if (TryReadOptional(text, at, out int ps, out int pe, out int afterPosition))
            {
                position = text.Slice(ps, pe - ps).Trim();
                at = afterPosition;
            }
            if (!TryReadGroup(text, at, out int cs, out int ce, out next)) return false;
            spec = text.Slice(cs, ce - cs);
            return true;
        }

        /// <summary>
        /// The arguments a minipage takes, past its name: an optional position, which may be
        /// followed by an optional height and an optional inner alignment, then the required width.
        /// </summary>
        public static bool TryReadMinipageArguments(ReadOnlySpan<char> text, int at,
            out ReadOnlySpan<char> position, out LatexLength width, out int next)
        {
            position = default;
            width = default;
            if (TryReadOptional(text, at, out int positionStart, out int positionEnd, out int afterPosition))
            {
                position = text.Slice(positionStart, positionEnd - positionStart).Trim();
                at = afterPosition;
                // Height and inner alignment are looked for only after a position.
                for (int k = 0; k < 2 && TryReadOptional(text, at, out _, out _, out int afterArg); k++)
                    at = afterArg; // optional height and inner alignment
            }
            // Fails when the width does not parse as a length; next is then already past the
            // group.
            return TryReadGroup(text, at, out int eS, out int eE, out next)
                && TryParseLength(text.Slice(eS, eE - eS), out width);
        }

        /// <summary>
        /// Where the content of a <c>{...}</c> whose <c>{</c> is one before
        /// <paramref name="from"/> ends: at the <c>}</c> balancing that <c>{</c>, at an
        /// unmatched <c>\end</c>, at a cell's <c>&amp;</c> or row break when the scope sits
        /// directly in a table cell, or at the text's end.
        /// </summary>
        public static int ScopeEnd(ReadOnlySpan<char> text, int from)
        {
            int depth = 0;
            int environments = 0;
            // A scope entered from a table cell also ends at the cell's own delimiters.
            int cellCache = -1;
            for (int i = from; i < text.Length; i++)
            {
                char c = text[i];
                switch (c)
                {
                    // A { or } reaching here is unescaped: the backslash case below steps over the
                    // character of any non-letter escape.
                    case '{':
                        depth++;
                        break;
                    case '}':
                        if (depth == 0) return i;
                        depth--;
                        break;
                    case '&':
                        if (depth == 0 && environments == 0 && InTableCell(text, from, ref cellCache))
                            return i;
                        break;
                    case '$':
                        // SkipInlineMath returns the index past the run; one less lets the loop's
                        // increment land there. Braces, & and \\ inside math do not count, and an
                        // unterminated single $ skips only itself.
                        i = SkipInlineMath(text, i) - 1;
                        break;
                    case '\\':
                        // A trailing backslash ends the scope at the text's end.
                        if (i + 1 >= text.Length) return text.Length;
                        char next = text[i + 1];
                        if (next == '\\') // \\ and \\[...]
                        {
                            if (depth == 0 && environments == 0 && InTableCell(text, from, ref cellCache))
                                return i;
                            // Outside a cell both backslashes are stepped over, so the second
                            // never starts a command.
                            i++;
                            break;
                        }
                        if (!IsLetter(next)) { i++; break; } // Any escaped text.
                        // Environments opened inside the scope are stepped over whole; an \end
                        // with none open ends the scope. \tabularnewline ends a row like \\.
                        var command = CommandName(text, i);
                        // The \begin's own {name} raises and lowers depth in balance; its body is
                        // passed over by counting environments.
                        if (command.SequenceEqual("begin".AsSpan())) environments++;
                        else if (command.SequenceEqual("end".AsSpan()))
                        {
                            // An \end with no \begin inside the scope belongs to an enclosing
                            // environment, so the scope ends before it.
                            if (environments == 0) return i;
                            environments--;
                        }
                        else if (command.SequenceEqual("tabularnewline".AsSpan())
                            && depth == 0 && environments == 0 && InTableCell(text, from, ref cellCache))
                            return i;
                        i += command.Length; // Enough; the loop's i++ steps past the '\\'.
                        break;
                }
            }
            return text.Length;
        }

        /// <summary>
        /// Whether the scope whose <c>{</c> is one before <paramref name="index"/> sits directly
        /// in a table environment's body: walking back over balanced braces and nested
        /// environments, the nearest unmatched <c>\begin</c> names a table before any unmatched
        /// <c>{</c> is met. The answer is kept in <paramref name="cache"/>: -1 unknown, 0 no, 1 yes.
        /// </summary>
        static bool InTableCell(ReadOnlySpan<char> text, int index, ref int cache)
        {
            // The walk back runs at most once per ScopeEnd call, and only when a & or row break at
            // depth zero needs the answer.
            if (cache >= 0) return cache == 1;
            int braces = 0;
            int environments = 0;
            bool result = false;
            for (int i = index - 1; i >= 0; i--)
            {
                char c = text[i];
                if (c == '{' || c == '}' || c == '\\')
                {
                    // A backslash or brace preceded by an odd run of backslashes is text. This
                    // keeps a break written \\end from being read as \end, and keeps \{ and \} out
                    // of the brace count.
                    if (IsEscaped(text, i)) continue;
                    // Walking backwards, a closing brace is met before its opening one, so }
                    // raises the count and { lowers it. The braces of \begin{tabular}{lc} balance
                    // out before its backslash is reached, so only the \begin itself decides.
                    if (c == '}') braces++;
                    else if (c == '{')
                    {
                        // An unmatched { met first means the scope sits inside another group and
                        // not directly in a cell, so & and \\ do not end it.
                        if (braces == 0) break;
                        braces--;
                    }
                    else if (IsCommand(text, i, "end", out _)) environments++;
                    else if (IsCommand(text, i, "begin", out int beginArg))
                    {
                        if (environments > 0) environments--;
                        else
                        {
                            // The nearest \begin left open decides. Directly inside a table
                            // environment, the scope also ends at a cell's & or row break; inside
                            // any other environment it does not.
                            result = TryReadGroup(text, beginArg, out int s, out int e, out _)
                                && IsTableEnvironment(text.Slice(s, e - s));
                            break;
                        }
                    }
                }
            }
            cache = result ? 1 : 0;
            return result;
        }

        /// <summary>
        /// Whether the character at <paramref name="i"/> is escaped by an odd run of
        /// backslashes before it.
        /// </summary>
        static bool IsEscaped(ReadOnlySpan<char> text, int i)
        {
            int run = 0;
            while (i - run - 1 >= 0 && text[i - run - 1] == '\\') run++;
            return (run & 1) != 0;
        }

        /// <summary>
        /// The index past one inline <c>$ ... $</c> or <c>$$ ... $$</c> run, from its opening
        /// <c>$</c>: a <c>\$</c> stays text, and an unterminated run skips only its opening.
        /// </summary>
        static int SkipInlineMath(ReadOnlySpan<char> text, int i)
        {
            if (i + 1 < text.Length && text[i + 1] == '$')
            {
                // An unterminated $$ run stays text.
                int close = FindDisplayDollars(text, i + 2);
                return close >= 0 ? close + 2 : i + 2;
            }
            for (int k = i + 1; k < text.Length; k++)
            {
                // A backslash steps over the next character, so \$ stays inside the math.
                if (text[k] == '\\') { k++; continue; }
                if (text[k] == '$') return k + 1;
            }
            // Unterminated: only the opening $ is stepped over.
            return i + 1;
        }

        /// <summary>
        /// The index of the <c>$$</c> closing a run opened just before <paramref name="start"/>, or
        /// -1 when none does. A backslash escapes the character after it.
        /// </summary>
        public static int FindDisplayDollars(ReadOnlySpan<char> text, int start)
        {
            for (int i = start; i + 1 < text.Length; i++)
            {
                if (text[i] == '\\') i++;
                else if (text[i] == '$' && text[i + 1] == '$') return i;
            }
            return -1;
        }

        /// <summary>
        /// The index of the first <c>\</c> followed by <paramref name="close"/>, skipping other
        /// escaped characters, or -1.
        /// </summary>
        public static int FindEscapedClose(ReadOnlySpan<char> text, int start, char close)
        {
            for (int i = start; i + 1 < text.Length; i++)
            {
                if (text[i] == '\\')
                {
                    if (text[i + 1] == close) return i;
                    i++;
                }
            }
            return -1;
        }

        /// <summary>
        /// The index of the <c>\end{<paramref name="environment"/>}</c> matching a
        /// <c>\begin{<paramref name="environment"/>}</c> that ends just before
        /// <paramref name="start"/>, skipping any nested one, or -1.
        /// </summary>
        public static int FindEnvironmentEnd(ReadOnlySpan<char> text, int start, ReadOnlySpan<char> environment)
        {
            int depth = 0;
            for (int i = start; i < text.Length; i++)
            {
                if (text[i] != '\\') continue;
                // Only environments of the same name change depth; others nested inside are passed
                // over.
                if (IsCommand(text, i, "begin", out int afterBegin))
                {
                    if (TryReadGroup(text, afterBegin, out int eS, out int eE, out _)
                        && text.Slice(eS, eE - eS).SequenceEqual(environment))
                        depth++;
                }
                else if (IsCommand(text, i, "end", out int afterEnd)
                    && TryReadGroup(text, afterEnd, out int xS, out int xE, out _)
                    && text.Slice(xS, xE - xS).SequenceEqual(environment))
                {
                    if (depth == 0) return i;
                    depth--;
                }
                // Steps over the character after the backslash, so in a \\ pair the second
                // backslash never starts a command.
                i++;
            }
            return -1;
        }

        /// <summary>
        /// The index just past a <c>\\</c>/<c>\newline</c> at <paramref name="afterCommand"/>:
        /// the star, then an optional <c>[skip]</c> added after the line, whose span is returned.
        /// </summary>
        public static int LineBreakEnd(ReadOnlySpan<char> text, int afterCommand,
            out int lengthStart, out int lengthEnd)
        {
            lengthStart = lengthEnd = afterCommand;
            int at = afterCommand;
            int end = SkipLineEnd(text, at);
            // The star may follow after blanks and one line break, and so may the [skip]. The
            // skip's span stays empty when there is none, and also when it is written [].
            if (end < text.Length && text[end] == '*') { at = end + 1; end = SkipLineEnd(text, at); }
            if (TryReadOptional(text, end, out int s, out int e, out int afterLength))
            {
                lengthStart = s;
                lengthEnd = e;
                at = afterLength;
            }
            // The result is also past the blanks and one line break after the command.
            return SkipLineEnd(text, at);
        }

        /// <summary>
        /// <paramref name="i"/> advanced past blanks on this line and at most one line break,
        /// and past the blanks that begin the next line when a break was there.
        /// </summary>
        public static int SkipLineEnd(ReadOnlySpan<char> text, int i)
        {
            i = SkipSpaces(text, i);
            int between = i;
            // \r, \n and \r\n each count as one break. The next line's blanks are skipped only
            // when a break was crossed, so two breaks in a row stop at the second and a blank line
            // is never crossed.
            if (i < text.Length && text[i] == '\r') i++;
            if (i < text.Length && text[i] == '\n') i++;
            return i > between ? SkipSpaces(text, i) : i;
        }

        /// <summary>
        /// <paramref name="i"/> advanced past blanks and one line break.
        /// </summary>
        public static int AfterLineEnd(ReadOnlySpan<char> text, int i)
        {
            i = SkipSpaces(text, i);
            if (i < text.Length && text[i] == '\r') i++;
            if (i < text.Length && text[i] == '\n') i++;
            // Unlike SkipLineEnd, the next line's leading blanks are left in place.
            return i;
        }

        /// <summary>
        /// What follows a block: a <c>\\</c> right after it is consumed unless it carries a
        /// <c>[skip]</c>, which is left for the caller to read; otherwise the blanks and the
        /// line end.
        /// </summary>
        public static int AfterBlock(ReadOnlySpan<char> text, int i)
        {
            int start = SkipSpaces(text, i);
            if (start + 1 < text.Length && text[start] == '\\' && text[start + 1] == '\\')
            {
                int breakEnd = LineBreakEnd(text, start + 2, out int lengthStart, out int lengthEnd);
                return lengthEnd > lengthStart ? start : breakEnd;
            }
            return AfterLineEnd(text, start);
        }

        /// <summary>
        /// What follows a display: a <c>\\</c> right after it is left in place; otherwise the
        /// blanks and the line end are skipped.
        /// </summary>
        public static int AfterDisplay(ReadOnlySpan<char> text, int i)
        {
            int start = SkipSpaces(text, i);
            if (start + 1 < text.Length && text[start] == '\\' && text[start + 1] == '\\')
                return start;
            return AfterLineEnd(text, start);
        }

        /// <summary>
        /// Whether the text before <paramref name="index"/>, past blanks and one line break,
        /// ends with the <c>\end{...}</c> of a block environment that is not display math.
        /// </summary>
        public static bool FollowsBlockEnd(ReadOnlySpan<char> text, int index)
        {
            int end = index;
            while (end > 0 && (text[end - 1] == ' ' || text[end - 1] == '\t')) end--;
            // Only one line break is crossed: \n, \r, or \r\n, which these two checks take in
            // reverse order.
            if (end > 0 && text[end - 1] == '\n') end--;
            if (end > 0 && text[end - 1] == '\r') end--;
            while (end > 0 && (text[end - 1] == ' ' || text[end - 1] == '\t')) end--;
            if (end < 2 || text[end - 1] != '}') return false;
            int open = end - 2;
            while (open >= 0 && text[open] != '{' && text[open] != '}') open--;
            // open < 4 keeps the four-character \end slice inside the text.
            if (open < 4 || text[open] != '{' || !text.Slice(open - 4, 4).SequenceEqual("\\end".AsSpan()))
                return false;
            var environment = text.Slice(open + 1, end - 2 - open);
            return IsBlockEnvironment(environment) && !IsDisplayMathEnvironment(environment);
        }

        /// <summary>
        /// <paramref name="i"/> advanced past blanks and line breaks.
        /// </summary>
        public static int SkipBlank(ReadOnlySpan<char> text, int i)
        {
            while (i < text.Length
                && (text[i] == ' ' || text[i] == '\t' || text[i] == '\n' || text[i] == '\r')) i++;
            return i;
        }

        /// <summary>
        /// <paramref name="end"/> moved back over trailing blanks and line breaks, down to
        /// <paramref name="floor"/>.
        /// </summary>
        public static int TrimBlankEnd(ReadOnlySpan<char> text, int floor, int end)
        {
            while (end > floor
                && (text[end - 1] == ' ' || text[end - 1] == '\t'
                    || text[end - 1] == '\n' || text[end - 1] == '\r')) end--;
            return end;
        }

        /// <summary>
        /// <paramref name="index"/> moved back over the blanks before it on its line, down to
        /// <paramref name="floor"/>.
        /// </summary>
        public static int IndentStart(ReadOnlySpan<char> text, int floor, int index)
        {
            while (index > floor && (text[index - 1] == ' ' || text[index - 1] == '\t')) index--;
            return index;
        }

        /// <summary>
        /// The extent a command is asked about a line of its own from - the start of its own
        /// line, past its blanks, to <c>\n</c> past its own - or, sharing one, from its start
        /// to where its argument left off.
        /// </summary>
        public static void CommandExtent(ReadOnlySpan<char> text,
            int start, int end, out int from, out int to)
        {
            int lineStart = IndentStart(text, 0, start);
            int lineEnd = SkipSpaces(text, end);
            // The command stands alone when only blanks lie between it and the start of its line,
            // and between its end and the line break or text end. Then the whole line is taken,
            // indent and line break included: for an indented \label{x} followed by a newline,
            // from is the line's start and to is past the newline. Otherwise only the blanks after
            // the argument go with it.
            if ((lineStart == 0 || text[lineStart - 1] == '\n' || text[lineStart - 1] == '\r')
                && (lineEnd >= text.Length || text[lineEnd] == '\n' || text[lineEnd] == '\r'))
            {
                from = lineStart;
                to = AfterLineEnd(text, lineEnd);
            }
            else
            {
                from = start;
                to = lineEnd;
            }
        }

        /// <summary>
        /// A line break, or PARAGRAPH SEPARATOR (U+2029).
        /// </summary>
        static bool IsParagraphSeparator(char c)
        {
            return c == '\n' || c == '\r' || c == '\u2029';
        }
    }
}

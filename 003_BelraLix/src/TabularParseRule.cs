using System;
using System.Collections.Generic;
using System.Globalization;
using BelraLix;
using UnityEngine;

namespace BelraLix
{
	/// <summary>
	/// Parses LaTeX <c>tabular</c> tables for <see cref="TableModifier"/> - and, through the
	/// <c>table</c> float, their captions.
	/// </summary>
	[Serializable]
	[TypeGroup("LaTeX", 0)]
	[TypeDescription("Parses LaTeX tabular tables, their table floats and captions for TableModifier.")]
	public sealed partial class TabularParseRule : ParseRule
	{
		/// <summary>Text put before every caption; {0} stands for the table number.</summary>
		[StateProperty("NotifyChanged")]
		[Tooltip("Text put before every caption; {0} stands for the table number. Empty shows the caption text alone.")]
		[SerializeField] string captionFormat = "Table {0}: ";

		/// <summary>
		/// Cells, rows and blocks are separated with the Unicode paragraph separator, so each cell
		/// is its own paragraph for the table modifier.
		/// </summary>
		const string ParagraphBreak = "\u2029";
		/// <summary>
		/// The Unicode line separator breaks a line inside a cell without starting a new cell.
		/// </summary>
		const string LineBreak = "\u2028";

		/// <summary>Closers waiting for their offset, in reverse source order.</summary>
		PooledBuffer<PendingClose> closes;

		/// <summary>Open tables, innermost last.</summary>
		readonly List<TableBuilder> tables = new List<TableBuilder>();

		/// <summary>Open scope environments; innermost last.</summary>
		readonly List<Scope> scopes = new List<Scope>();

		/// <summary>Rows of side-by-side minipages; innermost last.</summary>
		readonly List<BoxRow> boxes = new List<BoxRow>();

		/// <summary>\arraystretch and \tabcolsep settings with the source range they apply to.</summary>
		PooledBuffer<TableSetting> settings;

		/// <summary>A caption that has not closed yet.</summary>
		OpenCaption caption;

		/// <summary>End of the last paragraph break this rule put out.</summary>
		int lastBreakEnd;

		/// <summary>A \centering given outside any scope environment.</summary>
		bool centering;

		/// <summary>
		/// Counts numbered captions across the whole text; only Reset sets it back to zero.
		/// </summary>
		int tableNumber;
		/// <summary>
		/// Gives every emitted table or box row its order; tables nested in a cell finish, and so
		/// are numbered, before the table around them.
		/// </summary>
		int tablesEmitted;

		public override int Priority { get { return 30; } }
		public override string SourceToken { get { return "tabular"; } }

		/// <summary>
		/// Each character here has its own case in TryMatch: commands, cell ends, comments, groups
		/// and line ends.
		/// </summary>
		public override string MarkupTriggers { get { return "\\&%{}\n\r"; } }
		public override string TypingTriggers { get { return "\\&%{}\n\r"; } }

		/// <summary>
		/// Clears all parse state between passes. The serialized caption format is kept.
		/// </summary>
		public override void Reset()
		{
			tables.Clear();
			scopes.Clear();
			PooledBuffer.Clear(ref closes);
			PooledBuffer.Clear(ref settings);
			boxes.Clear();
			caption = new OpenCaption();
			lastBreakEnd = 0;
			centering = false;
			tableNumber = 0;
			tablesEmitted = 0;
		}

		/// <summary>
		/// Each of these returns null when nothing of its kind is open.
		/// </summary>
		TableBuilder CurrentTable { get { return tables.Count > 0 ? tables[tables.Count - 1] : null; } }
		Scope CurrentScope { get { return scopes.Count > 0 ? scopes[scopes.Count - 1] : null; } }
		BoxRow CurrentBox { get { return boxes.Count > 0 ? boxes[boxes.Count - 1] : null; } }

		/// <summary>True while cells are being read, or a caption body is open.</summary>
		bool InLatexText { get { return tables.Count > 0 || caption.open; } }

		/// <summary>Groups currently open inside the table being read.</summary>
		int GroupDepth { get { return closes.count - (CurrentTable != null ? CurrentTable.closeBase : 0); } }

		/// <summary>
		/// Returns the index past what was hidden, or index itself when nothing here matched. Only
		/// '}' closers and commands are read outside a cell or caption.
		/// </summary>
		public override int TryMatch(ReadOnlySpan<char> text, int index, PooledList<ParsedRange> results)
		{
			// Closers the scan has passed would otherwise sit on top of the stack and hide the
			// closer that belongs to this '}'.
			DropPassedCloses(index);
			char c = text[index];
			// This runs before the InLatexText check, so a group this rule opened outside a table,
			// such as the content of \resizebox, still has its brace hidden.
			if (c == '}' && closes.count > 0 && closes[closes.count - 1].position == index)
				return CloseGroup(text, index, results);

			if (c == '\\')
				return MatchCommand(text, index, results);

			if (!InLatexText)
				return index;

			switch (c)
			{
				case '&':
					// Inside a group, such as \multicolumn content, '&' is plain text and does not
					// end the cell.
					if (tables.Count == 0 || GroupDepth != 0)
						return index;
					return EndCell(text, index, results);

				case '%':
					return Comment(text, index, results);

				case '\n':
				case '\r':
					return Newline(text, index, results);

				case '{':
					// A nested group; its closer is matched by position.
					int close = LatexSyntax.FindClosingBrace(text, index + 1);
					// An unbalanced '{' is still hidden, but no closer is pushed and no '}' is
					// waited for.
					if (close >= 0)
						PooledBuffer.Add(ref closes, new PendingClose(close, CloseKind.Group));
					results.Add(ParsedRange.Markup(index, index + 1, string.Empty));
					return index + 1;

				case '}':
					// A stray closer is dropped.
					results.Add(ParsedRange.Markup(index, index + 1, string.Empty));
					return index + 1;
			}

			return index;
		}

		public override void Finalize(ReadOnlySpan<char> text, PooledList<ParsedRange> results)
		{
			// A caption still open at the end has no closer to find.
			caption = new OpenCaption();

			while (tables.Count > 0)
			{
				TableBuilder table = CurrentTable;
				Warn(table, "\\begin{" + table.environment + "} without \\end{" + table.environment + "}");
				// A row that has text or a pending span at the end of the text is finished there,
				// so its last cell is kept.
				if (table.HasOpenRow(text, text.Length))
				{
					FinishCell(table, text, text.Length);
					table.FinishRow(new LatexLength());
				}

				tables.RemoveAt(tables.Count - 1);
				// Only the ranges this table adds are flagged as unclosed.
				int first = results.Count;
				EmitTable(table, results);
				for (int i = first; i < results.Count; i++)
					results[i].unclosed = true;
			}

			// Box rows left open at the end.
			for (int i = boxes.Count - 1; i >= 0; i--)
				if (boxes[i].cells.count > 0)
					EmitBoxRow(boxes[i], results);

			// Boxes, scopes and closers have no output at this point and are dropped.
			boxes.Clear();
			scopes.Clear();
			PooledBuffer.Clear(ref closes);
		}

		/// <summary>Forgets closers the position stream has passed.</summary>
		void DropPassedCloses(int index)
		{
			// A caption whose closing brace was passed without being matched ends here too, so
			// caption.open never outlives its body.
			while (closes.count > 0 && closes[closes.count - 1].position < index)
			{
				if (closes[closes.count - 1].kind == CloseKind.Caption)
					caption = new OpenCaption();
				PooledBuffer.RemoveAt(ref closes, closes.count - 1);
			}
		}

		int CloseGroup(ReadOnlySpan<char> text, int index, PooledList<ParsedRange> results)
		{
			// Only Caption closers do more than hide the brace.
			CloseKind kind = closes[closes.count - 1].kind;
			PooledBuffer.RemoveAt(ref closes, closes.count - 1);
			if (kind == CloseKind.Caption)
				return CloseCaption(text, index, results);
			results.Add(ParsedRange.Markup(index, index + 1, string.Empty));
			return index + 1;
		}

		// ---- commands -----------------------------------------------------------------

		int MatchCommand(ReadOnlySpan<char> text, int index, PooledList<ParsedRange> results)
		{
			// A backslash at the very end of the text is left to other rules.
			if (index + 1 >= text.Length)
				return index;

			// Escaped table punctuation inside a cell or caption is text, not structure.
			if (InLatexText)
			{
				char escaped = text[index + 1];
				if (escaped == '&' || escaped == '%' || escaped == '{' || escaped == '}')
				{
					results.Add(ParsedRange.Markup(index, index + 2, LatexSyntax.EscapedText(escaped)));
					return index + 2;
				}
			}

			TableBuilder table = CurrentTable;
			// Inside a group '\\' only breaks the line; at cell level it ends the row.
			if (table != null && text[index + 1] == '\\')
				return GroupDepth > 0 ? SoftBreak(index, index + 2, results) : EndRow(text, index, index + 2, true, false, results);

			ReadOnlySpan<char> name = LatexSyntax.CommandName(text, index);
			if (name.IsEmpty)
				return index;
			int afterName = index + 1 + name.Length;

			// Table commands are not read in a caption body; only '\\' above is.
			if (table != null && !caption.open)
			{
				int handled = MatchTableCommand(table, name, text, index, afterName, results);
				if (handled > index)
					return handled;
			}

			if (caption.open)
				return index; // Commands inside a caption are left to other rules.

			// \begin and \end are read in tables and scopes alike; MatchBegin and MatchEnd sort
			// out which environment applies.
			if (name.SequenceEqual("begin"))
				return MatchBegin(text, index, afterName, results);

			if (name.SequenceEqual("end"))
				return MatchEnd(text, index, afterName, results);

			// Inside a table, commands not read above are left to other rules.
			if (table != null)
				return index;

			// A caption in a table float, outside the tabular itself.
			if (name.SequenceEqual("caption") && scopes.Count > 0)
				return MatchCaption(text, index, afterName, results);

			// \renewcommand{\arraystretch}{..} and \setlength{\tabcolsep}{..} set the look of
			// the tables that follow within their group.
			if (name.SequenceEqual("renewcommand") || name.SequenceEqual("setlength"))
			{
				int handled = MatchTableSetting(text, index, afterName, results);
				if (handled > index)
					return handled;
			}

			// A loose \centering stays in force for all later tables until Reset.
			if (name.SequenceEqual("centering"))
			{
				if (scopes.Count > 0)
					CurrentScope.placement = HorizontalAlignment.Center;
				else
					centering = true;
				return ConsumeCommandLine(text, index, afterName, results);
			}

			// Spacing and wrapper commands are only hidden inside a scope; elsewhere they belong
			// to other rules.
			if (scopes.Count > 0)
				return MatchScopeNoise(name, text, index, afterName, results);

			return index;
		}

		/// <summary>Commands that only exist while a table is being read.</summary>
		int MatchTableCommand(TableBuilder table, ReadOnlySpan<char> name, ReadOnlySpan<char> text,
			int index, int afterName, PooledList<ParsedRange> results)
		{
			// Inside a group a row end is only a line break.
			if (name.SequenceEqual("tabularnewline"))
				return GroupDepth > 0
					? SoftBreak(index, afterName, results)
					: EndRow(text, index, afterName, true, false, results);
			// Unlike '\\', \newline never ends a row, even at cell level.
			if (name.SequenceEqual("newline"))
				return SoftBreak(index, afterName, results);
			// \kill takes no [space] option; its row is dropped and its text hidden.
			if (name.SequenceEqual("kill"))
				return EndRow(text, index, afterName, false, true, results);
			if (name.SequenceEqual("multicolumn"))
				return MatchMulticolumn(table, text, index, afterName, results);
			if (name.SequenceEqual("multirow"))
				return MatchMultirow(table, text, index, afterName, results);
			if (name.SequenceEqual("makecell"))
				return MatchMakecell(table, text, index, afterName, results);
			if (name.SequenceEqual("caption"))
				return MatchCaption(text, index, afterName, results);

			HorizontalAlignment? alignment =
				name.SequenceEqual("centering") ? HorizontalAlignment.Center :
				name.SequenceEqual("raggedleft") ? HorizontalAlignment.End :
				name.SequenceEqual("raggedright") ? HorizontalAlignment.Start : (HorizontalAlignment?)null;
			if (alignment.HasValue || name.SequenceEqual("arraybackslash"))
			{
				// An alignment command in a cell sets that cell's alignment.
				if (alignment.HasValue)
					table.pending.align = alignment;
				// Spaces after a control word are eaten, as TeX does.
				int skip = LatexSyntax.SkipSpaces(text, afterName);
				results.Add(ParsedRange.Markup(index, skip, string.Empty));
				return skip;
			}

			// A cell's colour and a label draw nothing.
			if (name.SequenceEqual("cellcolor") || name.SequenceEqual("label"))
			{
				int at = afterName;
				int junk; int optionValue; int optionSkip;
				// A bracketed argument before the group is skipped with it.
				if (LatexSyntax.TryReadOptional(text, at, out optionValue, out junk, out optionSkip))
					at = optionSkip;
				int junkStart;
				// Without a group the command is left to other rules.
				if (!LatexSyntax.TryReadGroup(text, at, out junkStart, out junk, out int after))
					return index;
				int skip = LatexSyntax.SkipSpaces(text, after);
				results.Add(ParsedRange.Markup(index, skip, string.Empty));
				return skip;
			}

			// ReadRule returns index when the name is not one it knows.
			int ruleEnd = ReadRule(table, name, text, index, results);
			if (ruleEnd <= index)
				return index;
			int end = LatexSyntax.SkipSpaces(text, ruleEnd);
			results.Add(ParsedRange.Markup(index, end, string.Empty));
			return end;
		}

		/// <summary>The space \addlinespace adds when given no width, in ems.</summary>
		const float DefaultAddSpace = 0.5f;

		/// <summary>Width of a word space between side-by-side boxes, in ems.</summary>
		const float InterwordSpace = 0.333f;

		/// <summary>booktabs' \heavyrulewidth, \lightrulewidth and \cmidrulewidth in ems.</summary>
		const float HeavyRuleWidth = 0.08f;
		const float LightRuleWidth = 0.05f;
		const float CmidRuleWidth = 0.03f;

		/// <summary>booktabs' \aboverulesep and \belowrulesep in ems.</summary>
		const float AboveRuleSep = 0.172f;
		const float BelowRuleSep = 0.2795f;

		/// <summary>booktabs' \cmidrulekern in ems.</summary>
		const float CmidRuleKern = 0.5f;

		/// <summary>\doublerulesep - the gap between two rules drawn at the same row.</summary>
		const float DoubleRuleSep = 0.2f;

		/// <summary>
		/// Reads one rule command - \hline, \hdashline, \hhline, \cline, \cdashline, the booktabs
		/// rules, \addlinespace and \specialrule - a longtable section end, or a colour or
		/// \noalign command that draws nothing. Returns where the command ends, past its
		/// arguments; <paramref name="index"/> where it is not one.
		/// </summary>
		static int ReadRule(TableBuilder table, ReadOnlySpan<char> name, ReadOnlySpan<char> text,
			int index, PooledList<ParsedRange> results)
		{
			int at = index + 1 + name.Length;
			// A rule belongs to the row it sits above: after two finished rows it gets row 2 and
			// is drawn between the second and third rows.
			int row = table.rows.count;

			if (name.SequenceEqual("hline") || name.SequenceEqual("hdashline"))
			{
				// A second \hline at the same row gets DoubleRuleSep above it, which makes
				// \hline\hline a double rule.
				bool doubled = table.LastRuleAt(row);
				table.AddFullRule(row, float.NaN,
					doubled ? DoubleRuleSep : 0f, 0f, !name.SequenceEqual("hline"));
				// Any bracketed argument after the command is skipped.
				if (!LatexSyntax.TryReadOptional(text, at, out int junkStart, out int junk, out int after))
					return at;
				return after;
			}

			// \hhline draws a full rule, doubled where its pattern holds a '='.
			if (name.SequenceEqual("hhline"))
			{
				if (!LatexSyntax.TryReadGroup(text, at, out int arg, out int argEnd, out int after))
					return index;
				// For example {|=|=|} adds two rules; the second gets DoubleRuleSep because the
				// first now sits at this row.
				bool doubled = text.Slice(arg, argEnd - arg).IndexOf('=') >= 0;
				int lines = doubled ? 2 : 1;
				for (int line = 0; line < lines; line++)
					table.AddFullRule(row, float.NaN, table.LastRuleAt(row) ? DoubleRuleSep : 0f, 0f);
				return after;
			}

			if (name.SequenceEqual("cline") || name.SequenceEqual("cdashline"))
			{
				if (!LatexSyntax.TryReadGroup(text, at, out int range, out int rangeEnd, out int after))
					return index;
				// An unreadable column range drops the rule, but the command and its argument are
				// still hidden.
				if (TryReadColumnRange(text.Slice(range, rangeEnd - range), out int from, out int to))
					table.AddRule(new TableHorizontalRule { row = row, firstColumn = from, lastColumn = to,
						thickness = float.NaN, dashed = !name.SequenceEqual("cline") });
				if (!LatexSyntax.TryReadOptional(text, after, out int junk, out int junkEnd, out int next))
					return after;
				return next; // \cdashline's dash pattern is skipped.
			}

			bool toprule = name.SequenceEqual("toprule"), bottomrule = name.SequenceEqual("bottomrule");
			if (toprule || bottomrule || name.SequenceEqual("midrule"))
			{
				// booktabs takes an optional [width]; \toprule has no space above it and
				// \bottomrule none below.
				float width = toprule || bottomrule ? HeavyRuleWidth : LightRuleWidth;
				// Only em widths are taken; any other unit keeps the default, though the bracket
				// is still skipped.
				ReadEmOption(text, ref at, ref width);
				table.AddFullRule(row, width, toprule ? 0f : AboveRuleSep, bottomrule ? 0f : BelowRuleSep);
				return at;
			}

			if (name.SequenceEqual("cmidrule"))
			{
				// \cmidrule[width](trim){first-last}.
				float width = CmidRuleWidth;
				ReadEmOption(text, ref at, ref width);
				float trimStart = 0f, trimEnd = 0f; // In ems; (l) and (r) trim the matching end.
				at = LatexSyntax.SkipSpaces(text, at);
				if (at < text.Length && text[at] == '(')
				{
					// With no ')' the cursor stays on '(' and the group read below fails, so the
					// command is left to other rules.
					int end = text.Slice(at).IndexOf(')');
					if (end > 0)
					{
						ReadOnlySpan<char> trim = text.Slice(at + 1, end - 1);
						if (trim.IndexOf('l') >= 0) trimStart = 0.5f;
						if (trim.IndexOf('r') >= 0) trimEnd = 0.5f;
						at += end + 1;
					}
				}
				if (!LatexSyntax.TryReadGroup(text, at, out int range, out int rangeEnd, out int after))
					return index;
				// A \cmidrule beside another partial rule at the same row shares its spacing.
				if (TryReadColumnRange(text.Slice(range, rangeEnd - range), out int first, out int last))
				{
					// Partial rules after the first at the same row take no space of their own, so
					// several \cmidrule commands share one line.
					bool lowered = table.LastRuleIsPartialAt(row);
					table.AddRule(new TableHorizontalRule { row = row, firstColumn = first, lastColumn = last,
						thickness = width, trimStart = trimStart, trimEnd = trimEnd,
						spaceAbove = lowered ? 0f : AboveRuleSep, spaceBelow = lowered ? 0f : BelowRuleSep, takesSpace = !lowered });
				}
				return after;
			}

			if (name.SequenceEqual("addlinespace"))
			{
				float space = DefaultAddSpace;
				ReadEmOption(text, ref at, ref space);
				// \addlinespace is a rule of zero thickness that only adds space above the next
				// row.
				table.AddFullRule(row, 0f, space, 0f);
				return at;
			}

			if (name.SequenceEqual("specialrule"))
			{
				float thickness = 0f, above = 0f, below = 0f;
				for (int i = 0; i < 3; i++)
				{
					if (!LatexSyntax.TryReadGroup(text, at, out int start, out int end, out int after))
						return index;
					float value = LatexSyntax.TryParseLength(text.Slice(start, end - start), out LatexLength length)
						&& length.unit == LatexLengthUnit.Em ? length.value : 0f;
					if (i == 0) thickness = value; else if (i == 1) above = value; else below = value;
					at = after;
				}
				table.AddFullRule(row, thickness, above, below);
				return at;
			}

			// Consumed; nothing is drawn for it.
			if (name.SequenceEqual("morecmidrules"))
				return at;

			// The longtable heads and feet: a marker closes the section it ends.
			LongtableSection section = name.SequenceEqual("endfirsthead") ? LongtableSection.FirstHead
				: name.SequenceEqual("endhead") ? LongtableSection.Head
				: name.SequenceEqual("endfoot") ? LongtableSection.Foot
				: name.SequenceEqual("endlastfoot") ? LongtableSection.LastFoot : LongtableSection.None;
			if (section != LongtableSection.None)
			{
				// EndSection may hide the whole section, text and all.
				table.EndSection(section, at, results);
				return at;
			}

			// Row and rule colours are skipped with their arguments.
			if (name.SequenceEqual("rowcolor") || name.SequenceEqual("arrayrulecolor"))
			{
				if (LatexSyntax.TryReadOptional(text, at, out int junk, out int junkEnd, out int after))
					at = after;
				if (!LatexSyntax.TryReadGroup(text, at, out junk, out junkEnd, out after))
					return index;
				at = after;
				// Up to two bracketed arguments after the colour are skipped.
				if (LatexSyntax.TryReadOptional(text, at, out junk, out junkEnd, out after))
					at = after;
				if (LatexSyntax.TryReadOptional(text, at, out junk, out junkEnd, out after))
					at = after;
				return at;
			}

			// \noalign material and labels between rows draw nothing.
			if (name.SequenceEqual("noalign") || name.SequenceEqual("label"))
			{
				if (!LatexSyntax.TryReadGroup(text, at, out int junk, out int junkEnd, out int after))
					return index;
				return after;
			}

			return index;
		}

		/// <summary>
		/// Reads a booktabs bracketed width - <c>[1pt]</c>, in ems - into <paramref name="value"/>,
		/// moving the cursor past it when there is one.
		/// </summary>
		static void ReadEmOption(ReadOnlySpan<char> text, ref int at, ref float value)
		{
			// The bracket is consumed whether or not its value is taken.
			if (!LatexSyntax.TryReadOptional(text, at, out int start, out int end, out int after))
				return;
			if (LatexSyntax.TryParseLength(text.Slice(start, end - start), out LatexLength width) && width.unit == LatexLengthUnit.Em)
				value = width.value;
			at = after;
		}

		static bool TryReadColumnRange(ReadOnlySpan<char> range, out int first, out int last)
		{
			// Columns come back zero-based: "2-4" and "4-2" both give 1 to 3, "3" gives 2 to 2,
			// and "0" is raised to 0. Text that does not parse as an int returns false.
			first = last = 0;
			int dash = range.IndexOf('-');
			if (dash < 0)
			{
				if (!int.TryParse(range.Trim().ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int single))
					return false;
				first = last = single - 1;
			}
			else
			{
				// A descending range reads the same columns.
				if (!int.TryParse(range.Slice(0, dash).Trim().ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int from)
					|| !int.TryParse(range.Slice(dash + 1).Trim().ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int to))
					return false;
				first = Math.Min(from, to) - 1;
				last = Math.Max(from, to) - 1;
			}
			// The clamps keep first at zero or above and last no smaller than first.
			first = Math.Max(0, first);
			last = Math.Max(first, last);
			return true;
		}

		static int Comment(ReadOnlySpan<char> text, int index, PooledList<ParsedRange> results)
		{
			int end = index;
			while (end < text.Length && text[end] != '\n' && text[end] != '\r')
				end++;
			// The comment swallows its line end and the next line's leading spaces, so the two
			// lines join with no space between them, as in TeX.
			end = LatexSyntax.SkipSpaces(text, LatexSyntax.AfterLineEnd(text, end));
			results.Add(ParsedRange.Markup(index, end, string.Empty));
			return end;
		}

		int Newline(ReadOnlySpan<char> text, int index, PooledList<ParsedRange> results)
		{
			int end = index;
			int lines = 0;
			while (end < text.Length)
			{
				char c = text[end];
				if (c == '\r')
				{
					end++;
					// "\r\n" counts as a single line end.
					if (end < text.Length && text[end] == '\n')
						end++;
					lines++;
					continue;
				}
				if (c == '\n')
				{
					end++;
					lines++;
					continue;
				}
				if (c != ' ' && c != '\t')
					break;
				end++;
			}

			// Whitespace before a cell, row, group or table boundary is hidden and puts out
			// nothing.
			if (IsBoundaryAt(text, end))
				results.Add(ParsedRange.Markup(index, end, string.Empty));
			else if (lines > 1 || StartsTable(text, end))
			{
				// A blank line or a table opening ends a paragraph, as LaTeX reads it.
				results.Add(ParsedRange.Markup(index, end, ParagraphBreak));
				// Recorded so that NeedsBreakBefore does not add a second break at this place.
				lastBreakEnd = end;
			}
			else
				results.Add(ParsedRange.Markup(index, end, " "));

			return end;
		}

		/// <summary>True where the text at <paramref name="i"/> ends a group, cell, row or table, so whitespace before it is dropped.</summary>
		bool IsBoundaryAt(ReadOnlySpan<char> text, int i)
		{
			if (i >= text.Length)
				return true;
			char c = text[i];
			// A '}' is a boundary only when it is the closer this rule is waiting for.
			if (c == '}')
				return closes.count > 0 && closes[closes.count - 1].position == i;
			// Outside a table, or in a caption, only the end of the text and awaited closers are
			// boundaries.
			if (CurrentTable == null || caption.open)
				return false;
			if (c == '&')
				return GroupDepth == 0;
			if (c != '\\')
				return false;
			if (i + 1 < text.Length && text[i + 1] == '\\')
				return true;
			ReadOnlySpan<char> name = LatexSyntax.CommandName(text, i);
			return name.SequenceEqual("tabularnewline") || name.SequenceEqual("kill")
				|| IsRuleCommand(name) || IsEnd(text, i, CurrentTable.environment, out int after);
		}

		static bool IsRuleCommand(ReadOnlySpan<char> name)
		{
			return name.SequenceEqual("hline") || name.SequenceEqual("cline") || name.SequenceEqual("toprule")
				|| name.SequenceEqual("midrule") || name.SequenceEqual("bottomrule") || name.SequenceEqual("cmidrule");
		}

		/// <summary>Whether text from <paramref name="i"/> opens a table environment.</summary>
		static bool StartsTable(ReadOnlySpan<char> text, int i)
		{
			// Tells Newline to break the paragraph before a table even when only a single line end
			// comes first.
			return LatexSyntax.IsCommand(text, i, "begin", out int after)
				&& LatexSyntax.TryReadGroup(text, after, out int nameStart, out int nameEnd, out _)
				&& LatexSyntax.IsTableEnvironment(text.Slice(nameStart, nameEnd - nameStart));
		}

		static int SoftBreak(int index, int end, PooledList<ParsedRange> results)
		{
			results.Add(ParsedRange.Markup(index, end, LineBreak));
			return end;
		}

		/// <summary>True when visible text follows <paramref name="i"/> before the next boundary.</summary>
		bool NextVisible(ReadOnlySpan<char> text, int i)
		{
			// Decides whether a paragraph break must follow a block; trailing blank space and
			// hidden commands do not count as text.
			for (; ; )
			{
				i = LatexSyntax.SkipWhitespace(text, i);
				if (i >= text.Length)
					return false;
				char c = text[i];
				if (IsBoundaryAt(text, i))
					return false;
				if (c == '\\')
				{
					if (i + 1 < text.Length && text[i + 1] == '\\')
					{
						i = LatexSyntax.LineBreakEnd(text, i + 2, out _, out _);
						continue;
					}
					ReadOnlySpan<char> name = LatexSyntax.CommandName(text, i);
					if (name.SequenceEqual("end"))
						return false;
					// Inside a table any command is taken as visible.
					if (tables.Count > 0)
						return true;
					// Commands that draw nothing are skipped.
					int skipped = LatexSyntax.SkipInvisible(text, i);
					// Scope spacing commands are skipped only while a scope is open.
					if (skipped < 0 && scopes.Count > 0)
						skipped = SkipScopeNoise(name, text, i + 1 + name.Length);
					if (skipped < 0)
						return true;
					i = skipped;
				}
				else if (tables.Count > 0 || c != '{' && c != '}')
					return true;
				else
					i++;
			}
		}

		static bool IsEnd(ReadOnlySpan<char> text, int i, string environment, out int after)
		{
			after = i;
			if (!LatexSyntax.IsCommand(text, i, "end", out int afterName)
				|| !LatexSyntax.TryReadGroup(text, afterName, out int start, out int end, out int next)
				|| !text.Slice(start, end - start).SequenceEqual(environment.AsSpan()))
				return false;
			after = next;
			return true;
		}

		/// <summary>True when <paramref name="index"/> is not at the start of a paragraph.</summary>
		bool NeedsBreakBefore(ReadOnlySpan<char> text, int index)
		{
			// This is only right while every step that ends a paragraph moves lastBreakEnd.
			return !LatexSyntax.AtParagraphStart(text, lastBreakEnd, index);
		}

		/// <summary>Start of the whitespace run that leads to <paramref name="index"/>.</summary>
		int IndentStart(ReadOnlySpan<char> text, int index)
		{
			// Used to hide the indentation before a block that already starts a paragraph.
			return LatexSyntax.IndentStart(text, lastBreakEnd, index);
		}

		static int TrimEnd(ReadOnlySpan<char> text, int start, int end)
		{
			return LatexSyntax.TrimBlankEnd(text, start, end);
		}

		static void Warn(TableBuilder table, string problem)
		{
			LatexSyntax.Warn(table.warnings, problem);
		}
	}
}

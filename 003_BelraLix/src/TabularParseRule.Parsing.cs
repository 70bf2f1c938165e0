/*
 * Turns LaTeX table environments, the scope environments around them, captions, spanning-cell
 * commands and side-by-side minipages into markup ranges and cell payloads, one command at a time
 * as the scanner reaches it. Begin handlers push a TableBuilder, Scope or BoxRow onto the rule's
 * stacks, and end handlers pop them. Closing braces are located ahead of time and queued in closes
 * as PendingClose entries, which later tell TryMatch what a given '}' ends. Inside a table,
 * EndCell, EndRow and FinishCell fill the builder with cell, row, rule and caption records tagged
 * with their longtable section; EmitTable then turns them through Build into one TableSpec that
 * all the table's cell ranges point to. Most handlers record in lastBreakEnd where their paragraph
 * break ends, which NeedsBreakBefore and IndentStart read to decide whether later markup starts a
 * paragraph.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace BelraLix
{
	public sealed partial class TabularParseRule
	{
		/// <summary>The most columns a row, or rows a \multirow, may span.</summary>
		const int MaxSpan = 1024;

		// ---- environments -------------------------------------------------------------

		int MatchBegin(ReadOnlySpan<char> text, int index, int afterName, PooledList<ParsedRange> results)
		{
			// Returning index unchanged tells the caller this rule did not match, so the text is
			// left to other rules; the handlers below use the same convention on unreadable input.
			if (!LatexSyntax.TryReadGroup(text, afterName, out int nameStart, out int nameEnd, out int afterEnvironment))
				return index;
			ReadOnlySpan<char> environment = text.Slice(nameStart, nameEnd - nameStart);
			if (LatexSyntax.IsTableEnvironment(environment))
				return BeginTable(text, index, environment.ToString(), afterEnvironment, results);
			if (environment.SequenceEqual("minipage"))
				return BeginBox(text, index, afterEnvironment, results);
			// Scope environments open only outside tables, so a center or flushleft written inside
			// a cell is not taken as a scope.
			if (tables.Count == 0 && IsScopeEnvironment(environment))
				return BeginScope(text, index, environment.ToString(), afterEnvironment, results);
			return index;
		}

		int MatchEnd(ReadOnlySpan<char> text, int index, int afterName, PooledList<ParsedRange> results)
		{
			if (!LatexSyntax.TryReadGroup(text, afterName, out int nameStart, out int nameEnd, out int afterEnvironment))
				return index;
			ReadOnlySpan<char> environment = text.Slice(nameStart, nameEnd - nameStart);

			// The box check comes first: an \end at the offset that BeginBox found for the open
			// minipage closes the box, even while a table is open.
			BoxRow box = CurrentBox;
			if (box != null && box.openStart >= 0 && box.openEnd == index)
				return EndBox(text, index, afterEnvironment, results);

			TableBuilder table = CurrentTable;
			// With a table open, an \end for any other environment is left alone, so scopes are
			// never closed from inside a cell.
			if (table != null)
				return environment.SequenceEqual(table.environment.AsSpan())
					? EndTable(text, index, afterEnvironment, results)
					: index;

			// Only the innermost scope can close; an \end whose name does not match it is ignored.
			if (scopes.Count == 0 || !environment.SequenceEqual(CurrentScope.name.AsSpan()))
				return index;
			return EndScope(text, index, afterEnvironment, results);
		}

		static bool IsScopeEnvironment(ReadOnlySpan<char> name)
		{
			return LatexSyntax.IsTableScopeEnvironment(name) || name.SequenceEqual("center")
				|| name.SequenceEqual("flushleft") || name.SequenceEqual("flushright");
		}

		int BeginTable(ReadOnlySpan<char> text, int index, string environment, int afterEnvironment, PooledList<ParsedRange> results)
		{
			if (!LatexSyntax.TryReadTableArguments(text, environment.AsSpan(), afterEnvironment,
				out ReadOnlySpan<char> width, out ReadOnlySpan<char> position, out ReadOnlySpan<char> columnSpec, out int bodyStart))
				return index;

			TableBuilder table = new TableBuilder(environment);
			// Every table environment except tabular and longtable has its width argument read; a
			// width that cannot be parsed leaves declaredWidth unset and records a warning.
			if (environment != "tabular" && environment != "longtable")
			{
				if (LatexSyntax.TryParseLength(width, out LatexLength declared))
					table.declaredWidth = declared;
				else
					Warn(table, "a table width it cannot read");
			}

			bool longtable = environment == "longtable";
			// A longtable is centred unless [l] or [r] says otherwise; other tables inherit from
			// the enclosing scopes or a loose \centering, which may give no placement at all.
			HorizontalAlignment? placement = longtable ? HorizontalAlignment.Center : CurrentPlacement();
			if (longtable)
			{
				// longtable's [l] and [r] place the table itself.
				if (position.SequenceEqual("l"))
					placement = HorizontalAlignment.Left;
				else if (position.SequenceEqual("r"))
					placement = HorizontalAlignment.Right;
			}
			else if (position.SequenceEqual("t"))
				table.verticalPosition = TableCellVerticalAlign.Top;
			else if (position.SequenceEqual("b"))
				table.verticalPosition = TableCellVerticalAlign.Bottom;

			LatexSyntax.ParseColumnSpec(columnSpec, table.columns, table.verticalRules, table.warnings);
			table.placement = placement;
			// SettingAt returns -1 when no setting covers this offset, so the stretch falls back
			// to 1 and cellPadding stays unset.
			int stretch = SettingAt(true, index);
			table.stretch = stretch >= 0 ? settings[stretch].stretch : 1f;
			int padding = SettingAt(false, index);
			if (padding >= 0)
				table.cellPadding = settings[padding].padding;
			// Recording the closer count here lets GroupDepth count only the groups opened inside
			// this table, and lets EndTable drop the closers this table leaves behind.
			table.closeBase = closes.count;
			table.scope = CurrentScope;
			if (longtable)
				table.FindSections(text, bodyStart);

			// When the table does not start a paragraph, the hidden markup gets a paragraph break;
			// when it does, the markup instead reaches back over the line's indentation.
			bool breakBefore = NeedsBreakBefore(text, index);
			int start = breakBefore ? index : IndentStart(text, index);
			tables.Add(table);
			// The first section starts at the body, so rules or markers read in the row prefix
			// below belong to it.
			table.StartSection(bodyStart);
			int rowStart = ReadRowPrefix(table, text, bodyStart, results);
			// The \begin, its arguments and any rules before the first cell are hidden as one
			// range.
			results.Add(ParsedRange.Markup(start, rowStart, breakBefore ? ParagraphBreak : string.Empty));
			table.StartRow(rowStart);
			lastBreakEnd = rowStart;
			return rowStart;
		}

		/// <summary>The placement the innermost scope, or a loose \centering, gives a new table.</summary>
		HorizontalAlignment? CurrentPlacement()
		{
			// The innermost scope that has a placement wins; a flushright inside a scope with no
			// placement gives Right.
			for (int i = scopes.Count - 1; i >= 0; i--)
				if (scopes[i].placement.HasValue)
					return scopes[i].placement;
			return centering ? HorizontalAlignment.Center : (HorizontalAlignment?)null;
		}

		int EndTable(ReadOnlySpan<char> text, int index, int afterEnvironment, PooledList<ParsedRange> results)
		{
			TableBuilder table = CurrentTable;
			// A last row with no closing \\ is still finished, with no extra space below it.
			if (table.HasOpenRow(text, index))
			{
				FinishCell(table, text, index);
				table.FinishRow(new LatexLength());
			}

			tables.RemoveAt(tables.Count - 1);
			// Closers opened inside the table that never matched a brace are dropped, so they
			// cannot outlive the table.
			if (closes.count > table.closeBase)
				PooledBuffer.RemoveRange(ref closes, table.closeBase, closes.count - table.closeBase);
			// A caption still open is forgotten, since its closer may just have been dropped.
			caption = new OpenCaption();

			// The table is already popped, so AfterBlock sees the count of the tables around it.
			int end = AfterBlock(text, afterEnvironment);
			bool visible = NextVisible(text, end);
			// The end markup becomes a paragraph break only when visible text follows; otherwise
			// it vanishes.
			results.Add(ParsedRange.Markup(index, end, visible ? ParagraphBreak : string.Empty));
			if (visible)
				lastBreakEnd = end;
			EmitTable(table, results);
			return end;
		}

		/// <summary>A nested table ends at its line; a top-level one takes the whole block.</summary>
		int AfterBlock(ReadOnlySpan<char> text, int afterEnvironment)
		{
			// A nested table consumes only the rest of its line; a top-level one consumes through
			// LatexSyntax.AfterBlock.
			return tables.Count > 0
				? LatexSyntax.AfterLineEnd(text, afterEnvironment)
				: LatexSyntax.AfterBlock(text, afterEnvironment);
		}

		void EmitTable(TableBuilder table, PooledList<ParsedRange> results)
		{
			TableSpec spec = table.Build();
			// Inner tables end, and so are emitted, before the tables around them; a tabular
			// nested in the first cell of another gets order 0 and the outer table 1.
			spec.order = tablesEmitted++;

			for (int i = 0; i < table.cells.count; i++)
			{
				CellMark cell = table.cells[i];
				cell.spec.table = spec;
				// Cell ranges carry no replacement text of their own, only the payload that points
				// at the shared TableSpec.
				results.Add(new ParsedRange(cell.start, cell.end, (string)null) { payload = cell.spec });
			}

			for (int i = 0; i < table.captions.count; i++)
				results.Add(CaptionRange(table.captions[i], spec));

			// Captions written in the float before the table belong to it.
			Scope scope = table.scope;
			// Captions closed earlier in the float wait in pendingCaptions; once lastTable is set,
			// CloseCaption attaches later captions to it directly.
			if (scope == null)
				return;
			scope.lastTable = spec;
			for (int i = 0; i < scope.pendingCaptions.count; i++)
				results.Add(CaptionRange(scope.pendingCaptions[i], spec));
			PooledBuffer.Clear(ref scope.pendingCaptions);
		}

		static ParsedRange CaptionRange(CaptionMark mark, TableSpec spec)
		{
			return new ParsedRange(mark.start, mark.end, (string)null)
			{
				payload = new TableCellSpec { table = spec, isCaption = true }
			};
		}

		int BeginScope(ReadOnlySpan<char> text, int index, string name, int afterEnvironment, PooledList<ParsedRange> results)
		{
			int at = afterEnvironment;
			// adjustbox needs its options group and fails to match without it; every other scope
			// environment may have one optional bracket argument, which is skipped.
			if (name == "adjustbox")
			{
				if (!LatexSyntax.TryReadGroup(text, at, out _, out _, out int afterOptions))
					return index;
				at = afterOptions;
			}
			else if (LatexSyntax.TryReadOptional(text, at, out _, out _, out int afterPlacement))
				at = afterPlacement;

			// Only center, flushleft and flushright give a placement; the rest keep null, so
			// CurrentPlacement looks further out.
			scopes.Add(new Scope
			{
				name = name,
				placement = name == "center" ? HorizontalAlignment.Center
					: name == "flushleft" ? HorizontalAlignment.Left
					: name == "flushright" ? HorizontalAlignment.Right : (HorizontalAlignment?)null,
			});

			bool breakBefore = NeedsBreakBefore(text, index);
			int start = breakBefore ? index : IndentStart(text, index);
			// The markup also swallows the whitespace after the arguments, so the scope's content
			// starts at its first visible character.
			int end = LatexSyntax.SkipWhitespace(text, at);
			results.Add(ParsedRange.Markup(start, end, breakBefore ? ParagraphBreak : string.Empty));
			lastBreakEnd = end;
			return end;
		}

		int EndScope(ReadOnlySpan<char> text, int index, int afterEnvironment, PooledList<ParsedRange> results)
		{
			scopes.RemoveAt(scopes.Count - 1);
			// A scope end always takes its whole block, unlike a nested table's end.
			int end = LatexSyntax.AfterBlock(text, afterEnvironment);
			bool visible = NextVisible(text, end);
			results.Add(ParsedRange.Markup(index, end, visible ? ParagraphBreak : string.Empty));
			if (visible)
				lastBreakEnd = end;
			return end;
		}

		/// <summary>Spacing, labels and box wrappers inside a scope, around the table.</summary>
		int MatchScopeNoise(ReadOnlySpan<char> name, ReadOnlySpan<char> text, int index, int afterName, PooledList<ParsedRange> results)
		{
			// A command that only spaces, labels or sizes is hidden; of the rest, only \resizebox
			// and \scalebox are read here, as wrappers.
			int end = SkipScopeNoise(name, text, afterName);
			if (end >= 0)
				return ConsumeCommandLine(text, index, end, results);
			if (!name.SequenceEqual("resizebox") && !name.SequenceEqual("scalebox"))
				return index;
			return OpenBoxWrapper(name, text, index, afterName, results);
		}

		/// <summary>End of a scope command that draws nothing; -1 where it is not one.</summary>
		static int SkipScopeNoise(ReadOnlySpan<char> name, ReadOnlySpan<char> text, int afterName)
		{
			// Size and skip names that LatexSyntax recognises, \par and \noindent end right after
			// their name; they take no arguments here.
			if (LatexSyntax.PercentOfSize(name) > 0f || LatexSyntax.EmOfSkip(name) > 0f
				|| name.SequenceEqual("par") || name.SequenceEqual("noindent"))
				return afterName;

			// Counts of brace groups to skip: \setlength{\tabcolsep}{4pt} takes two, \rowcolors
			// three; a star and one bracket option before them are also skipped.
			int groups = name.SequenceEqual("label") || name.SequenceEqual("vspace") || name.SequenceEqual("hspace") || name.SequenceEqual("arrayrulecolor") ? 1
				: name.SequenceEqual("setlength") ? 2
				: name.SequenceEqual("rowcolors") ? 3 : 0;
			if (groups == 0)
				return -1;

			int at = afterName;
			if (at < text.Length && text[at] == '*')
				at++;
			if (LatexSyntax.TryReadOptional(text, at, out _, out _, out int afterOption))
				at = afterOption;
			for (int i = 0; i < groups; i++)
			{
				// An argument that is missing makes the whole command not noise, so nothing is
				// hidden.
				if (!LatexSyntax.TryReadGroup(text, at, out _, out _, out int after))
					return -1;
				at = after;
			}
			return at;
		}

		/// <summary>\resizebox and \scalebox around a table: their content is read as a group.</summary>
		int OpenBoxWrapper(ReadOnlySpan<char> name, ReadOnlySpan<char> text, int index, int afterName, PooledList<ParsedRange> results)
		{
			int at = afterName;
			// \resizebox reads an optional star and two groups before its content; \scalebox reads
			// one group and an optional bracket.
			if (name.SequenceEqual("resizebox"))
			{
				if (at < text.Length && text[at] == '*')
					at++;
				if (!LatexSyntax.TryReadGroup(text, at, out _, out _, out int afterWidth)
					|| !LatexSyntax.TryReadGroup(text, afterWidth, out _, out _, out at))
					return index;
			}
			else
			{
				if (!LatexSyntax.TryReadGroup(text, at, out _, out _, out at))
					return index;
				if (LatexSyntax.TryReadOptional(text, at, out _, out _, out int afterOption))
					at = afterOption;
			}

			if (!LatexSyntax.TryReadGroup(text, at, out int contentStart, out int contentEnd, out _))
				return index;
			// The content is not skipped: it stays in the text, and only the wrapper and its
			// closing brace are hidden.
			return OpenGroup(text, index, contentStart, contentEnd, results);
		}

		int OpenGroup(ReadOnlySpan<char> text, int index, int contentStart, int contentEnd, PooledList<ParsedRange> results)
		{
			// The Group closer makes TryMatch hide the content's closing brace later, and counts
			// toward GroupDepth while the content is read.
			PooledBuffer.Add(ref closes, new PendingClose(contentEnd, CloseKind.Group));
			int start = LatexSyntax.SkipWhitespace(text, contentStart);
			results.Add(ParsedRange.Markup(index, start, string.Empty));
			return start;
		}

		/// <summary>Hides a command; alone on its line it takes the whole line with it.</summary>
		int ConsumeCommandLine(ReadOnlySpan<char> text, int index, int end, PooledList<ParsedRange> results)
		{
			int start = index;
			int lineEnd = LatexSyntax.SkipSpaces(text, end);
			// When the command begins its paragraph and only spaces follow to the end of the line,
			// the indentation, the command and the line end all go, and lastBreakEnd moves past
			// them; otherwise only the trailing spaces go.
			if (!NeedsBreakBefore(text, index)
				&& (lineEnd >= text.Length || text[lineEnd] == '\n' || text[lineEnd] == '\r'))
			{
				start = IndentStart(text, index);
				end = LatexSyntax.AfterLineEnd(text, lineEnd);
				lastBreakEnd = end;
			}
			else
				end = lineEnd;

			results.Add(ParsedRange.Markup(start, end, string.Empty));
			return end;
		}

		int MatchTableSetting(ReadOnlySpan<char> text, int index, int afterName, PooledList<ParsedRange> results)
		{
			if (!LatexSyntax.TryReadTableSetting(text, afterName, out bool isStretch, out int valueStart, out int valueEnd, out int end))
				return index;

			ReadOnlySpan<char> value = text.Slice(valueStart, valueEnd - valueStart).Trim();
			TableSetting setting = new TableSetting
			{
				isStretch = isStretch,
				start = index,
				end = LatexSyntax.ScopeEnd(text, end),
			};

			if (isStretch)
			{
				// A stretch that does not parse leaves the command unmatched; a negative one such
				// as -1 is clamped to 0.
				if (!float.TryParse(value.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out float stretch))
					return index;
				setting.stretch = Mathf.Max(0f, stretch);
			}
			else if (!LatexSyntax.TryParseLength(value, out setting.padding) || setting.padding.IsWidthFraction)
				return index;

			PooledBuffer.Add(ref settings, setting);
			return ConsumeCommandLine(text, index, end, results);
		}

		/// <summary>The latest setting of the kind that covers <paramref name="index"/>; -1 when there is none.</summary>
		int SettingAt(bool stretch, int index)
		{
			// The search runs backwards so the latest setting wins: with two \arraystretch
			// settings covering the offset, the later one is returned.
			for (int i = settings.count - 1; i >= 0; i--)
			{
				TableSetting setting = settings[i];
				if (setting.isStretch == stretch && setting.start <= index && index < setting.end)
					return i;
			}
			return -1;
		}

		// ---- captions -----------------------------------------------------------------

		int MatchCaption(ReadOnlySpan<char> text, int index, int afterName, PooledList<ParsedRange> results)
		{
			TableBuilder table = CurrentTable;
			int at = afterName;
			// The table is null only when this is reached from MatchCommand's float branch, which
			// requires an open scope, so CurrentScope is then non-null.
			bool starred = at < text.Length && text[at] == '*';
			if (starred)
				at++;
			if (LatexSyntax.TryReadOptional(text, at, out _, out _, out int afterShort))
				at = afterShort;
			if (!LatexSyntax.TryReadGroup(text, at, out int bodyStart, out int bodyEnd, out _))
				return index;

			// A starred caption gets no number and no prefix. Numbers are handed out lazily and
			// kept on the table or scope, so a second caption of the same table reuses its number.
			int number = 0;
			if (!starred)
			{
				if (table != null)
				{
					if (table.number == 0)
						table.number = ++tableNumber;
					number = table.number;
				}
				else
				{
					Scope scope = CurrentScope;
					if (scope.number == 0)
						scope.number = ++tableNumber;
					number = scope.number;
				}
			}

			// With the default format "Table {0}: " and number 2, the prefix is "Table 2: "; an
			// empty or null format gives no prefix.
			string prefix = starred || string.IsNullOrEmpty(captionFormat)
				? string.Empty
				: captionFormat.Replace("{0}", number.ToString(CultureInfo.InvariantCulture));
			int contentFrom = LatexSyntax.SkipWhitespace(text, bodyStart);

			// Once the table has cells, or text stands in the current row, the caption is read as
			// a cell rather than as a caption mark.
			if (table != null && (table.cells.count > 0 || table.HasOpenRow(text, index)))
			{
				// A caption among the rows becomes a centred cell across the rest of its row.
				table.pending.columnSpan = Math.Max(1, table.columns.Count - table.column);
				table.pending.spanSpec = TableColumnSpec.Auto(HorizontalAlignment.Center);
				// A Group closer, not a Caption one, so the caption's closing brace ends a cell's
				// group and no CaptionMark is made.
				PooledBuffer.Add(ref closes, new PendingClose(bodyEnd, CloseKind.Group));
				results.Add(ParsedRange.Markup(index, contentFrom, prefix));
				return contentFrom;
			}

			bool breakBefore = NeedsBreakBefore(text, index);
			int start = breakBefore ? index : IndentStart(text, index);
			caption = new OpenCaption { open = true, start = index, contentFrom = contentFrom };
			// The Caption closer makes CloseGroup route this caption's closing brace to
			// CloseCaption.
			PooledBuffer.Add(ref closes, new PendingClose(bodyEnd, CloseKind.Caption));
			results.Add(ParsedRange.Markup(start, contentFrom, breakBefore ? ParagraphBreak + prefix : prefix));
			return contentFrom;
		}

		int CloseCaption(ReadOnlySpan<char> text, int index, PooledList<ParsedRange> results)
		{
			// The mark runs from the \caption command to the last non-blank character before the
			// closing brace.
			CaptionMark mark = new CaptionMark { start = caption.start, end = TrimEnd(text, caption.contentFrom, index) };
			caption = new OpenCaption();

			TableBuilder table = CurrentTable;
			if (table != null)
			{
				// The section tag lets EndSection drop captions written in a repeated longtable
				// head or foot.
				mark.section = table.section;
				PooledBuffer.Add(ref table.captions, mark);

				// A caption row in a longtable ends with its own row end.
				int at = LatexSyntax.SkipWhitespace(text, index + 1);
				// The row end after a caption row, either \\ with an optional star and bracket or
				// \tabularnewline, is swallowed with the caption's brace.
				if (at + 1 < text.Length && text[at] == '\\' && text[at + 1] == '\\')
				{
					at += 2;
					if (at < text.Length && text[at] == '*')
						at++;
					if (LatexSyntax.TryReadOptional(text, at, out _, out _, out int afterSpace))
						at = afterSpace;
				}
				else if (LatexSyntax.IsCommand(text, at, "tabularnewline", out int afterCommand))
					at = afterCommand;

				int rowStart = ReadRowPrefix(table, text, at, results);
				table.StartRow(rowStart);
				// When the table ends right after the caption row, the gap is hidden without a
				// break and the table is closed here.
				if (IsEnd(text, rowStart, table.environment, out int afterEnd))
				{
					results.Add(ParsedRange.Markup(index, rowStart, string.Empty));
					return EndTable(text, rowStart, afterEnd, results);
				}
				results.Add(ParsedRange.Markup(index, rowStart, ParagraphBreak));
				lastBreakEnd = rowStart;
				return rowStart;
			}

			Scope scope = CurrentScope;
			// A caption after the float's table attaches now; one before it waits for EmitTable.
			if (scope.lastTable != null)
				results.Add(CaptionRange(mark, scope.lastTable));
			else
				PooledBuffer.Add(ref scope.pendingCaptions, mark);

			// The brace and the rest of its line are hidden, with a break only if visible text
			// follows.
			int end = LatexSyntax.AfterLineEnd(text, index + 1);
			bool visible = NextVisible(text, end);
			results.Add(ParsedRange.Markup(index, end, visible ? ParagraphBreak : string.Empty));
			if (visible)
				lastBreakEnd = end;
			return end;
		}

		// ---- spanning cells -----------------------------------------------------------

		int MatchMulticolumn(TableBuilder table, ReadOnlySpan<char> text, int index, int afterName, PooledList<ParsedRange> results)
		{
			// Any unreadable argument, or a count that is not an integer, leaves the whole command
			// as text and adds a warning.
			if (!LatexSyntax.TryReadGroup(text, afterName, out int countStart, out int countEnd, out int afterCount)
				|| !int.TryParse(text.Slice(countStart, countEnd - countStart).Trim().ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int span)
				|| !LatexSyntax.TryReadGroup(text, afterCount, out int specStart, out int specEnd, out int afterSpec)
				|| !LatexSyntax.TryReadGroup(text, afterSpec, out int contentStart, out int contentEnd, out _))
			{
				Warn(table, "a \\multicolumn it cannot read");
				return index;
			}

			// The spec is parsed into temporary pooled lists, which go back to the pool once their
			// values are copied out.
			PooledList<TableColumnSpec> spec = new PooledList<TableColumnSpec>(1);
			PooledList<TableVerticalRule> rules = new PooledList<TableVerticalRule>(2);
			LatexSyntax.ParseColumnSpec(text.Slice(specStart, specEnd - specStart), spec, rules, table.warnings);
			if (span > MaxSpan)
				Warn(table, string.Format("a \\multicolumn wider than {0} columns", MaxSpan));
			// A span of 2000 becomes 1024 with a warning; 0 or a negative count becomes 1.
			table.pending.columnSpan = Math.Clamp(span, 1, MaxSpan);
			// Only the first column of the span's spec is kept; an empty spec leaves the span
			// without its own column spec.
			table.pending.spanSpec = spec.Count > 0 ? spec[0] : (TableColumnSpec?)null;
			// The first and last parsed rule entries become the span's left and right rules.
			table.pending.spanLeftRule = rules[0];
			table.pending.spanRightRule = rules[rules.Count - 1];
			PooledList.Return(spec);
			PooledList.Return(rules);
			return OpenGroup(text, index, contentStart, contentEnd, results);
		}

		int MatchMultirow(TableBuilder table, ReadOnlySpan<char> text, int index, int afterName, PooledList<ParsedRange> results)
		{
			int at = afterName;
			TableCellVerticalAlign align = TableCellVerticalAlign.Middle;
			// The optional position maps t to Top and b to Bottom; anything else keeps Middle.
			if (LatexSyntax.TryReadOptional(text, at, out int alignStart, out int alignEnd, out int afterAlign))
			{
				ReadOnlySpan<char> position = text.Slice(alignStart, alignEnd - alignStart).Trim();
				if (position.SequenceEqual("t"))
					align = TableCellVerticalAlign.Top;
				else if (position.SequenceEqual("b"))
					align = TableCellVerticalAlign.Bottom;
				at = afterAlign;
			}

			// \multirow[pos]{rows}[bigstruts]{width}[fixup]{text}
			if (!LatexSyntax.TryReadGroup(text, at, out int rowsStart, out int rowsEnd, out int afterRows))
			{
				Warn(table, "a \\multirow it cannot read");
				return index;
			}
			at = afterRows;
			// The bigstruts and fixup options are skipped, and the width group is read but not
			// used.
			if (LatexSyntax.TryReadOptional(text, at, out _, out _, out int afterStruts))
				at = afterStruts;
			if (!LatexSyntax.TryReadGroup(text, at, out _, out _, out int afterWidth))
			{
				Warn(table, "a \\multirow it cannot read");
				return index;
			}
			at = afterWidth;
			if (LatexSyntax.TryReadOptional(text, at, out _, out _, out int afterFixup))
				at = afterFixup;
			if (!LatexSyntax.TryReadGroup(text, at, out int contentStart, out int contentEnd, out _))
			{
				Warn(table, "a \\multirow it cannot read");
				return index;
			}

			// A count that is zero or not an integer still hides the wrapper but sets no span.
			if (int.TryParse(text.Slice(rowsStart, rowsEnd - rowsStart).Trim().ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int rows)
				&& rows != 0)
			{
				// Counts are clamped to ±1024 with a warning. With -3 the cell spans 3 rows and
				// rowOffset is -2: FinishCell, at rows.count 5, places it at row 3, covering rows
				// 3 to 5.
				if (rows > MaxSpan || rows < -MaxSpan)
					Warn(table, string.Format("a \\multirow taller than {0} rows", MaxSpan));
				rows = Math.Clamp(rows, -MaxSpan, MaxSpan);
				table.pending.rowSpan = Math.Abs(rows);
				// A negative count spans the rows above this one.
				table.rowOffset = rows < 0 ? rows + 1 : 0;
				table.pending.rowSpanAlign = align;
			}
			return OpenGroup(text, index, contentStart, contentEnd, results);
		}

		int MatchMakecell(TableBuilder table, ReadOnlySpan<char> text, int index, int afterName, PooledList<ParsedRange> results)
		{
			int at = afterName;
			HorizontalAlignment align = HorizontalAlignment.Center;
			if (LatexSyntax.TryReadOptional(text, at, out int optionStart, out int optionEnd, out int afterOption))
			{
				ReadOnlySpan<char> option = text.Slice(optionStart, optionEnd - optionStart);
				// 'l' is checked before 'r', so an option holding both gives Start; with no option
				// the cell is centred.
				if (option.IndexOf('l') >= 0)
					align = HorizontalAlignment.Start;
				else if (option.IndexOf('r') >= 0)
					align = HorizontalAlignment.End;
				at = afterOption;
			}

			if (!LatexSyntax.TryReadGroup(text, at, out int contentStart, out int contentEnd, out _))
				return index;

			// An alignment the cell already has wins.
			if (!table.pending.align.HasValue)
				table.pending.align = align;
			return OpenGroup(text, index, contentStart, contentEnd, results);
		}

		// ---- side-by-side minipages ---------------------------------------------------

		int BeginBox(ReadOnlySpan<char> text, int index, int afterEnvironment, PooledList<ParsedRange> results)
		{
			if (!LatexSyntax.TryReadMinipageArguments(text, afterEnvironment, out ReadOnlySpan<char> position, out LatexLength width, out int bodyStart))
				return index;
			// A minipage with no matching \end is not treated as a box.
			int end = LatexSyntax.FindEnvironmentEnd(text, bodyStart, "minipage".AsSpan());
			if (end < 0)
				return index;

			// [t] maps to Baseline, not Top; [b] maps to Bottom, anything else to Middle.
			TableCellVerticalAlign align = position.SequenceEqual("t") ? TableCellVerticalAlign.Baseline
				: position.SequenceEqual("b") ? TableCellVerticalAlign.Bottom
				: TableCellVerticalAlign.Middle;

			BoxRow row = CurrentBox;
			int start;
			string breakText;
			// The row continues only when its last box has closed and FindNextBox pointed at
			// exactly this \begin; any other minipage starts a new row.
			if (row != null && row.openStart < 0 && row.continuation == index)
			{
				// The next box of a row already open.
				start = index;
				breakText = string.Empty;
			}
			else
			{
				bool breakBefore = NeedsBreakBefore(text, index);
				start = breakBefore ? index : IndentStart(text, index);
				breakText = breakBefore ? ParagraphBreak : string.Empty;
				row = new BoxRow();
				boxes.Add(row);
			}

			// Each box becomes a Fixed column of its declared width; gap columns between boxes are
			// added by FindNextBox.
			row.columns.Add(new TableColumnSpec { kind = TableColumnKind.Fixed, width = width, verticalAlign = align });
			int contentStart = LatexSyntax.SkipBlank(text, bodyStart);
			results.Add(ParsedRange.Markup(start, contentStart, breakText));
			row.openStart = contentStart;
			row.openEnd = end;
			row.continuation = -1;
			// The Box closer sits at the \end{minipage} offset, the same value kept in openEnd for
			// MatchEnd.
			PooledBuffer.Add(ref closes, new PendingClose(end, CloseKind.Box));
			lastBreakEnd = contentStart;
			return contentStart;
		}

		int EndBox(ReadOnlySpan<char> text, int index, int afterEnvironment, PooledList<ParsedRange> results)
		{
			BoxRow row = CurrentBox;
			// The Box closer and every closer pushed after it are removed, so groups left unclosed
			// inside the minipage do not outlive it.
			for (int i = closes.count - 1; i >= 0; i--)
			{
				if (closes[i].kind == CloseKind.Box && closes[i].position == index)
				{
					PooledBuffer.RemoveRange(ref closes, i, closes.count - i);
					break;
				}
			}

			// The cell lies in row 0, in the last column added so far, which is this box's column,
			// because gap columns are added only when the next box is found.
			int contentEnd = TrimEnd(text, row.openStart, index);
			PooledBuffer.Add(ref row.cells, new CellMark
			{
				start = row.openStart,
				end = contentEnd,
				spec = new TableCellSpec { row = 0, column = row.columns.Count - 1 },
			});
			row.openStart = -1;

			int next = FindNextBox(text, afterEnvironment, row);
			// When another box follows, the text between the two becomes a paragraph break and the
			// row stays open on the stack.
			if (next >= 0)
			{
				row.continuation = next;
				results.Add(ParsedRange.Markup(contentEnd, next, ParagraphBreak));
				lastBreakEnd = next;
				return next;
			}

			// With no box following, the row is popped and emitted after its end markup.
			boxes.RemoveAt(boxes.Count - 1);
			int end = AfterBlock(text, afterEnvironment);
			bool visible = NextVisible(text, end);
			results.Add(ParsedRange.Markup(contentEnd, end, visible ? ParagraphBreak : string.Empty));
			if (visible)
				lastBreakEnd = end;
			EmitBoxRow(row, results);
			return end;
		}

		/// <summary>
		/// Start of a minipage that continues the row, with the spacing before it added to the row
		/// as a gap column; -1 when anything else, or a blank line, comes first.
		/// </summary>
		static int FindNextBox(ReadOnlySpan<char> text, int i, BoxRow row)
		{
			// Between two boxes, "~\quad " sums to 0.333 + 1 + 0.333 = 1.666 em of fixed gap. Any
			// \hfill makes a Flex gap instead, and the space is ignored. Each whitespace run adds
			// one word space however long it is, and a run holding two newlines ends the row.
			float space = 0f;
			int fills = 0;
			while (i < text.Length)
			{
				char c = text[i];
				if (c == ' ' || c == '\t' || c == '\n' || c == '\r' || c == '~')
				{
					int newlines = 0;
					for (; i < text.Length && (text[i] == ' ' || text[i] == '\t' || text[i] == '\n' || text[i] == '\r' || text[i] == '~'); i++)
						if (text[i] == '\n')
							newlines++;
					if (newlines > 1)
						return -1;
					space += InterwordSpace;
				}
				else if (c == '%')
				{
					// A % comment is skipped through its line end and adds no space.
					while (i < text.Length && text[i] != '\n' && text[i] != '\r')
						i++;
					i = LatexSyntax.AfterLineEnd(text, i);
				}
				else if (c != '\\')
					return -1;
				else
				{
					ReadOnlySpan<char> name = LatexSyntax.CommandName(text, i);
					int afterName = i + 1 + name.Length;
					if (name.SequenceEqual("begin"))
					{
						if (!LatexSyntax.TryReadGroup(text, afterName, out int envStart, out int envEnd, out _)
							|| !text.Slice(envStart, envEnd - envStart).SequenceEqual("minipage"))
							return -1;
						if (fills > 0)
						{
							row.flexible = true;
							row.columns.Add(new TableColumnSpec { kind = TableColumnKind.Flex, flexWeight = fills, padStart = 0f, padEnd = 0f });
						}
						else if (space > 0f)
							row.columns.Add(new TableColumnSpec { kind = TableColumnKind.Fixed, width = LatexLength.Em(space), padStart = 0f, padEnd = 0f });
						return i;
					}

					if (name.SequenceEqual("hfill") || name.SequenceEqual("hfil") || name.SequenceEqual("hss"))
					{
						fills++;
						i = afterName;
						continue;
					}

					float ems = name.SequenceEqual("quad") ? 1f
						: name.SequenceEqual("qquad") ? 2f
						: name.SequenceEqual("enspace") ? 0.5f : 0f;
					if (ems > 0f)
					{
						space += ems;
						i = afterName;
						continue;
					}

					if (!name.SequenceEqual("hspace"))
						return -1;
					if (afterName < text.Length && text[afterName] == '*')
						afterName++;
					if (!LatexSyntax.TryReadGroup(text, afterName, out int argStart, out int argEnd, out int afterArg))
						return -1;
					ReadOnlySpan<char> arg = text.Slice(argStart, argEnd - argStart).Trim();
					// \hspace{\fill} and \hspace{\stretch{1}} count as fills; other \hspace
					// lengths count only in ems, and any other unit adds nothing.
					if (arg.SequenceEqual("\\fill") || arg.SequenceEqual("\\stretch{1}"))
						fills++;
					else if (LatexSyntax.TryParseLength(arg, out LatexLength length) && length.unit == LatexLengthUnit.Em)
						space += length.value;
					i = afterArg;
				}
			}
			return -1;
		}

		void EmitBoxRow(BoxRow row, PooledList<ParsedRange> results)
		{
			// Box columns get no padding, so the boxes sit edge to edge, and the vertical rules
			// are all default.
			TableColumnSpec[] columns = PooledBuffer.AsSpan(ref row.columns.buffer).ToArray();
			for (int i = 0; i < columns.Length; i++)
			{
				columns[i].padStart = 0f;
				columns[i].padEnd = 0f;
			}

			TableSpec spec = new TableSpec
			{
				columns = columns,
				verticalRules = new TableVerticalRule[columns.Length + 1],
				horizontalRules = Array.Empty<TableHorizontalRule>(),
				rows = new TableRowSpec[1],
				declaredWidth = row.flexible ? new LatexLength(1f, LatexLengthUnit.Width) : (LatexLength?)null,
				placement = CurrentPlacement(),
				order = tablesEmitted++,
			};

			for (int i = 0; i < row.cells.count; i++)
			{
				CellMark cell = row.cells[i];
				cell.spec.table = spec;
				results.Add(new ParsedRange(cell.start, cell.end, (string)null) { payload = cell.spec });
			}
		}

		// ---- cells and rows -----------------------------------------------------------

		int EndCell(ReadOnlySpan<char> text, int index, PooledList<ParsedRange> results)
		{
			TableBuilder table = CurrentTable;
			FinishCell(table, text, index);
			// The '&' and the whitespace after it become one paragraph break, and the next cell
			// starts at the first non-blank character.
			int next = LatexSyntax.SkipWhitespace(text, index + 1);
			results.Add(ParsedRange.Markup(index, next, ParagraphBreak));
			table.cellStart = next;
			lastBreakEnd = next;
			return next;
		}

		int EndRow(ReadOnlySpan<char> text, int index, int afterCommand, bool takesOptions, bool kill, PooledList<ParsedRange> results)
		{
			TableBuilder table = CurrentTable;
			int at = afterCommand;
			LatexLength extraBelow = new LatexLength();
			// Only \\ and \tabularnewline take a star and a [space] option; \kill takes neither.
			if (takesOptions)
			{
				if (at < text.Length && text[at] == '*')
					at++;
				if (LatexSyntax.TryReadOptional(text, at, out int spaceStart, out int spaceEnd, out int afterSpace))
				{
					LatexSyntax.TryParseLength(text.Slice(spaceStart, spaceEnd - spaceStart), out extraBelow);
					at = afterSpace;
				}
			}

			FinishCell(table, text, index);
			// rowStart is captured before StartRow resets it, so a \kill can hide the whole row's
			// text.
			int rowStart = table.rowStart;
			if (kill)
				table.DiscardRow();
			else
				table.FinishRow(extraBelow);

			// Rules after the row end are read now, so they are recorded at the new row count,
			// above the next row.
			int next = ReadRowPrefix(table, text, at, results);
			table.StartRow(next);
			// A \kill row only sets widths in LaTeX; its text is never shown.
			if (kill)
				results.Add(ParsedRange.Markup(rowStart, next, string.Empty));

			// When the table ends right after the row, the row end is hidden without a break and
			// the table is closed.
			if (IsEnd(text, next, table.environment, out int afterEnd))
			{
				if (!kill)
					results.Add(ParsedRange.Markup(index, next, string.Empty));
				return EndTable(text, next, afterEnd, results);
			}

			if (!kill)
				results.Add(ParsedRange.Markup(index, next, ParagraphBreak));
			lastBreakEnd = next;
			return next;
		}

		static void FinishCell(TableBuilder table, ReadOnlySpan<char> text, int separator)
		{
			// Math.Min keeps a cell start that lies past the separator from giving a negative
			// range.
			int start = Math.Min(table.cellStart, separator);
			int end = TrimEnd(text, start, separator);
			TableCellSpec spec = table.pending;

			// Columns are capped at 1024: a cell at column 1020 asking for 10 columns keeps 4, and
			// a warning is added.
			int column = Math.Min(table.column, MaxSpan - 1);
			int span = Math.Min(spec.columnSpan, MaxSpan - column);
			if (column < table.column || span < spec.columnSpan)
				Warn(table, string.Format("a row wider than {0} columns", MaxSpan));

			// A row with more cells than columns grows the table by one default column per missing
			// slot, adding one warning each time.
			while (column + span > table.columns.Count)
			{
				table.columns.Add(TableColumnSpec.Auto(HorizontalAlignment.Start));
				table.verticalRules.Add(new TableVerticalRule());
				Warn(table, "a row with more cells than columns");
			}

			int row = table.rows.count + table.rowOffset;
			// A negative \multirow reaching above row 0 is clipped: at row 1 with -3, the offset
			// gives row -1, so it starts at row 0 and spans 2.
			if (row < 0)
			{
				spec.rowSpan += row;
				row = 0;
			}
			spec.row = row;
			spec.column = column;
			spec.columnSpan = span;
			spec.rowSpan = Math.Max(1, spec.rowSpan);

			PooledBuffer.Add(ref table.cells, new CellMark { start = start, end = end, section = table.section, spec = spec });
			// The cursor moves past the whole span, so the next '&' fills the column after it.
			table.column = column + span;
			table.ResetPendingCell();
		}

		/// <summary>Reads the rules and section markers before a row's first cell.</summary>
		static int ReadRowPrefix(TableBuilder table, ReadOnlySpan<char> text, int i, PooledList<ParsedRange> results)
		{
			for (; ; )
			{
				i = LatexSyntax.SkipWhitespace(text, i);
				ReadOnlySpan<char> name = LatexSyntax.CommandName(text, i);
				// The loop stops at the first spot where no command name is read, or at a command
				// ReadRule does not take, and returns where that spot starts.
				if (name.IsEmpty)
					return i;
				int end = ReadRule(table, name, text, i, results);
				if (end <= i)
					return i;
				i = end;
			}
		}

		// ---- nested types -------------------------------------------------------------

		readonly struct PendingClose
		{
			/// <summary>
			/// Offset of the '}' that this entry closes, and what closing it ends.
			/// </summary>
			public readonly int position;
			public readonly CloseKind kind;

			public PendingClose(int position, CloseKind kind)
			{
				this.position = position;
				this.kind = kind;
			}
		}

		/// <summary>A float or alignment environment a table may sit in.</summary>
		sealed class Scope
		{
			public string name;
			public HorizontalAlignment? placement;
			/// <summary>
			/// Table number shared by the float's unstarred captions; 0 until one is numbered.
			/// </summary>
			public int number;
			/// <summary>
			/// Table most recently emitted in this scope; captions closed after it attach to it
			/// directly.
			/// </summary>
			public TableSpec lastTable;
			/// <summary>Captions written before the scope's table.</summary>
			public PooledBuffer<CaptionMark> pendingCaptions;
		}

		/// <summary>Minipages set side by side, read as one row of a table.</summary>
		sealed class BoxRow
		{
			public PooledBuffer<CellMark> cells;
			public bool flexible;
			/// <summary>
			/// Offset of the open box's \end{minipage}; MatchEnd and EndBox compare against it.
			/// </summary>
			public int openEnd;
			public readonly PooledList<TableColumnSpec> columns = new PooledList<TableColumnSpec>();
			/// <summary>
			/// -1 while no box in the row is open.
			/// </summary>
			public int openStart = -1;
			/// <summary>
			/// Offset where FindNextBox expects the next box's \begin; -1 when none is expected.
			/// </summary>
			public int continuation = -1;
		}

		sealed class TableBuilder
		{
			public readonly string environment;
			/// <summary>Count of open closers when the table began.</summary>
			public int closeBase;
			public Scope scope;
			public int number;
			/// <summary>
			/// Source offsets where the current row and cell begin; HasOpenRow and FinishCell read
			/// them.
			/// </summary>
			public int rowStart;
			public int cellStart;
			/// <summary>
			/// Index of the column the next finished cell goes to.
			/// </summary>
			public int column;
			/// <summary>How far a negative \multirow moves the pending cell up.</summary>
			public int rowOffset;
			public LatexLength? declaredWidth;
			public HorizontalAlignment? placement;
			public LatexLength? cellPadding;
			/// <summary>
			/// Count of longtable section markers passed so far; rows, cells, rules and captions
			/// are tagged with it.
			/// </summary>
			public int section;

			/// <summary>
			/// Counts saved when the current section began, so EndSection can drop or mark just
			/// that section's records.
			/// </summary>
			bool hasFirstHead;
			bool hasLastFoot;
			int sectionStart;
			int sectionRowStart;
			int sectionCellStart;
			int sectionRuleStart;
			int sectionCaptionStart;

			public PooledBuffer<RuleMark> rules;
			public PooledBuffer<RowMark> rows;
			public PooledBuffer<CellMark> cells;
			public PooledBuffer<CaptionMark> captions;
			public PooledBuffer<KeptFoot> feet;
			/// <summary>
			/// Spec being built for the cell under way; ResetPendingCell replaces it after each
			/// cell and at each row start.
			/// </summary>
			public TableCellSpec pending = new TableCellSpec();
			public TableCellVerticalAlign verticalPosition = TableCellVerticalAlign.Middle;
			public float stretch = 1f;
			public readonly PooledList<TableColumnSpec> columns = new PooledList<TableColumnSpec>();
			public readonly PooledList<TableVerticalRule> verticalRules = new PooledList<TableVerticalRule>();
			public readonly List<string> warnings = new List<string>();

			public TableBuilder(string environment)
			{
				this.environment = environment;
			}

			public void StartRow(int at)
			{
				rowStart = at;
				cellStart = at;
				column = 0;
				ResetPendingCell();
			}

			public void ResetPendingCell()
			{
				pending = new TableCellSpec();
				rowOffset = 0;
			}

			public bool HasOpenRow(ReadOnlySpan<char> text, int index)
			{
				// A row counts as open once a cell is finished in it, a column or row span is
				// pending, or non-blank text stands after cellStart; Math.Max keeps the trimmed
				// range from running backwards.
				return column > 0 || pending.spanSpec.HasValue || pending.rowSpan > 1
					|| TrimEnd(text, cellStart, Math.Max(cellStart, index)) > cellStart;
			}

			public void FinishRow(LatexLength extraBelow)
			{
				PooledBuffer.Add(ref rows, new RowMark { spec = new TableRowSpec { extraBelow = extraBelow }, section = section });
			}

			/// <summary>Drops the cells of the row under way.</summary>
			public void DiscardRow()
			{
				// Cells at or past the current row count are the current row's; the loop stops at
				// the first earlier cell, so a negative \multirow cell placed above is kept.
				int row = rows.count;
				for (int i = cells.count - 1; i >= 0 && cells[i].spec.row >= row; i--)
					PooledBuffer.RemoveAt(ref cells, i);
			}

			public void AddRule(TableHorizontalRule rule)
			{
				PooledBuffer.Add(ref rules, new RuleMark { rule = rule, section = section });
			}

			public void AddFullRule(int row, float thickness, float spaceAbove, float spaceBelow, bool dashed = false)
			{
				// lastColumn -1 marks a full-width rule; LastRuleIsPartialAt treats 0 and above as
				// partial.
				AddRule(new TableHorizontalRule
				{
					row = row,
					lastColumn = -1,
					thickness = thickness,
					spaceAbove = spaceAbove,
					spaceBelow = spaceBelow,
					dashed = dashed,
					takesSpace = true,
				});
			}

			public bool LastRuleAt(int row)
			{
				// Two rules at the same row are drawn apart; ReadRule uses this to add
				// DoubleRuleSep before the second.
				return rules.count > 0 && rules[rules.count - 1].rule.row == row;
			}

			public bool LastRuleIsPartialAt(int row)
			{
				return LastRuleAt(row) && rules[rules.count - 1].rule.lastColumn >= 0;
			}

			/// <summary>Notes whether the longtable body has a first head or a last foot.</summary>
			public void FindSections(ReadOnlySpan<char> text, int from)
			{
				ReadOnlySpan<char> body = text.Slice(from);
				// Only the text up to the first \end{longtable} is searched for the markers.
				int end = body.IndexOf("\\end{longtable}".AsSpan());
				if (end >= 0)
					body = body.Slice(0, end);
				hasFirstHead = body.IndexOf("\\endfirsthead".AsSpan()) >= 0;
				hasLastFoot = body.IndexOf("\\endlastfoot".AsSpan()) >= 0;
			}

			public void StartSection(int at)
			{
				// Snapshot of the record counts and the offset where the section's text starts.
				sectionStart = at;
				sectionRowStart = rows.count;
				sectionCellStart = cells.count;
				sectionRuleStart = rules.count;
				sectionCaptionStart = captions.count;
			}

			public void EndSection(LongtableSection kind, int markerEnd, PooledList<ParsedRange> results)
			{
				// && binds tighter than ||: a Head is dropped when a first head exists, a Foot
				// when a last foot exists.
				if (kind == LongtableSection.Head && hasFirstHead || kind == LongtableSection.Foot && hasLastFoot)
				{
					// The repeated head or foot is only for later pages; the text shows the first
					// head and the last foot, so this section goes, text and all.
					results.Add(ParsedRange.Markup(sectionStart, markerEnd, string.Empty));
					PooledBuffer.RemoveRange(ref cells, sectionCellStart, cells.count - sectionCellStart);
					PooledBuffer.RemoveRange(ref rows, sectionRowStart, rows.count - sectionRowStart);
					PooledBuffer.RemoveRange(ref rules, sectionRuleStart, rules.count - sectionRuleStart);
					PooledBuffer.RemoveRange(ref captions, sectionCaptionStart, captions.count - sectionCaptionStart);
				}
				else if (kind == LongtableSection.FirstHead || kind == LongtableSection.Head)
				{
					for (int i = sectionRowStart; i < rows.count; i++)
					{
						RowMark row = rows[i];
						// RowMark is a struct, so the changed copy is written back.
						row.spec.header = true;
						rows[i] = row;
					}
				}
				else
				{
					// A foot kept for the text moves below the body.
					PooledBuffer.Add(ref feet, new KeptFoot
					{
						rowStart = sectionRowStart,
						rowEnd = rows.count,
						ruleStart = sectionRuleStart,
						ruleEnd = rules.count,
					});
				}

				section++;
				// The next section starts right after the marker.
				StartSection(markerEnd);
			}

			public TableSpec Build()
			{
				// A table with no column spec gets one default column, so cells always have a
				// column to map to.
				if (columns.Count == 0)
				{
					columns.Add(TableColumnSpec.Auto(HorizontalAlignment.Start));
					verticalRules.Add(new TableVerticalRule());
				}

				// Body rows keep their order; kept feet follow, in the order they were written.
				int rowCount = rows.count;
				int[] order = new int[rowCount + 1];
				int[] footStart = new int[feet.count];
				int next = 0;
				for (int i = 0; i < rowCount; i++)
					if (FootOf(i) < 0)
						order[i] = next++;
				order[rowCount] = next;
				for (int f = 0; f < feet.count; f++)
				{
					footStart[f] = next;
					for (int r = feet[f].rowStart; r < feet[f].rowEnd; r++)
						order[r] = next++;
				}

				TableRowSpec[] rowSpecs = new TableRowSpec[rowCount];
				for (int i = 0; i < rowCount; i++)
					rowSpecs[order[i]] = rows[i].spec;

				for (int i = 0; i < cells.count; i++)
				{
					TableCellSpec spec = cells[i].spec;
					// A cell's row is clamped to the last row before mapping, and becomes 0 when
					// the table has no rows.
					spec.row = rowCount == 0 ? 0 : order[Math.Min(spec.row, rowCount - 1)];
				}

				TableHorizontalRule[] horizontal = new TableHorizontalRule[rules.count];
				for (int i = 0; i < rules.count; i++)
				{
					TableHorizontalRule rule = rules[i].rule;
					int foot = -1;
					for (int f = 0; f < feet.count; f++)
						if (i >= feet[f].ruleStart && i < feet[f].ruleEnd)
							foot = f;
					// A rule in the foot example above at row 3 moves to 3 + (3 - 1) = 5, below
					// the foot; a body rule at row 1 moves to the next body row, 3, which now sits
					// at 1.
					rule.row = foot >= 0
						? footStart[foot] + Math.Max(0, Math.Min(rule.row, feet[foot].rowEnd) - feet[foot].rowStart)
						: BodyBoundary(order, rule.row, rowCount);
					horizontal[i] = rule;
				}
				// The rules are resorted only when feet moved; the insertion sort keeps rules at
				// the same row in written order.
				if (feet.count > 0)
					SortByRow(horizontal);

				return new TableSpec
				{
					columns = PooledBuffer.AsSpan(ref columns.buffer).ToArray(),
					verticalRules = PooledBuffer.AsSpan(ref verticalRules.buffer).ToArray(),
					horizontalRules = horizontal,
					rows = rowSpecs,
					declaredWidth = declaredWidth,
					placement = placement,
					verticalPosition = verticalPosition,
					arrayStretch = stretch,
					cellPadding = cellPadding,
					warnings = warnings.Count > 0 ? new List<string>(warnings) : null,
				};
			}

			int FootOf(int row)
			{
				for (int i = 0; i < feet.count; i++)
					if (row >= feet[i].rowStart && row < feet[i].rowEnd)
						return i;
				return -1;
			}

			/// <summary>The body row a rule written above <paramref name="row"/> now sits above.</summary>
			int BodyBoundary(int[] order, int row, int rowCount)
			{
				// A rule above a foot row moves to the next body row; past the last one it lands
				// at order[rowCount], where the feet begin.
				for (int i = row; i < rowCount; i++)
					if (FootOf(i) < 0)
						return order[i];
				return order[rowCount];
			}

			static void SortByRow(TableHorizontalRule[] rules)
			{
				for (int i = 1; i < rules.Length; i++)
				{
					TableHorizontalRule rule = rules[i];
					int j = i - 1;
					// Only strictly greater rows are shifted, so equal rows keep their order.
					for (; j >= 0 && rules[j].row > rule.row; j--)
						rules[j + 1] = rules[j];
					rules[j + 1] = rule;
				}
			}
		}

		struct CaptionMark
		{
			/// <summary>
			/// Source offsets of the caption's range, and the longtable section it was written in.
			/// </summary>
			public int start;
			public int end;
			public int section;
		}

		struct CellMark
		{
			/// <summary>
			/// Source offsets of the cell text, its section, and the spec it will carry as payload.
			/// </summary>
			public int start;
			public int end;
			public int section;
			public TableCellSpec spec;
		}

		enum CloseKind : byte
		{
			Group = 0,
			Caption = 1,
			Box = 2,
		}

		struct KeptFoot
		{
			/// <summary>
			/// Half-open index ranges into rows and rules that the kept foot covers.
			/// </summary>
			public int rowStart;
			public int rowEnd;
			public int ruleStart;
			public int ruleEnd;
		}

		enum LongtableSection : byte
		{
			None = 0,
			FirstHead = 1,
			Head = 2,
			Foot = 3,
			LastFoot = 4,
		}

		struct OpenCaption
		{
			/// <summary>
			/// open is true between a float caption's \caption and its closing brace; contentFrom
			/// is where its text starts.
			/// </summary>
			public bool open;
			public int start;
			public int contentFrom;
		}

		struct RowMark
		{
			public TableRowSpec spec;
			public int section;
		}

		struct RuleMark
		{
			public TableHorizontalRule rule;
			public int section;
		}

		struct TableSetting
		{
			/// <summary>
			/// A stretch setting when isStretch is true, otherwise a padding setting, covering
			/// source offsets start to end.
			/// </summary>
			public bool isStretch;
			public int start;
			public int end;
			public float stretch;
			public LatexLength padding;
		}
	}
}

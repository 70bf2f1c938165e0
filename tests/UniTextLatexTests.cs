using System;
using System.Collections.Generic;
using System.Linq;
using BelraLix;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.StandIn;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The LaTeX rules of UniText through a UniText on a canvas: text commands, typography, sizes, alignment,
    /// lists, vertical spacing and tables, and how the parser treats markup it cannot close or read.
    /// </summary>
    public class UniTextLatexTests
    {
        static UniTextStyle Style(ParseRule rule, BaseModifier modifier) => new UniTextStyle(rule, modifier);

        static UniText Show(string source, float width, params UniTextStyle[] styles)
        {
            UniText text = UniTextComponentTests.Label(width, 600f, styles);
            text.color = Color.white;
            text.Text = source;
            Host.Frame();
            return text;
        }

        static string Shown(UniText text) => UniTextComponentTests.Shown(text);

        static TextLine LineOf(UniText text, string content) => Enumerable.Range(0, text.Buffers.lines.count)
            .Select(l => text.Buffers.lines[l]).First(l => Shown(text).Substring(l.range.start, l.range.length).TrimEnd(' ', '\u2029', '\u2028', '\n') == content);

        static PositionedGlyph Glyph(UniText text, string at) => UniTextComponentTests.GlyphOf(text, Shown(text).IndexOf(at, StringComparison.Ordinal));

        // Each quad's box in the mesh, in the order the generator made them: the glyphs', then what
        // the modifiers drew after the main pass.
        static Rect[] Quads(UniText text)
        {
            UniTextMeshGenerator gen = text.MeshGenerator;
            return Enumerable.Range(0, gen.QuadCount).Select(q =>
            {
                var v = gen.Vertices.Skip(gen.Quads[q].baseIdx).Take(4).ToArray();
                return Rect.MinMaxRect(v.Min(p => p.x), v.Min(p => p.y), v.Max(p => p.x), v.Max(p => p.y));
            }).ToArray();
        }

        // A rule's quad holds its tile's padding, a quarter of the rule's length and thickness on each side.
        static Rect[] Rules(UniText text) => Quads(text).Skip(VisibleGlyphs(text))
            .Select(r => new Rect(r.center.x - r.width / 3f, r.center.y - r.height / 3f, r.width / 1.5f, r.height / 1.5f)).ToArray();

        static int VisibleGlyphs(UniText text) => Enumerable.Range(0, text.Buffers.positionedGlyphs.count)
            .Count(g => !text.Buffers.positionedGlyphs.data[g].invisible);

        [Fact]
        public void LatexCommands_TextbfIsBoldTextcolorColoursAndApplyWritesTheCommandBack()
        {
            var bold = new LatexCommandRule("textbf");
            var colour = new LatexCommandRule("textcolor", true);
            UniText text = Show(@"A \textbf{bold} and \textcolor[HTML]{FF0000}{red} word", 400f,
                Style(bold, new BoldModifier()), Style(colour, new ColorModifier()));

            Assert.Equal("A bold and red word", Shown(text));
            Assert.Equal(1, Glyph(text, "bold").fontId);
            Assert.Equal(0, Glyph(text, "and").fontId);
            Color32 ColourOf(string word) => text.MeshGenerator.ColorData[text.MeshGenerator.Quads[Enumerable.Range(0, text.MeshGenerator.QuadCount)
                .Single(q => text.MeshGenerator.Quads[q].cluster == Shown(text).IndexOf(word))].baseIdx];
            Assert.Equal(new Color32(255, 0, 0, 255), ColourOf("red"));
            Assert.Equal(new Color32(255, 255, 255, 255), ColourOf("word"));

            // Toggling formatting writes the command around the content, and the written markup parses back.
            Assert.Equal(@"\textbf{word}", bold.Apply("word", null));
            Assert.Equal(@"\textcolor{#00FF00}{word}", colour.Apply("word", "#00FF00"));
            text.Text = colour.Apply("word", "#00FF00");
            Host.Frame();
            Assert.Equal("word", Shown(text));
            Assert.Equal(new Color32(0, 255, 0, 255), text.MeshGenerator.ColorData[0]);
        }

        [Fact]
        public void LatexTypography_EscapesDashesQuotesSpacesAndBreaksBecomeUnicode()
        {
            UniText text = Show("50\\% a--b---c ``q'' x~y\\\\z\\par next", 400f, Style(new LatexTextRule(), null));

            Assert.Equal("50% a\u2013b\u2014c \u201Cq\u201D x\u00A0y\u2028z\u2029next", Shown(text));
            // \\ starts a line and the blank line a paragraph.
            Assert.Equal(3, text.Buffers.lines.count);
            Assert.Equal(text.Buffers.lines[0].paragraph, text.Buffers.lines[1].paragraph);
            Assert.Equal(text.Buffers.lines[1].paragraph + 1, text.Buffers.lines[2].paragraph);
        }

        [Fact]
        public void LatexSizes_DeclarationsAndEnvironmentsScaleTheGlyphsOfTheirScope()
        {
            UniText text = Show(@"a {\large b} c \begin{tiny}d\end{tiny} e \Huge f", 400f, Style(new LatexSizeRule(), new SizeModifier()),
                Style(new LatexTextRule(), null));

            Assert.Equal("a b c d e f", Shown(text).Replace("  ", " "));
            Assert.Equal(20f, Glyph(text, "a").fontSize);
            Assert.Equal(24f, Glyph(text, "b").fontSize, 3);
            // The group ends \large's scope; the environment ends \tiny's; \Huge runs to the end.
            Assert.Equal(20f, Glyph(text, "c").fontSize);
            Assert.Equal(10f, Glyph(text, "d").fontSize, 3);
            Assert.Equal(20f, Glyph(text, "e").fontSize);
            Assert.Equal(49.76f, Glyph(text, "f").fontSize, 2);
        }

        [Fact]
        public void LatexAlignment_EnvironmentsAndDeclarationsPlaceTheirLines()
        {
            UniText text = Show("left\n\\begin{center}middle\\end{center}\n\\begin{flushright}end\\end{flushright}\n{\\centering mid\\par}after",
                300f, Style(new LatexAlignmentRule(), new AlignmentModifier()), Style(new LatexTextRule(), null));

            TextLine left = LineOf(text, "left"), middle = LineOf(text, "middle"), end = LineOf(text, "end"), mid = LineOf(text, "mid");
            Assert.Equal(0f, left.left);
            Assert.Equal((300f - middle.width) / 2f, middle.left, 3);
            Assert.Equal(300f - end.width, end.left, 3);
            Assert.Equal((300f - mid.width) / 2f, mid.left, 3);
            Assert.Equal(0f, LineOf(text, "after").left);
        }

        [Fact]
        public void LatexLists_IndentItemsByLevelAndDrawTheirLabelsBeforeTheFirstLine()
        {
            UniText text = Show(@"\begin{itemize}\item one\item two\begin{enumerate}\item first\item second\end{enumerate}\item[$\star$] three\end{itemize}",
                400f, Style(new LatexListRule(), new ListModifier()));

            Assert.Equal("one\u2029two\u2029first\u2029second\u2029three", Shown(text));
            Assert.Equal(5, text.Buffers.lines.count);
            // 1.5 em a level at 20 px.
            Assert.Equal(new[] { 30f, 30f, 60f, 60f, 30f }, Enumerable.Range(0, 5).Select(l => text.Buffers.lines[l].left).ToArray());

            // After the text's glyphs come the labels: •, •, "(a)", "(b)" and ⋆, each ending half an em
            // before its line and within its height.
            Rect[] quads = Quads(text);
            Rect[] labels = quads.Skip(VisibleGlyphs(text)).ToArray();
            Assert.Equal(9, labels.Length);
            int[] lineOfLabel = { 0, 1, 2, 2, 2, 3, 3, 3, 4 };
            float offsetX = text.MeshGenerator.offsetX, offsetY = text.MeshGenerator.offsetY;
            for (int i = 0; i < labels.Length; i++)
            {
                TextLine line = text.Buffers.lines[lineOfLabel[i]];
                Assert.True(labels[i].xMax < offsetX + line.left - 5f && labels[i].xMin > offsetX + line.left - 40f, $"label {i} at {labels[i]}");
                Assert.True(labels[i].center.y < offsetY - line.top && labels[i].center.y > offsetY - line.bottom, $"label {i} at {labels[i]}");
            }
            // The second level numbers its items (a), (b): the letters stand between their parentheses.
            Assert.True(labels[2].xMin < labels[3].xMin && labels[3].xMin < labels[4].xMin);
        }

        [Fact]
        public void LatexLists_ANestedListEndingBeforeTheNextItemLeavesNoEmptyLine()
        {
            // Compact, and written on lines with the nested list indented.
            foreach (string source in new[]
            {
                @"\begin{itemize}\item one\begin{itemize}\item inner\end{itemize}\item two\end{itemize}",
                "\\begin{itemize}\n\\item one\n  \\begin{itemize}\n  \\item inner\n  \\end{itemize}\n\\item two\n\\end{itemize}",
            })
                Assert.Equal(new[] { "one", "inner", "two" },
                    UniTextComponentTests.Lines(Show(source, 400f, Style(new LatexListRule(), new ListModifier()))).Select(l => l.TrimEnd('\n', '\u2029')));
        }

        [Fact]
        public void LatexSpacing_ABreakWithALengthAddsThatSpaceBelowItsLine()
        {
            UniText text = Show(@"one\\[1em]two\\three \vspace{10px}", 400f, Style(new LatexSpacingRule(), new LineGapModifier()), Style(new LatexTextRule(), null));

            Assert.Equal(3, text.Buffers.lines.count);
            TextLine one = text.Buffers.lines[0], two = text.Buffers.lines[1], three = text.Buffers.lines[2];
            Assert.Equal(20f, one.gapAfter, 3);
            Assert.Equal(one.bottom + 20f, two.top, 3);
            Assert.Equal(0f, two.gapAfter);
            Assert.Equal(two.bottom, three.top, 3);
        }

        const string Tabular = @"\begin{tabular}{|l|c|r|}\hline
a & bb & c \\ \hline
aaaa & b & cccc \\
\multicolumn{2}{|c|}{span} & z \\ \hline
\end{tabular}
after";

        static UniText Table(string source) => Show(source, 400f, Style(new TabularParseRule(), new TableModifier()), Style(new LatexAlignmentRule(), new AlignmentModifier()));

        [Fact]
        public void LatexTable_CellsSitInAlignedColumnsAndRowsWithTheirRulesDrawn()
        {
            UniText text = Table(Tabular);

            // Left, centred and right columns: edges and centres line up down each column.
            TextLine a = LineOf(text, "a"), aaaa = LineOf(text, "aaaa"), bb = LineOf(text, "bb"), b = LineOf(text, "b"),
                c = LineOf(text, "c"), cccc = LineOf(text, "cccc"), span = LineOf(text, "span"), z = LineOf(text, "z");
            Assert.Equal(aaaa.left, a.left, 3);
            Assert.Equal(bb.left + bb.width / 2f, b.left + b.width / 2f, 3);
            Assert.Equal(cccc.left + cccc.width, c.left + c.width, 3);
            Assert.Equal(z.left + z.width, c.left + c.width, 3);
            Assert.True(aaaa.left + aaaa.width < b.left && b.left + b.width < cccc.left);
            // Rows stack: a row's cells share their baseline, each row below the one before.
            Assert.Equal(a.baseline, bb.baseline);
            Assert.Equal(a.baseline, c.baseline);
            Assert.Equal(aaaa.baseline, cccc.baseline);
            Assert.Equal(span.baseline, z.baseline);
            Assert.True(a.bottom <= aaaa.top && aaaa.bottom <= span.top);
            Assert.True(LineOf(text, "after").top >= span.bottom);

            // The rules: three \hline across the table and the bars of |l|c|r|, joined down rows no
            // \hline parts. The multicolumn's {|c|} has no bar between its two columns.
            Rect[] rules = Rules(text);
            Rect[] across = rules.Where(r => r.width > r.height).OrderByDescending(r => r.yMax).ToArray();
            Rect[] bars = rules.Where(r => r.width < r.height).ToArray();
            Assert.Equal(3, across.Length);
            Assert.Equal(8, bars.Length);
            float tableLeft = across[0].xMin, tableRight = across[0].xMax;
            Assert.All(across, r => { Assert.Equal(tableLeft, r.xMin, 1); Assert.Equal(tableRight, r.xMax, 1); });
            float offsetY = text.MeshGenerator.offsetY;
            Assert.True(across[0].yMin >= offsetY - a.top - 0.5f);
            Assert.True(across[1].yMax <= offsetY - a.bottom + 0.5f && across[1].yMin >= offsetY - aaaa.top - 0.5f);
            Assert.True(across[2].yMax <= offsetY - span.bottom + 0.5f);
            float[] columns = bars.Select(r => (float)Math.Round(r.center.x)).Distinct().OrderBy(x => x).ToArray();
            Assert.Equal(4, columns.Length);
            Assert.Equal(2, bars.Count(r => Math.Round(r.center.x) == columns[1]));
            Assert.True(columns[1] > text.MeshGenerator.offsetX + aaaa.left + aaaa.width && columns[1] < text.MeshGenerator.offsetX + b.left);
            // The multicolumn is centred between the outer bars of its two columns.
            Assert.Equal((columns[0] + columns[2]) / 2f, text.MeshGenerator.offsetX + span.left + span.width / 2f, 0);
        }

        [Fact]
        public void LatexTable_InsideCenterSitsInTheMiddleOfTheBox()
        {
            UniText text = Table("\\begin{center}" + Tabular.Replace("after", "") + "\\end{center}");

            LayoutBlock block = text.Buffers.layoutBlocks[0];
            Assert.Equal((400f - block.width) / 2f, block.left, 3);
            // The first cell keeps its column's alignment, not the centre around the table.
            Assert.Equal(LineOf(text, "aaaa").left, LineOf(text, "a").left, 3);
            Rect[] rules = Rules(text).Where(r => r.width > r.height).ToArray();
            Assert.Equal(text.MeshGenerator.offsetX + block.left, rules[0].xMin, 0);
        }

        [Fact]
        public void LatexTable_AClickOnALineBelowTheTableSetsTheCaretInThatLine()
        {
            string source = Tabular + "\nlast";
            UniText text = Table(source);
            UniTextSelectable selectable = text.gameObject.AddComponent<UniTextSelectable>();
            var data = new PointerEventData(new GameObject("EventSystem").AddComponent<EventSystem>()) { button = PointerEventData.InputButton.Left };
            data.position = UniTextEditingTests.ScreenPointBefore(text, Shown(text).IndexOf("ast", StringComparison.Ordinal));
            ((IPointerDownHandler)selectable).OnPointerDown(data);
            Assert.Equal(new TextSelection(source.IndexOf("ast"), source.IndexOf("ast")), selectable.Selection);
        }

        [Fact]
        public void LatexTable_AClickOnAGlyphOfACellOfACentredTableSetsTheCaretAtThatGlyph()
        {
            string source = "top\n\\begin{center}\\begin{tabular}{|l|r|}\\hline\nox & qz \\\\\njy & wv \\\\ \\hline\n\\end{tabular}\\end{center}";
            UniText text = Table(source);
            UniTextSelectable selectable = text.gameObject.AddComponent<UniTextSelectable>();
            var data = new PointerEventData(new GameObject("EventSystem").AddComponent<EventSystem>()) { button = PointerEventData.InputButton.Left };
            foreach (string glyph in new[] { "x", "z", "y", "v" })
            {
                data.position = UniTextEditingTests.ScreenPointBefore(text, Shown(text).IndexOf(glyph, StringComparison.Ordinal));
                ((IPointerDownHandler)selectable).OnPointerDown(data);
                Assert.Equal(new TextSelection(source.IndexOf(glyph), source.IndexOf(glyph)), selectable.Selection);
            }
        }

        [Fact]
        public void LatexTable_AClickRightOfACellsTextThenTypingAddsToThatCell()
        {
            const string rows = "\\begin{tabular}{|r|l|c|}\\hline\nkiwi & 42 & blue \\\\\nfig & 7 & mauvette \\\\ \\hline\n\\end{tabular}";
            foreach (string table in new[] { rows, "\\begin{center}" + rows + "\\end{center}" })
            {
                UniText text = Table("Intro line here\n" + table + "\nOutro line");
                text.gameObject.AddComponent<UniTextSelectable>();
                UniTextEditable field = text.gameObject.AddComponent<UniTextEditable>();
                var data = new PointerEventData(new GameObject("EventSystem").AddComponent<EventSystem>()) { button = PointerEventData.InputButton.Left };
                // Past "7" and the space after it, in its cell (its column is as wide as "42"), and past "blue", a row's last cell.
                foreach ((string glyph, string typed, string after) in new[] { ("7", "x", "fig & 7 x& mauvette"), ("e", "y", "blue y\\\\") })
                {
                    PositionedGlyph last = Glyph(text, glyph + " \u2029");
                    TextLine line = text.Buffers.lines[last.line];
                    data.position = text.rectTransform.TransformPoint(new Vector2(text.MeshGenerator.offsetX + last.left + last.advance + 8f,
                        text.MeshGenerator.offsetY - (line.top + line.bottom) * 0.5f));
                    ((IPointerDownHandler)field.Selectable).OnPointerDown(data);
                    InputStandIn.TypeText(typed);
                    Host.Frame();
                    Assert.Contains(after, field.Text);
                }
            }
        }

        static List<string> WarningsOf(UniText text) => Enumerable.Range(0, text.TextProcessor.RangeCount)
            .Select(i => text.TextProcessor.GetRange(i).payload).OfType<TableCellSpec>().First().table.warnings;

        [Fact]
        public void LatexErrors_UnclosedEnvironmentsRunToTheEndBadColumnsAreWarnedUnknownCommandsStayText()
        {
            // An unclosed center runs to the end of the text, and its range says so.
            UniText text = Show(@"a \begin{center}open to the end", 400f, Style(new LatexAlignmentRule(), new AlignmentModifier()));
            Assert.Equal((400f - LineOf(text, "open to the end").width) / 2f, LineOf(text, "open to the end").left, 3);
            Assert.Contains(Enumerable.Range(0, text.TextProcessor.RangeCount).Select(i => text.TextProcessor.GetRange(i)), r => r.unclosed);

            // An unclosed tabular still lays out its cells in columns and warns.
            text = Table(@"\begin{tabular}{ll}x & y");
            Assert.Equal("x \u2029y", Shown(text));
            Assert.True(LineOf(text, "y").left > LineOf(text, "x").left + LineOf(text, "x").width);
            Assert.Equal(LineOf(text, "x").baseline, LineOf(text, "y").baseline);
            Assert.Contains(WarningsOf(text), w => w.Contains("without \\end{tabular}"));

            // A column type it does not know is warned about and read as a left column.
            text = Table(@"\begin{tabular}{l q r}x & y\end{tabular}");
            Assert.Contains(WarningsOf(text), w => w.Contains("'q'"));
            Assert.Equal(3, Enumerable.Range(0, text.TextProcessor.RangeCount).Select(i => text.TextProcessor.GetRange(i).payload)
                .OfType<TableCellSpec>().First().table.ColumnCount);

            // Commands no rule knows are left in the text as written.
            text = Show(@"\unknown{x} \textbf{y} \foo", 400f, Style(new LatexCommandRule("textbf"), new BoldModifier()),
                Style(new LatexSizeRule(), new SizeModifier()), Style(new LatexListRule(), new ListModifier()), Style(new LatexSpacingRule(), new LineGapModifier()));
            Assert.Equal(@"\unknown{x} y \foo", Shown(text));
        }
        [Fact]
        public void LatexTable_WrappingColumnsRowSpaceMultirowAndClineShapeTheRows()
        {
            UniText text = Table(@"\begin{tabular}{|p{3em}|c|}\hline
a long cell text & x \\[1em]
\multirow{2}{*}{m} & y \\ \cline{2-2}
 & zz \\ \hline
\end{tabular}");

            // The p{3em} column is 60 px wide: its cell wraps a word a line at one left edge, and
            // its row's other cell sits on the first line's baseline.
            Assert.Equal(new[] { "a ", "long ", "cell ", "text \u2029", "x \u2029" }, UniTextComponentTests.Lines(text).Take(5));
            TextLine a = LineOf(text, "a"), cell = LineOf(text, "text"), x = LineOf(text, "x");
            Assert.Equal(a.left, LineOf(text, "long").left);
            Assert.Equal(a.left, cell.left);
            Assert.Equal(a.baseline, x.baseline);
            // \\[1em] leaves 20 px below the row before the next begins.
            TextLine y = LineOf(text, "y"), zz = LineOf(text, "zz"), m = LineOf(text, "m");
            Assert.True(y.top >= cell.bottom + 20f);
            // The \multirow cell stands in the middle of its two rows.
            Assert.Equal((y.top + zz.bottom) / 2f, (m.top + m.bottom) / 2f, 0);
            Assert.True(zz.top >= y.bottom);

            // Two \hline across the table and the \cline under the second column only.
            Rect[] across = Rules(text).Where(r => r.width > r.height).OrderByDescending(r => r.yMax).ToArray();
            Assert.Equal(3, across.Length);
            Assert.Equal(across[0].width, across[2].width, 1);
            float offsetX = text.MeshGenerator.offsetX, offsetY = text.MeshGenerator.offsetY;
            Rect cline = across[1];
            Assert.True(cline.xMin > offsetX + a.left + 60f && cline.xMin < offsetX + y.left);
            Assert.InRange(cline.xMax, across[0].xMax - 1.5f, across[0].xMax);
            Assert.True(cline.yMax <= offsetY - y.bottom + 0.5f && cline.yMin >= offsetY - zz.top - 0.5f);
        }

        [Fact]
        public void LatexTable_ACaptionIsCentredAboveItsTableAndBooktabsRulesKeepTheirWeights()
        {
            UniText text = Table(@"before \begin{table}\caption{Numbers}\begin{tabular}{l|l}a & b\end{tabular}\end{table} after");

            Assert.Equal("before \u2029Table 1: Numbers\u2029a \u2029b\u2029after", Shown(text));
            TextLine caption = LineOf(text, "Table 1: Numbers");
            Assert.Equal((400f - caption.width) / 2f, caption.left, 3);
            // Half an em between the caption and its table.
            Assert.Equal(10f, caption.gapAfter, 3);
            Assert.True(LineOf(text, "a").top >= caption.bottom + 10f);

            // @{} takes the padding off the outer edges; \toprule and \bottomrule are heavier than \midrule.
            text = Table(@"\begin{tabular}{@{}lr@{}}\toprule x & y \\ \midrule long text & z \\ \bottomrule\end{tabular}");
            TextLine x = LineOf(text, "x"), z = LineOf(text, "z");
            Assert.Equal(0f, x.left);
            Rect[] rules = Rules(text).OrderByDescending(r => r.yMax).ToArray();
            Assert.Equal(3, rules.Length);
            Assert.Equal(new[] { 2f, 1f, 2f }, rules.Select(r => (float)Math.Round(r.height)).ToArray());
            Assert.Equal(z.left + z.width, rules[0].xMax - text.MeshGenerator.offsetX, 0);
            // Space above and below \midrule separates the rows.
            Assert.True(LineOf(text, "long text").top - x.bottom > rules[1].height + 5f);
        }
    }
}

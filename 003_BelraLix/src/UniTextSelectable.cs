using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;

namespace BelraLix
{
    /// <summary>
    /// Lets the text of the <see cref="UniTextBase"/> beside it be selected: a press places the
    /// caret, a drag (Shift+press) extends the selection, through the last layout. Positions are
    /// code points of the text's source (its markup included), mapped to the shown text by the text processor.
    /// </summary>
    [AddComponentMenu("BelraLix/UniText/UniText Selectable")]
    [RequireComponent(typeof(UniTextBase))]
    public class UniTextSelectable : MonoBehaviour, IPointerDownHandler, IBeginDragHandler, IDragHandler, IPointerClickHandler
    {
        [SerializeReference, Tooltip("What the command menu offers, in order; by default the project's commands.")]
        private List<TextCommandSource> commands = new List<TextCommandSource> { new ProjectCommands() };
        [SerializeField, Tooltip("The menu a secondary press or the context menu key opens; none opens no menu.")]
        private TextContextMenu contextMenu;

        [NonSerialized] internal UniTextEditable editable;
        [NonSerialized] private readonly TextMenuEntries menuEntries = new TextMenuEntries();
        [NonSerialized] private UniTextBase text;
        [NonSerialized] private TextSelection selection;
        // Whether the caret, put at a line's end, stands there rather than at the next line's start where a wrap makes
        // both one position.
        [NonSerialized] private bool upstream;

        public UniTextBase Text => text != null ? text : text = GetComponent<UniTextBase>();

        public TextSelection Selection => selection;

        public event Action<SelectionChangedArgs> SelectionChanged;

        public int CodepointCount => CountCodepoints(Text.Text);

        /// <summary>The selection's text as the user sees it: the markup of the text's styles left out, unless it shows raw.</summary>
        public string GetSelectedText() => Text.MarkupShownRaw ? GetSelectedSource() : ReadSelection(out _);

        /// <summary>The selection's source, its markup included.</summary>
        internal string GetSelectedSource()
        {
            string source = Text.Text;
            int start = CharIndex(source, selection.Min);
            return source.Substring(start, CharIndex(source, selection.Max) - start);
        }

        // Parses the whole source: gives the selection's shown text (its markup left out) and its markup, the source
        // with the opening markup of the ranges its start cuts put before it and the closing of those its end cuts
        // after it, so it parses alone as it shows.
        private string ReadSelection(out string markup)
        {
            string source = Text.Text;
            int min = CharIndex(source, selection.Min), max = CharIndex(source, selection.Max);
            using var buffers = new UniTextBuffers();
            var processor = new TextProcessor(buffers);
            processor.Parse(source.AsSpan(), Text is UniText styled ? styled.StyleList : Array.Empty<UniTextStyle>());
            List<ParsedRange> cut = CutRanges(processor, min, max);
            var text = new StringBuilder();
            AppendMarkup(text, source, cut, min, closing: false);
            text.Append(source, min, max - min);
            AppendMarkup(text, source, cut, max, closing: true);
            markup = text.ToString();
            return ShownText(buffers, processor.ShownCodepointOf(selection.Min), processor.ShownCodepointOf(selection.Max));
        }

        // The ranges whose content the source chars min..max cut (holds an edge of, not the whole), outer first.
        internal static List<ParsedRange> CutRanges(TextProcessor processor, int min, int max)
        {
            var cut = new List<ParsedRange>();
            for (int i = 0; i < processor.RangeCount; i++)
            {
                ParsedRange range = processor.GetRange(i);
                if (range.contentStart < max && range.contentEnd > min && (range.contentStart <= min || range.contentEnd >= max)) cut.Add(range);
            }
            // Outer ranges first: their opening markup comes first and their closing last.
            cut.Sort((a, b) => a.start != b.start ? a.start.CompareTo(b.start) : b.end.CompareTo(a.end));
            return cut;
        }

        // The opening markup of the cut ranges whose content starts at or before the char at, outer first, or the
        // closing markup of those whose content ends at or after it, inner first.
        private static void AppendMarkup(StringBuilder text, string source, List<ParsedRange> cut, int at, bool closing)
        {
            for (int i = 0; i < cut.Count; i++)
            {
                ParsedRange range = cut[closing ? cut.Count - 1 - i : i];
                if (closing ? range.contentEnd >= at : range.contentStart <= at)
                    text.Append(source, closing ? range.contentEnd : range.start, closing ? range.end - range.contentEnd : range.contentStart - range.start);
            }
        }

        /// <summary>
        /// The closing markup of the ranges whose content holds a source position, inner first, and their opening
        /// markup, outer first: around text typed there, they reset the styles it would inherit. With a rule, just the
        /// ranges from its outermost one in, so the markup nests, and those of other rules among them open again for
        /// the typed text and close after it. Past: the ranges of the text just before the position that reach it,
        /// the point past the rule's outermost one, and around the typed text there just the others' markup.
        /// </summary>
        internal (string before, string after, int at) MarkupAround(int position, ParseRule rule = null, bool past = false)
        {
            string source = Text.Text;
            int at = CharIndex(source, position);
            using var buffers = new UniTextBuffers();
            var processor = new TextProcessor(buffers);
            processor.Parse(source.AsSpan(), Text is UniText styled ? styled.StyleList : Array.Empty<UniTextStyle>());
            List<ParsedRange> around = CutRanges(processor, past ? at - 1 : at, at);
            int outer = rule == null ? 0 : around.FindIndex(range => processor.RuleOf(range) == rule);
            around.RemoveRange(0, outer < 0 ? around.Count : outer);
            StringBuilder close = new StringBuilder(), open = new StringBuilder();
            if (!past) AppendMarkup(close, source, around, at, closing: true);
            List<ParsedRange> others = around.FindAll(range => rule != null && processor.RuleOf(range) != rule);
            AppendMarkup(close, source, others, at, closing: false);
            AppendMarkup(open, source, others, at, closing: true);
            if (!past) AppendMarkup(open, source, around, at, closing: false);
            return (close.ToString(), open.ToString(), past && around.Count > 0 ? CountCodepoints(source.Substring(0, around[0].end)) : position);
        }

        /// <summary>
        /// Where text typed at a source caret goes, in the text's source or in the one an edit leaves: of the points
        /// between the shown characters around it (the markup there), the one inside the fewest markup ranges, the first
        /// of them, so a range's edge is outside its formatting and nothing lands inside a tag.
        /// </summary>
        internal int TypingPoint(int caret) => TypingPoint(Text.Text, caret);

        internal int TypingPoint(string source, int caret)
        {
            using var scratch = new UniTextBuffers();
            TextProcessor map = Text.ParseOf(source, scratch);
            int shown = map.ShownCodepointOf(caret), last = map.SourceCodepointOf(shown);
            int from = CharIndex(source, shown == 0 ? 0 : Math.Min(last, map.SourceCodepointOf(shown - 1) + 1)), to = CharIndex(source, last);
            int best = to, depth = int.MaxValue;
            // The points: the gap's two ends and the edges of the ranges in it.
            for (int i = -2; i < 2 * map.RangeCount; i++)
            {
                int at = i == -2 ? from : i == -1 ? to : i % 2 == 0 ? map.GetRange(i / 2).start : map.GetRange(i / 2).end;
                if (at < from || at > to) continue;
                int inside = 0;
                for (int r = 0; r < map.RangeCount; r++)
                    if (map.GetRange(r).start < at && at < map.GetRange(r).end) inside++;
                if (inside < depth) (best, depth) = (at, inside);
            }
            return CountCodepoints(source.Substring(0, best));
        }

        /// <summary>
        /// The markup among a span of source code points that a deletion of its shown text keeps: that of the ranges
        /// not wholly inside it, so no range loses one of its tags.
        /// </summary>
        internal string MarkupIn(TextRange span)
        {
            string source = Text.Text;
            using var scratch = new UniTextBuffers();
            TextProcessor map = Text.ParseOf(source, scratch);
            int from = CharIndex(source, span.start), to = CharIndex(source, span.start + span.length);
            var markup = new StringBuilder();
            for (int cp = span.start; cp < span.start + span.length; cp++)
            {
                int at = CharIndex(source, cp);
                bool whole = false;
                for (int r = 0; r < map.RangeCount; r++)
                {
                    ParsedRange range = map.GetRange(r);
                    whole |= range.start >= from && range.end <= to && range.start <= at && at < range.end;
                }
                if (!whole && map.SourceCodepointOf(map.ShownCodepointOf(cp)) != cp) markup.Append(source, at, CharIndex(source, cp + 1) - at);
            }
            return markup.ToString();
        }

        /// <summary>The shown code points start..end of the buffers' last parse, as text.</summary>
        internal static string ShownText(UniTextBuffers buffers, int start, int end)
        {
            var shown = new StringBuilder();
            for (int i = start; i < end; i++) shown.Append(char.ConvertFromUtf32(buffers.codepoints.data[i]));
            return shown.ToString();
        }

        public void SelectAll() => Select(0, CodepointCount, "select.all");

        public void ClearSelection(string userEvent = "select.clear") => Select(selection.End, selection.End, userEvent);

        /// <summary>Selects from anchor to caret, clamped to the text.</summary>
        public void Select(int anchor, int caret, string userEvent = "select") => Select(anchor, caret, userEvent, false);

        /// <summary>Selects from anchor to caret, the caret at the end of the line it ends when atLineEnd (End, a press past a line's last glyph).</summary>
        internal void Select(int anchor, int caret, string userEvent, bool atLineEnd)
        {
            upstream = atLineEnd;
            int count = CodepointCount;
            var next = new TextSelection(Mathf.Clamp(anchor, 0, count), Mathf.Clamp(caret, 0, count));
            if (next.Start == selection.Start && next.End == selection.End) return;
            TextSelection previous = selection;
            selection = next;
            SelectionChanged?.Invoke(new SelectionChangedArgs(previous, next, userEvent));
        }

        public void CopyToClipboard()
        {
            if (selection.IsCollapsed || (editable != null && !editable.IsCopyAllowed())) return;
            // The shown text as plain text and, where the selection holds markup, its markup for a field's rich paste.
            string shown = ReadSelection(out string markup);
            var plain = new ClipboardItem(ClipboardFormat.PlainText, Text.MarkupShownRaw ? GetSelectedSource() : shown);
            UniTextClipboard.Write(markup == shown ? new[] { plain } : new[] { plain, new ClipboardItem(ClipboardFormat.UniText, markup) });
        }

        /// <summary>The sources of the command menu's entries, in order.</summary>
        public List<TextCommandSource> Commands => commands;

        public TextContextMenu ContextMenu { get => contextMenu; set => contextMenu = value; }

        /// <summary>Whether this text's command menu is showing.</summary>
        public bool IsContextMenuShown => contextMenu != null && contextMenu.IsVisible && ReferenceEquals(contextMenu.PresentationOwner, this);

        /// <summary>
        /// Opens the command menu at a screen point with the entries the commands contribute now; choosing one runs
        /// its command on this text. False when there is no menu or no entry.
        /// </summary>
        public bool ShowContextMenu(TextMenuTrigger trigger, Vector2 screenPoint)
        {
            if (contextMenu == null) return false;
            var context = new TextCommandContext(this);
            menuEntries.Clear();
            foreach (TextCommandSource source in commands)
                source?.AddEntries(in context, menuEntries);
            if (menuEntries.Items.Count == 0) return false;
            bool hasTarget = TryGetContextMenuScreenRect(out Rect target);
            TextMenuEntry[] entries = menuEntries.Items.ToArray();
            contextMenu.PresentationOwner = this;
            contextMenu.Show(new TextMenuPlacement(screenPoint, target, hasTarget, trigger), entries, index =>
            {
                var now = new TextCommandContext(this);
                entries[index].Source.RunEntry(in now, entries[index].Variant);
                // An entry that keeps the menu shows it again, with the entries as they are after the run.
                if (entries[index].KeepsMenu && isActiveAndEnabled) ShowContextMenu(trigger, screenPoint);
            });
            return IsContextMenuShown;
        }

        /// <summary>Hides the command menu when it shows this text's commands.</summary>
        public void HideContextMenu()
        {
            if (IsContextMenuShown) contextMenu.Hide();
        }

        /// <summary>The screen rectangle of the selection (of the caret's line at the caret, when collapsed); false before any layout.</summary>
        public bool TryGetContextMenuScreenRect(out Rect rect)
        {
            rect = default;
            UniTextBase text = Text;
            UniTextBuffers buffers = text.Buffers;
            if (!buffers.HasLineGeometry) return false;
            // The selection counts source code points, the glyphs shown ones.
            int min = text.TextProcessor.ShownCodepointOf(selection.Min), max = text.TextProcessor.ShownCodepointOf(selection.Max);
            int caret = text.TextProcessor.ShownCodepointOf(selection.End);
            bool atLineEnd = selection.IsCollapsed && upstream;
            float xMin = float.PositiveInfinity, xMax = float.NegativeInfinity, yMin = float.PositiveInfinity, yMax = float.NegativeInfinity;
            for (int l = 0; l < buffers.lines.count && !atLineEnd; l++)
            {
                ref TextLine line = ref buffers.lines[l];
                for (int g = line.glyphStart; g < line.glyphStart + line.glyphCount; g++)
                {
                    ref PositionedGlyph glyph = ref buffers.positionedGlyphs[g];
                    bool inside = selection.IsCollapsed ? glyph.cluster == caret : glyph.cluster >= min && glyph.cluster < max;
                    if (!inside) continue;
                    xMin = Mathf.Min(xMin, glyph.left);
                    xMax = Mathf.Max(xMax, selection.IsCollapsed ? glyph.left : glyph.left + glyph.advance);
                    yMin = Mathf.Min(yMin, line.top);
                    yMax = Mathf.Max(yMax, line.bottom);
                }
            }
            if (xMin > xMax)
            {
                // A caret past the last glyph stands at the end of the last line, one put at a line's end at that line's.
                if (!selection.IsCollapsed || buffers.lines.count == 0) return false;
                ref TextLine last = ref buffers.lines[atLineEnd ? SelectionHitTest.FindLineAtCodepoint(caret, buffers.lines, true) : buffers.lines.count - 1];
                xMin = xMax = last.left + last.width;
                yMin = last.top;
                yMax = last.bottom;
            }
            rect = text.LayoutRectToScreen(xMin, yMin, xMax, yMax);
            return true;
        }

        /// <summary>The caret position under a screen point, at the start of the grapheme cluster there.</summary>
        public int HitTest(Vector2 screenPosition, Camera eventCamera) => HitTest(screenPosition, eventCamera, out _);

        private int HitTest(Vector2 screenPosition, Camera eventCamera, out bool lineEnd)
        {
            RectTransformUtility.ScreenPointToLocalPointInRectangle(Text.rectTransform, screenPosition, eventCamera, out Vector2 local);
            return CaretAt(local, out lineEnd);
        }

        // The source caret nearest a local point by the last layout, at the start of the grapheme cluster there; lineEnd
        // when it is past the last glyph of the line under the point.
        private int CaretAt(Vector2 local, out bool lineEnd)
        {
            int shown = Text.GetCaretAtLocalPoint(local, out lineEnd);
            PooledBuffer<bool> clusters = Text.Buffers.graphemes;
            while (Text.IsAnalysed && shown > 0 && shown < clusters.count - 1 && !clusters.data[shown]) shown--;
            return Mathf.Clamp(Text.TextProcessor.SourceCodepointOf(shown), 0, CodepointCount);
        }

        // The shown position of a source caret and its line in the last layout; false before a layout of the text as it is.
        private bool CaretLine(int source, out int shown, out int line)
        {
            UniTextBase text = Text;
            shown = line = 0;
            if (!text.IsAnalysed || !text.Buffers.HasLineGeometry) return false;
            shown = text.TextProcessor.ShownCodepointOf(source);
            line = SelectionHitTest.FindLineAtCodepoint(shown, text.Buffers.lines, upstream && source == selection.End);
            return true;
        }

        /// <summary>
        /// The start or the end of the line a source caret stands on, by the last layout; null before one. lineEnd when
        /// the end is the line's range end, the next line's start after a wrap.
        /// </summary>
        internal int? LineEdge(int source, bool end, out bool lineEnd)
        {
            lineEnd = false;
            if (!CaretLine(source, out _, out int index)) return null;
            TextLine line = Text.Buffers.lines[index];
            int edge = end ? SelectionHitTest.LineCaretEnd(line, Text.Buffers) : line.range.start;
            lineEnd = end && edge == line.range.End;
            return Text.TextProcessor.SourceCodepointOf(edge);
        }

        /// <summary>
        /// A caret step from a source position to the line below (above when not down), or by the lines the text's box
        /// shows for a page, at x (the caret's own x when NaN, given back, so repeated steps keep it), by the last
        /// layout: before the first line the text's start, past the last its end; null before a layout. lineEnd when the
        /// step lands past the last glyph of its line.
        /// </summary>
        internal int? LineStep(int source, bool down, bool page, ref float x, out bool lineEnd)
        {
            lineEnd = false;
            if (!CaretLine(source, out int shown, out int index)) return null;
            UniTextBase text = Text;
            UniTextBuffers buffers = text.Buffers;
            TextLine line = buffers.lines[index];
            if (float.IsNaN(x))
            {
                x = line.left + line.width;
                for (int g = line.glyphStart; g < line.glyphStart + line.glyphCount; g++)
                    if (buffers.positionedGlyphs[g].cluster == shown) { x = buffers.positionedGlyphs[g].left; break; }
            }
            int lines = page ? Math.Max(1, (int)(text.rectTransform.rect.height / Math.Max(1f, line.bottom - line.top))) : 1;
            int target = index + (down ? lines : -lines);
            if (target < 0) return 0;
            if (target >= buffers.lines.count) return CodepointCount;
            TextLine to = buffers.lines[target];
            return CaretAt(new Vector2(text.MeshGenerator.offsetX + x, text.MeshGenerator.offsetY - (to.top + to.bottom) * 0.5f), out lineEnd);
        }

        /// <summary>
        /// A caret step from a source position, back or forward, over a grapheme cluster or, with word, to the
        /// next word boundary past white space: where the caret stops, and the source code points passed (what
        /// Backspace and Delete remove; markup around them stays). By the text's analysis while it is current, else
        /// by the segmenter over the shown text of a parse of the source; past the last shown cluster the caret goes
        /// to the source's edge.
        /// </summary>
        internal (int caret, TextRange passed) Step(int source, bool forward, bool word)
        {
            UniTextBase text = Text;
            using var scratch = new UniTextBuffers();
            TextProcessor map = text.ParseOf(text.Text, scratch);
            bool analysed = text.IsAnalysed;
            UniTextBuffers buffers = analysed ? text.Buffers : scratch;
            int[] cps = buffers.codepoints.data;
            int count = buffers.codepoints.count;
            bool[] boundaries = analysed ? (word ? buffers.words : buffers.graphemes).data : TextProcessor.Boundaries(cps.AsSpan(0, count).ToArray(), word);
            int from = map.ShownCodepointOf(source), at = from;
            while (forward ? at < count : at > 0)
            {
                int start = at;
                do at += forward ? 1 : -1;
                while (at > 0 && at < count && !boundaries[at]);
                if (!word || UniTextWordBurst.ClassOf(cps[Math.Min(start, at)]) != WordCharClass.Whitespace) break;
            }
            int min = Math.Min(from, at), max = Math.Max(from, at);
            if (min == max) return (forward ? CodepointCount : 0, new TextRange(source, 0));
            int passedStart = map.SourceCodepointOf(min);
            return (map.SourceCodepointOf(at), new TextRange(passedStart, map.SourceCodepointOf(max - 1) + 1 - passedStart));
        }

        void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            editable?.Focus();
            int caret = HitTest(eventData.position, eventData.pressEventCamera, out bool lineEnd);
            bool extend = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
            Select(extend ? selection.Start : caret, caret, "select.pointer", lineEnd);
        }

        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Right) ShowContextMenu(TextMenuTrigger.Pointer, eventData.position);
        }

        void IBeginDragHandler.OnBeginDrag(PointerEventData eventData) { }

        void IDragHandler.OnDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            int caret = HitTest(eventData.position, eventData.pressEventCamera, out bool lineEnd);
            Select(selection.Start, caret, "select.pointer", lineEnd);
        }

        internal static int CountCodepoints(string source)
        {
            int count = 0;
            for (int i = 0; i < source.Length; i++, count++)
                if (char.IsHighSurrogate(source[i]) && i + 1 < source.Length && char.IsLowSurrogate(source[i + 1])) i++;
            return count;
        }

        /// <summary>The char index of a code point index, the length past the end.</summary>
        internal static int CharIndex(string source, int codepoint)
        {
            int i = 0;
            for (int cp = 0; cp < codepoint && i < source.Length; cp++)
                i += char.IsHighSurrogate(source[i]) && i + 1 < source.Length && char.IsLowSurrogate(source[i + 1]) ? 2 : 1;
            return i;
        }
    }
}

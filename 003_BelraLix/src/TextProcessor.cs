using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// A text's engine. A pass parses the source with the styles' rules into markup ranges and the
    /// shown code points (<see cref="Parse"/>), applies the modifiers to the ranges
    /// (<see cref="ApplyModifiers"/>), analyses the code points paragraph by paragraph (bidi levels, scripts, break
    /// opportunities, grapheme and word boundaries) and shapes them (<see cref="Shape"/>), then lays the glyphs out in lines
    /// (<see cref="Layout"/>). Layout runs again alone when only the size or the box changed, and
    /// the fit members search the size that fits a box.
    /// </summary>
    public sealed partial class TextProcessor
    {
        /// <summary>The step the size search of auto-fit works in, in pixels.</summary>
        public const float FitSizeStep = 0.25f;

        private readonly UniTextBuffers buffers;
        private readonly PooledList<ParsedRange> ranges = new PooledList<ParsedRange>();
        private readonly List<AppliedRange> applied = new List<AppliedRange>();
        private readonly List<ParseRule> rules = new List<ParseRule>();
        private readonly List<float> lineGaps = new List<float>();
        private readonly List<float> lineReserves = new List<float>();
        private readonly List<(int start, int end, Color32 color)> chromed = new List<(int start, int end, Color32 color)>();
        private IReadOnlyList<UniTextStyle> styles;
        private UniTextFontProvider fonts;
        private FitBudgets budgets = FitBudgets.Identity;
        private float[] clusterWidths = Array.Empty<float>();
        private float[] clusterSpacing = Array.Empty<float>();
        private float[] prefixWidths = Array.Empty<float>();
        private bool[] whitespace = Array.Empty<bool>();
        private float widestWordEm;
        private int sourceVersion;

        public TextProcessor(UniTextBuffers buffers)
        {
            this.buffers = buffers ?? throw new ArgumentNullException(nameof(buffers));
        }

        /// <summary>Raised after shaping, before layout; a handler may add blocks and frames.</summary>
        public OrderedEvent Shaped { get; } = new OrderedEvent();

        /// <summary>Raised for every line before it is placed; handlers may change its alignment.</summary>
        public OrderedEvent<LineStyleContext> OnResolveLineStyle { get; } = new OrderedEvent<LineStyleContext>();

        /// <summary>Raised for every line once its glyphs are known; handlers may change its height or add room.</summary>
        public OrderedEvent<LineHeightContext> OnCalculateLineHeight { get; } = new OrderedEvent<LineHeightContext>();

        /// <summary>The laid-out content's box in layout space.</summary>
        public Rect LayoutBounds { get; private set; }

        /// <summary>The font provider the last shaping used.</summary>
        public UniTextFontProvider Fonts => fonts;

        // ------------------------------------------------------------------ parsing

        /// <summary>
        /// Finds the markup of the styles' rules in the source and keeps the shown code points:
        /// markup is left out, a markup range's replacement shows in its place, and a backslash
        /// before a char a rule can escape shows that char as text. The markup ranges reaching into the source chars
        /// revealed keep their markup in the shown text, coloured by the most specific chrome rule matching it.
        /// </summary>
        public void Parse(ReadOnlySpan<char> source, IReadOnlyList<UniTextStyle> styles, (int start, int end)? revealed = null,
            IReadOnlyList<ChromeRule> chrome = null)
        {
            this.styles = styles ?? Array.Empty<UniTextStyle>();
            ranges.FakeClear();
            applied.Clear();
            rules.Clear();
            var ruleOf = new List<int>();
            var snapshot = new TextSnapshot(null, ++sourceVersion);
            for (int s = 0; s < this.styles.Count; s++)
            {
                ParseRule rule = this.styles[s]?.rule;
                if (rule == null || rules.Contains(rule)) continue;
                rule.BeginParse(snapshot);
                rules.Add(rule);
            }
            // Highest priority first; equal priorities keep their style order.
            var order = new List<int>();
            for (int r = 0; r < rules.Count; r++) order.Add(r);
            order.Sort((a, b) => rules[b].Priority != rules[a].Priority ? rules[b].Priority.CompareTo(rules[a].Priority) : a.CompareTo(b));

            for (int i = 0; i < source.Length;)
            {
                if (TryEscape(source, i, order, ruleOf)) { i += 2; continue; }
                bool matched = false;
                foreach (int r in order)
                {
                    string triggers = rules[r].MarkupTriggers;
                    if (triggers != null && triggers.IndexOf(source[i]) < 0) continue;
                    int before = ranges.Count;
                    int end = rules[r].TryMatch(source, i, ranges);
                    while (ruleOf.Count < ranges.Count) ruleOf.Add(r);
                    if (end > i || ranges.Count > before)
                    {
                        i = Math.Max(end, i + 1);
                        matched = true;
                        break;
                    }
                }
                if (!matched) i++;
            }
            foreach (int r in order)
            {
                rules[r].Finalize(source, ranges);
                while (ruleOf.Count < ranges.Count) ruleOf.Add(r);
            }
            BuildShownText(source, ruleOf, revealed, chrome);
        }

        private bool TryEscape(ReadOnlySpan<char> source, int i, List<int> order, List<int> ruleOf)
        {
            if (i + 1 >= source.Length) return false;
            foreach (int r in order)
            {
                if (rules[r].EscapePrefix != source[i] || !rules[r].IsEscapable(source[i + 1])) continue;
                ranges.Add(ParsedRange.Markup(i, i + 1, null));
                ruleOf.Add(-1);
                return true;
            }
            return false;
        }

        // Leaves the markup out: each range's markup pieces are cut (where pieces overlap, a later
        // one cuts what is left past the one before) and replacements are inserted where their markup was. A revealed
        // range keeps its markup, which its chrome colours.
        private void BuildShownText(ReadOnlySpan<char> source, List<int> ruleOf, (int start, int end)? revealed, IReadOnlyList<ChromeRule> chrome)
        {
            bool Shows(in ParsedRange range) => revealed is (int from, int to) && range.start <= to && range.end >= from;
            var cuts = new List<Cut>();
            for (int i = 0; i < ranges.Count; i++)
            {
                ref ParsedRange range = ref ranges[i];
                if (Shows(in range)) continue;
                if (range.contentStart == range.end && range.contentEnd == range.end)
                {
                    cuts.Add(new Cut { start = range.start, end = range.end, replacement = ReplacementFor(in range, ruleOf[i]), range = i });
                }
                else
                {
                    if (range.contentStart > range.start) cuts.Add(new Cut { start = range.start, end = range.contentStart, range = -1 });
                    if (range.end > range.contentEnd) cuts.Add(new Cut { start = range.contentEnd, end = range.end, range = -1 });
                }
            }
            cuts.Sort((a, b) => a.start != b.start ? a.start.CompareTo(b.start) : b.end.CompareTo(a.end));

            var shown = new StringBuilder(source.Length);
            var charAt = new int[source.Length + 1];
            var replacedAt = new Dictionary<int, (int start, int end)>();
            // Where a cut's replacement goes: content that starts at a cut holds its replacement, and
            // content that ends at one ends before it.
            var beforeCut = new Dictionary<int, int>();
            var standsBefore = new List<(int start, int end, int shown)>();
            int position = 0;
            foreach (Cut cut in cuts)
            {
                if (cut.end <= position) continue;
                for (; position < cut.start; position++)
                {
                    charAt[position] = shown.Length;
                    shown.Append(source[position]);
                }
                int insertedAt = shown.Length;
                beforeCut.TryAdd(cut.start, insertedAt);
                // A replacement stands before its markup (a cell's break at its line's end), but one that starts a line
                // and breaks none (a list item's label), which stands where the text after it does.
                bool lineStart = insertedAt == 0 || UnicodeData.IsMandatoryBreakChar(shown[insertedAt - 1]);
                if (!string.IsNullOrEmpty(cut.replacement) && (!lineStart || UnicodeData.IsMandatoryBreakChar(cut.replacement[0])))
                    standsBefore.Add((position, cut.end, insertedAt));
                if (!string.IsNullOrEmpty(cut.replacement)) shown.Append(cut.replacement);
                if (cut.range >= 0) replacedAt[cut.range] = (insertedAt, shown.Length);
                for (; position < cut.end; position++) charAt[position] = shown.Length;
            }
            for (; position < source.Length; position++)
            {
                charAt[position] = shown.Length;
                shown.Append(source[position]);
            }
            charAt[source.Length] = shown.Length;

            // Code points of the shown text, and the code point index of every shown char.
            string text = shown.ToString();
            var cpAt = new int[text.Length + 1];
            PooledBuffer.EnsureCapacity(ref buffers.codepoints, text.Length);
            buffers.codepoints.count = 0;
            for (int i = 0; i < text.Length;)
            {
                int cp = (int)UnicodeData.DecodeAt(text, i, out int length);
                cpAt[i] = buffers.codepoints.count;
                if (length == 2) cpAt[i + 1] = buffers.codepoints.count;
                PooledBuffer.Add(ref buffers.codepoints, cp);
                i += length;
            }
            cpAt[text.Length] = buffers.codepoints.count;
            MapSource(source, charAt, cpAt, standsBefore);
            chromed.Clear();
            for (int i = 0; i < ranges.Count && chrome != null; i++)
            {
                ref ParsedRange range = ref ranges[i];
                ChromeRule rule = Shows(in range) ? ChromeRule.MostSpecific(chrome, ruleOf[i] < 0 ? null : rules[ruleOf[i]], this.styles) : null;
                if (rule == null) continue;
                chromed.Add((cpAt[charAt[range.start]], cpAt[charAt[range.contentStart]], rule.Color));
                chromed.Add((cpAt[charAt[range.contentEnd]], cpAt[charAt[range.end]], rule.Color));
            }

            for (int i = 0; i < ranges.Count; i++)
            {
                ref ParsedRange range = ref ranges[i];
                int style = ruleOf[i];
                if (style < 0 || rules[style].IsStandalone || (!range.HasContent && range.payload == null)) continue;
                int start, end;
                if (range.selfClosing)
                {
                    if (!replacedAt.TryGetValue(i, out var inserted)) continue;
                    (start, end) = (cpAt[inserted.start], cpAt[inserted.end]);
                }
                else
                {
                    int contentEnd = Math.Min(range.contentEnd, source.Length);
                    start = cpAt[beforeCut.TryGetValue(range.contentStart, out int before) ? before : charAt[range.contentStart]];
                    end = cpAt[beforeCut.TryGetValue(contentEnd, out before) ? before : charAt[contentEnd]];
                }
                applied.Add(new AppliedRange { rule = rules[style], sourceStart = range.start, sourceEnd = range.end,
                    range = new TextRange(start, end - start), parameter = range.parameter, payload = range.payload });
            }
            // Outer ranges first, so a nested range's values win over its container's.
            applied.Sort((a, b) => a.sourceStart != b.sourceStart ? a.sourceStart.CompareTo(b.sourceStart) : b.sourceEnd.CompareTo(a.sourceEnd));
        }

        /// <summary>The markup ranges the last parse found, in source char indices.</summary>
        public int RangeCount => ranges.Count;

        public ParsedRange GetRange(int index) => ranges[index];

        // ------------------------------------------------------------------ modifiers

        /// <summary>
        /// Applies every style's modifiers to its rule's ranges (a style without a rule to the whole
        /// text), outer ranges before the ranges they contain.
        /// </summary>
        public void ApplyModifiers()
        {
            int count = buffers.codepoints.count;
            // Made before the cycle starts, so the colours of shown markup have a value per code point.
            PooledArrayAttribute<Color32?> colors = chromed.Count > 0 ? buffers.GetOrCreateAttributeData<PooledArrayAttribute<Color32?>>(AttributeKeys.Color) : null;
            buffers.BeginCycle(count);
            foreach (UniTextStyle style in styles)
            {
                if (style?.modifiers == null) continue;
                foreach (BaseModifier modifier in style.modifiers)
                    if (modifier != null && modifier.IsInitialized) modifier.RunBeforeApply();
            }
            foreach (UniTextStyle style in styles)
            {
                if (style?.rule != null || style?.modifiers == null) continue;
                var whole = new RangeApplyContext(new TextRange(0, count), style.parameter, null);
                foreach (BaseModifier modifier in style.modifiers)
                    if (modifier != null && modifier.IsInitialized) modifier.Apply(in whole);
            }
            foreach (AppliedRange range in applied)
            {
                var context = new RangeApplyContext(range.range, range.parameter, range.payload, new RangeIdentity(range.sourceStart, range.sourceEnd), sourceVersion);
                foreach (UniTextStyle style in styles)
                {
                    if (style?.rule != range.rule || style.modifiers == null) continue;
                    foreach (BaseModifier modifier in style.modifiers)
                        if (modifier != null && modifier.IsInitialized) modifier.Apply(in context);
                }
            }
            foreach ((int start, int end, Color32 color) in chromed) colors.FillRange(new TextRange(start, end - start), color);
        }

        // ------------------------------------------------------------------ analysis and shaping

        /// <summary>
        /// Resolves bidi levels and paragraphs in the direction asked (0 left to right, 1 right to
        /// left, 2 detected), scripts, break opportunities and grapheme and word boundaries, then shapes the code points with
        /// the fonts, taking the weight, slant, font, language and features the modifiers set.
        /// </summary>
        public void Shape(UniTextFontProvider fonts, int direction)
        {
            this.fonts = fonts ?? throw new ArgumentNullException(nameof(fonts));
            int count = buffers.codepoints.count;
            int[] cps = buffers.codepoints.data ?? Array.Empty<int>();
            PooledBuffer.EnsureCapacity(ref buffers.levels, count);
            PooledBuffer.EnsureCapacity(ref buffers.scripts, count);
            PooledBuffer.EnsureCapacity(ref buffers.breaks, count + 1);
            PooledBuffer.EnsureCapacity(ref buffers.graphemes, count + 1);
            PooledBuffer.EnsureCapacity(ref buffers.words, count + 1);
            buffers.levels.count = buffers.scripts.count = count;
            buffers.breaks.count = buffers.graphemes.count = buffers.words.count = count + 1;
            buffers.paragraphs.count = 0;
            if (count > 0)
            {
                Analyze(cps, count, direction);
            }
            else
            {
                PooledBuffer.Add(ref buffers.paragraphs, new BidiParagraph(0, -1, (byte)(direction == 1 ? 1 : 0)));
                buffers.breaks.data[0] = LineBreakType.Mandatory;
                buffers.graphemes.data[0] = buffers.words.data[0] = true;
            }

            // Weight, slant, font and language per code point, from the modifiers' attributes.
            var weights = new short[count];
            var italics = new bool[count];
            PooledArrayAttribute<byte> bold = buffers.GetAttributeData<PooledArrayAttribute<byte>>(AttributeKeys.Bold);
            PooledArrayAttribute<byte> italic = buffers.GetAttributeData<PooledArrayAttribute<byte>>(AttributeKeys.Italic);
            for (int i = 0; i < count; i++)
            {
                if (bold != null && i < bold.Count && bold[i] != 0) weights[i] = 700;
                if (italic != null && i < italic.Count && italic[i] != 0) italics[i] = true;
            }
            ReadOnlySpan<int> requested = Values(buffers.GetAttributeData<PooledArrayAttribute<int>>(AttributeKeys.Font), count);
            ReadOnlySpan<byte> languages = Values(buffers.GetAttributeData<PooledArrayAttribute<byte>>(AttributeKeys.Language), count);

            ShapePayload shaped = TextShaper.Shape(fonts, cps.AsSpan(0, count), buffers.levels.AsSpan(), buffers.scripts.AsSpan(),
                requested, languages, weights, italics, buffers.fontFeatures.AsSpan().Slice(0, Math.Min(count, buffers.fontFeatures.count)),
                buffers.graphemes.AsSpan(), 400, false, 0, null);
            buffers.runs.count = 0;
            buffers.shapedGlyphs.count = 0;
            PooledBuffer.AddRange(ref buffers.runs, shaped.runs.AsSpan(0, shaped.runCount));
            PooledBuffer.AddRange(ref buffers.shapedGlyphs, (shaped.glyphs ?? Array.Empty<ShapedGlyph>()).AsSpan(0, shaped.glyphCount));
            shaped.Return();

            PrepareBlocks();
            Shaped.Invoke();
        }

        private static ReadOnlySpan<T> Values<T>(PooledArrayAttribute<T> attribute, int count) =>
            attribute == null || attribute.Count < count ? ReadOnlySpan<T>.Empty : attribute.buffer.data.AsSpan(0, count);

        /// <summary>The bidi paragraph holding the code point.</summary>
        public int ParagraphAt(int codepoint)
        {
            for (int p = 0; p < buffers.paragraphs.count; p++)
                if (codepoint <= buffers.paragraphs.data[p].endIndex) return p;
            return Math.Max(0, buffers.paragraphs.count - 1);
        }

        // ------------------------------------------------------------------ blocks and frames

        private void PrepareBlocks()
        {
            buffers.layoutBlocks.count = 0;
            buffers.layoutFrames.Clear();
        }

        /// <summary>
        /// A block of its own over the code points (a table, say), whose owner sizes and arranges its
        /// frames; lines of the text around it flow above and below it.
        /// </summary>
        public int AddBlock(ILayoutBlockOwner owner, int cpStart, int cpEnd, HorizontalAlignment? alignment, bool rtl)
        {
            PooledBuffer.Add(ref buffers.layoutBlocks, new LayoutBlock
            {
                cpStart = cpStart, cpEnd = cpEnd, alignment = alignment, rtl = rtl, owner = owner,
                frameStart = buffers.layoutFrames.count, frameCount = 0,
            });
            return buffers.layoutBlocks.count - 1;
        }

        /// <summary>A frame of the block over the code points; frames of a block must be added together, in order.</summary>
        public int AddFrame(int block, int cpStart, int cpEnd)
        {
            ref LayoutBlock owner = ref buffers.layoutBlocks.data[block];
            if (owner.frameStart + owner.frameCount != buffers.layoutFrames.count)
                throw new InvalidOperationException("A block's frames must be added one after another.");
            buffers.layoutFrames.Add(new LayoutFrame { block = block, cpStart = cpStart, cpEnd = cpEnd });
            owner.frameCount++;
            return buffers.layoutFrames.count - 1;
        }

        // ------------------------------------------------------------------ layout

        /// <summary>Room added below the line, from an <see cref="OnCalculateLineHeight"/> handler.</summary>
        public void AddLineGap(int line, float pixels)
        {
            while (lineGaps.Count <= line) lineGaps.Add(0f);
            lineGaps[line] += pixels;
        }

        /// <summary>The least height the line takes, from an <see cref="OnCalculateLineHeight"/> handler.</summary>
        public void ReserveLineSpace(int line, float pixels)
        {
            while (lineReserves.Count <= line) lineReserves.Add(0f);
            lineReserves[line] = Math.Max(lineReserves[line], pixels);
        }

        /// <summary>
        /// Lays the shaped glyphs out in lines at the settings' size and box: lines break at break
        /// opportunities where they would overflow the width (mid-word only when a word alone does),
        /// and always after a mandatory break; each line is ordered visually, aligned and stacked.
        /// </summary>
        public void Layout(in TextProcessSettings settings)
        {
            if (fonts == null) throw new InvalidOperationException("Shape the text before laying it out.");
            buffers.shapingFontSize = settings.fontSize;
            buffers.lines.Clear();
            buffers.positionedGlyphs.count = 0;
            lineGaps.Clear();
            lineReserves.Clear();
            MeasureClusters(settings);

            float wrapWidth = settings.wordWrap && settings.width > 0f ? settings.width : float.PositiveInfinity;
            float y = 0f, right = 0f;
            for (int b = 0; b < buffers.layoutBlocks.count; b++) ArrangeBlock(b, settings.width);

            // The text's own lines, in no frame (-1), flow around the blocks in code point order.
            var root = new ParagraphBox(ParagraphBox.Root.frame, settings.width, 0f);
            int position = 0, count = buffers.codepoints.count;
            int nextBlock = 0;
            while (true)
            {
                int stop = nextBlock < buffers.layoutBlocks.count ? buffers.layoutBlocks.data[nextBlock].cpStart : count;
                if (position < stop || (position == 0 && count == 0))
                    y = LayOutLines(in root, position, stop, 0f, wrapWidth, y, settings, ref right);
                if (nextBlock >= buffers.layoutBlocks.count) break;
                y = LayOutBlock(nextBlock, y, settings, ref right);
                position = Math.Max(stop, buffers.layoutBlocks.data[nextBlock].cpEnd);
                nextBlock++;
                if (position >= count && nextBlock >= buffers.layoutBlocks.count) break;
            }
            LayoutBounds = new Rect(0f, 0f, right, y);
        }

        private float LayOutBlock(int b, float y, in TextProcessSettings settings, ref float right)
        {
            ref LayoutBlock block = ref buffers.layoutBlocks.data[b];
            block.top = y;
            block.left = BlockLeft(b, settings);
            float bottom = y;
            for (int f = block.frameStart; f < block.frameStart + block.frameCount; f++)
            {
                ref LayoutFrame frame = ref buffers.layoutFrames[f];
                frame.top = y + frame.boxY;
                frame.y = frame.boxY;
                frame.lineStart = buffers.lines.count;
                float width = frame.right > frame.left ? frame.right - frame.left : block.width;
                frame.left += block.left;
                frame.right += block.left;
                float frameRight = 0f;
                float end = LayOutLines(new ParagraphBox(f, width, frame.top), frame.cpStart, frame.cpEnd, frame.left,
                    settings.wordWrap ? width : float.PositiveInfinity, frame.top, settings, ref frameRight);
                frame.lineCount = buffers.lines.count - frame.lineStart;
                frame.boxHeight = Math.Max(frame.boxHeight, end - frame.top);
                bottom = Math.Max(bottom, frame.top + frame.boxHeight);
                right = Math.Max(right, frame.left + frameRight);
            }
            block.height = bottom - y;
            return PlaceFrames(b, y, bottom);
        }

        private void ArrangeBlock(int b, float availableWidth)
        {
            ref LayoutBlock block = ref buffers.layoutBlocks.data[b];
            for (int f = block.frameStart; f < block.frameStart + block.frameCount; f++)
            {
                ref LayoutFrame frame = ref buffers.layoutFrames[f];
                frame.minContent = WidestWord(frame.cpStart, frame.cpEnd);
                frame.maxContent = Width(frame.cpStart, frame.cpEnd);
            }
            if (block.owner == null)
            {
                block.width = availableWidth;
                return;
            }
            block.owner.MeasureBlock(buffers, b, out _, out _);
            block.owner.ArrangeBlock(buffers, b, availableWidth);
        }

        // Lays the code points start..end out as lines of the box's frame at its left edge and
        // returns the y below the last.
        private float LayOutLines(in ParagraphBox box, int start, int end, float left, float wrapWidth, float y,
            in TextProcessSettings settings, ref float right)
        {
            LineBreakType[] breaks = buffers.breaks.data;
            int lineStart = start;
            while (true)
            {
                float indent = LineIndent(lineStart, settings.fontSize, out float shift);
                int lineEnd = FindLineEnd(lineStart, end, wrapWidth - indent, breaks);
                y = PlaceLine(box.frame, lineStart, lineEnd, left + shift, box.width - indent, y, settings, ref right);
                if (lineEnd >= end) break;
                lineStart = lineEnd;
            }
            return y;
        }

        private int FindLineEnd(int start, int end, float wrapWidth, LineBreakType[] breaks)
        {
            int candidate = -1;
            for (int k = start + 1; k <= end; k++)
            {
                if (k < end && breaks[k] == LineBreakType.Mandatory) return k;
                if (k == end) break;
                if (breaks[k] == LineBreakType.Optional)
                {
                    if (Width(start, TrimEnd(start, k)) > wrapWidth && candidate > start) return candidate;
                    candidate = k;
                }
                else if (Width(start, k) > wrapWidth + 0.001f && candidate < 0 && k - 1 > start && !whitespace[k - 1])
                {
                    // A word wider than the line alone breaks before the char that overflows.
                    if (Width(start, NextOpportunity(k, end, breaks)) > wrapWidth) return k - 1;
                }
            }
            if (candidate > start && Width(start, TrimEnd(start, end)) > wrapWidth) return candidate;
            return end;
        }

        private static int NextOpportunity(int k, int end, LineBreakType[] breaks)
        {
            while (k < end && breaks[k] == LineBreakType.None) k++;
            return k;
        }

        private int TrimEnd(int start, int end)
        {
            while (end > start && whitespace[end - 1]) end--;
            return end;
        }

        private float Width(int start, int end) => end > start ? prefixWidths[end] - prefixWidths[start] : 0f;

        private float WidestWord(int start, int end)
        {
            float widest = 0f;
            int wordStart = start;
            LineBreakType[] breaks = buffers.breaks.data;
            for (int k = start + 1; k <= end; k++)
            {
                if (k < end && breaks[k] == LineBreakType.None) continue;
                widest = Math.Max(widest, Width(wordStart, TrimEnd(wordStart, k)));
                wordStart = k;
            }
            return widest;
        }

        // Each cluster's width at the settings' size with letter spacing, its prefix sums, and
        // which code points are white space.
        private void MeasureClusters(in TextProcessSettings settings)
        {
            int count = buffers.codepoints.count;
            if (clusterWidths.Length < count + 1)
            {
                clusterWidths = new float[count + 1];
                clusterSpacing = new float[count + 1];
                prefixWidths = new float[count + 1];
                whitespace = new bool[count + 1];
            }
            Array.Clear(clusterWidths, 0, count + 1);
            for (int i = 0; i < count; i++) whitespace[i] = IsWhitespace(buffers.codepoints.data[i]);
            PooledArrayAttribute<float> spacing = buffers.GetAttributeData<PooledArrayAttribute<float>>(AttributeKeys.LetterSpacing);
            float tracking = settings.letterSpacingEm + budgets.trackingEm;
            widestWordEm = 0f;
            for (int g = 0; g < buffers.shapedGlyphs.count; g++)
            {
                ref ShapedGlyph glyph = ref buffers.shapedGlyphs.data[g];
                if ((uint)glyph.cluster >= (uint)count) continue;
                clusterWidths[glyph.cluster] += Advance(in glyph, settings.fontSize);
            }
            for (int i = 0; i < count; i++)
            {
                float size = SizeAt(i, settings.fontSize);
                float extra = tracking + (spacing != null && i < spacing.Count ? spacing[i] : 0f);
                clusterSpacing[i] = IsControl(buffers.codepoints.data[i]) ? 0f : extra * size;
                clusterWidths[i] += clusterSpacing[i];
                prefixWidths[i + 1] = prefixWidths[i] + clusterWidths[i];
            }
        }

        /// <summary>The glyph's advance in pixels; a control or separator takes no room.</summary>
        private float Advance(in ShapedGlyph glyph, float baseSize)
        {
            int cp = buffers.codepoints.data[glyph.cluster];
            return IsControl(cp) ? 0f : glyph.advanceX * SizeAt(glyph.cluster, baseSize);
        }

        /// <summary>The font size of the code point in pixels: the size a modifier set, else the base size.</summary>
        internal float SizeAt(int codepoint, float baseSize)
        {
            PooledArrayAttribute<UnitValue> sizes = buffers.GetAttributeData<PooledArrayAttribute<UnitValue>>(AttributeKeys.Size);
            if (sizes == null || codepoint >= sizes.Count) return baseSize;
            UnitValue size = sizes[codepoint];
            switch (size.unit)
            {
                case UnitKind.Percent: return size.value == 0f ? baseSize : baseSize * size.value / 100f;
                case UnitKind.Em: return size.value == 0f ? baseSize : baseSize * size.value;
                case UnitKind.Delta: return Math.Max(0f, baseSize + size.value);
                default: return size.value > 0f ? size.value : baseSize;
            }
        }

        private static bool IsWhitespace(int cp) => cp == ' ' || cp == '\t' || cp == 0x3000 || (cp >= 0x2000 && cp <= 0x200A) || cp == 0x205F || IsControl(cp);

        private static bool IsControl(int cp) => cp < 0x20 || cp == 0x7F || cp == 0x85 || cp == 0x2028 || cp == 0x2029 || (cp >= 0x200B && cp <= 0x200F) || cp == 0xFEFF;

        private float PlaceLine(int frame, int start, int end, float left, float boxWidth, float top, in TextProcessSettings settings, ref float right)
        {
            int lineIndex = buffers.lines.count;
            int paragraph = ParagraphAt(start);
            byte level = buffers.paragraphs.count > 0 ? buffers.paragraphs.data[paragraph].baseLevel : (byte)0;

            // The line's glyphs in logical order: a right-to-left run's glyphs come reversed from
            // the shaper and are turned back.
            var order = new List<int>();
            var glyphLevels = new List<byte>();
            for (int r = 0; r < buffers.runs.count; r++)
            {
                ref ShapedRun run = ref buffers.runs.data[r];
                if (run.range.End <= start || run.range.start >= end) continue;
                bool reversed = (run.level & 1) != 0;
                for (int k = 0; k < run.glyphCount; k++)
                {
                    int g = run.glyphStart + (reversed ? run.glyphCount - 1 - k : k);
                    int cluster = buffers.shapedGlyphs.data[g].cluster;
                    if (cluster < start || cluster >= end) continue;
                    order.Add(g);
                    // L1: trailing white space takes the paragraph's level.
                    glyphLevels.Add(cluster >= TrimEnd(start, end) ? level : run.level);
                }
            }
            ReorderVisually(order, glyphLevels);

            // Size: the tallest font on the line, or the base font on an empty line.
            float ascent = 0f, descent = 0f, height = 0f, maxSize = 0f;
            foreach (int g in order) Measure(in buffers.shapedGlyphs.data[g], settings.fontSize, ref ascent, ref descent, ref height, ref maxSize);
            if (order.Count == 0)
            {
                var probe = new ShapedGlyph { fontId = 0, cluster = Math.Min(start, Math.Max(0, buffers.codepoints.count - 1)) };
                Measure(in probe, settings.fontSize, ref ascent, ref descent, ref height, ref maxSize);
            }
            float spacing = settings.lineSpacing > 0f ? settings.lineSpacing : 1f;
            var heightContext = new LineHeightContext
            {
                lineIndex = lineIndex, startCluster = start, endCluster = end, fontSize = maxSize,
                ascent = ascent, descent = descent, height = Math.Max(height, ascent + descent) * spacing,
            };
            OnCalculateLineHeight.Invoke(ref heightContext);
            float lineHeight = Math.Max(heightContext.height, lineIndex < lineReserves.Count ? lineReserves[lineIndex] : 0f);

            buffers.lines.Add(new TextLine { range = new TextRange(start, end - start), frame = frame, paragraph = paragraph, level = level });
            var styleContext = new LineStyleContext { lineIndex = lineIndex, startCluster = start, endCluster = end, alignment = AlignmentAt(start, settings.alignment) };
            OnResolveLineStyle.Invoke(ref styleContext);

            int contentEnd = TrimEnd(start, end);
            float contentWidth = Width(start, contentEnd);
            float lineWidth = Width(start, end);
            float available = float.IsInfinity(boxWidth) || boxWidth <= 0f ? contentWidth : boxWidth;
            bool rtl = (level & 1) != 0;
            HorizontalAlignment alignment = styleContext.alignment;
            if (alignment == HorizontalAlignment.Start) alignment = rtl ? HorizontalAlignment.Right : HorizontalAlignment.Left;
            else if (alignment == HorizontalAlignment.End) alignment = rtl ? HorizontalAlignment.Left : HorizontalAlignment.Right;
            bool lastOfParagraph = end >= buffers.codepoints.count || (end > 0 && buffers.breaks.data[end] == LineBreakType.Mandatory)
                || end > buffers.paragraphs.data[paragraph].endIndex;
            float justify = 0f;
            if (alignment == HorizontalAlignment.Justified)
            {
                int spaces = 0;
                for (int i = start; i < contentEnd; i++) if (buffers.codepoints.data[i] == ' ') spaces++;
                if (!lastOfParagraph && spaces > 0 && available > contentWidth) justify = (available - contentWidth) / spaces;
                alignment = rtl ? HorizontalAlignment.Right : HorizontalAlignment.Left;
            }
            float trailing = lineWidth - contentWidth;
            float x = alignment == HorizontalAlignment.Right ? available - contentWidth
                : alignment == HorizontalAlignment.Center ? (available - contentWidth) * 0.5f : 0f;
            // Right to left, the trailing white space sits at the visual left of the content.
            if (rtl) x -= trailing;
            x += left;

            float baseline = top + (lineHeight - (ascent + descent)) * 0.5f + ascent;
            var line = new TextLine
            {
                range = new TextRange(start, end - start), frame = frame, paragraph = paragraph, level = level,
                left = x + (rtl ? trailing : 0f), width = contentWidth, trailingWhitespace = trailing, top = top,
                bottom = top + lineHeight, baseline = baseline, glyphStart = buffers.positionedGlyphs.count,
                gapAfter = lineIndex < lineGaps.Count ? lineGaps[lineIndex] : 0f,
            };

            // Pen positions: glyphs in visual order, letter spacing after each cluster. Bold or
            // italic asked of a face that is neither is drawn thickened or slanted.
            PooledArrayAttribute<byte> bold = buffers.GetAttributeData<PooledArrayAttribute<byte>>(AttributeKeys.Bold);
            PooledArrayAttribute<byte> italic = buffers.GetAttributeData<PooledArrayAttribute<byte>>(AttributeKeys.Italic);
            int previousCluster = -1;
            foreach (int g in order)
            {
                ref ShapedGlyph glyph = ref buffers.shapedGlyphs.data[g];
                float size = SizeAt(glyph.cluster, settings.fontSize);
                float advance = Advance(in glyph, settings.fontSize);
                bool clusterStart = glyph.cluster != previousCluster;
                previousCluster = glyph.cluster;
                int cp = buffers.codepoints.data[glyph.cluster];
                PooledBuffer.Add(ref buffers.positionedGlyphs, new PositionedGlyph
                {
                    fontId = glyph.fontId, glyphId = glyph.glyphId, cluster = glyph.cluster, line = lineIndex,
                    left = x, baseline = baseline, offsetX = glyph.offsetX * size, offsetY = glyph.offsetY * size,
                    advance = advance, fontSize = size, invisible = IsWhitespace(cp),
                    syntheticBold = bold != null && glyph.cluster < bold.Count && bold[glyph.cluster] != 0 && fonts.GetFont(glyph.fontId).Runtime.Weight < 600,
                    syntheticItalic = italic != null && glyph.cluster < italic.Count && italic[glyph.cluster] != 0 && !fonts.GetFont(glyph.fontId).Runtime.IsItalic,
                });
                x += advance;
                if (clusterStart) x += clusterSpacing[glyph.cluster];
                if (cp == ' ' && justify > 0f && glyph.cluster < contentEnd) x += justify;
            }
            line.glyphCount = buffers.positionedGlyphs.count - line.glyphStart;
            buffers.lines[lineIndex] = line;
            right = Math.Max(right, line.left - left + contentWidth);
            return line.bottom + line.gapAfter;
        }

        private void Measure(in ShapedGlyph glyph, float baseSize, ref float ascent, ref float descent, ref float height, ref float maxSize)
        {
            FaceInfo face = fonts.GetFont(Math.Min(glyph.fontId, fonts.FontCount - 1)).FaceInfo;
            float size = buffers.codepoints.count == 0 ? baseSize : SizeAt(glyph.cluster, baseSize);
            float scale = size * fonts.GetScale(glyph.fontId) / face.unitsPerEm;
            ascent = Math.Max(ascent, face.ascentLine * scale);
            descent = Math.Max(descent, -face.descentLine * scale);
            height = Math.Max(height, face.lineHeight * scale);
            maxSize = Math.Max(maxSize, size);
        }

        private HorizontalAlignment AlignmentAt(int codepoint, HorizontalAlignment fallback)
        {
            PooledArrayAttribute<byte> align = buffers.GetAttributeData<PooledArrayAttribute<byte>>(AlignmentModifier.Key);
            // Slots hold the alignment plus one, so 0 is "not set".
            return align != null && codepoint < align.Count && align[codepoint] != 0 ? (HorizontalAlignment)(align[codepoint] - 1) : fallback;
        }

        // UAX #9 L2: from the highest level down to the lowest odd one, every maximal sequence at
        // that level or above is reversed.
        private static void ReorderVisually(List<int> order, List<byte> levels)
        {
            if (order.Count < 2) return;
            byte highest = 0, lowestOdd = byte.MaxValue;
            foreach (byte level in levels)
            {
                if (level > highest) highest = level;
                if ((level & 1) != 0 && level < lowestOdd) lowestOdd = level;
            }
            for (int level = highest; level >= lowestOdd && level > 0; level--)
            {
                for (int i = 0; i < order.Count;)
                {
                    if (levels[i] < level) { i++; continue; }
                    int j = i;
                    while (j < order.Count && levels[j] >= level) j++;
                    order.Reverse(i, j - i);
                    levels.Reverse(i, j - i);
                    i = j;
                }
            }
        }

        // ------------------------------------------------------------------ fitting

        /// <summary>The settings a fit works with: a positive line spacing, wrapping as set.</summary>
        public TextProcessSettings PrepareSettings(TextProcessSettings settings)
        {
            if (settings.lineSpacing <= 0f) settings.lineSpacing = 1f;
            return settings;
        }

        /// <summary>Starts a fit: nothing kept from an earlier one applies.</summary>
        public void BeginFitProbes() => budgets = FitBudgets.Identity;

        /// <summary>The style changes later layouts make besides the size.</summary>
        public void ApplyFitAdjustments(FitBudgets fitted) => budgets = fitted;

        public void ResetFitAdjustments() => budgets = FitBudgets.Identity;

        /// <summary>The height the text takes at the size and width with the budgets applied.</summary>
        public float MeasureFitHeight(float fontSize, float width, TextProcessSettings settings, FitBudgets probe)
        {
            FitBudgets kept = budgets;
            budgets = probe;
            try
            {
                settings.fontSize = fontSize;
                settings.width = width;
                Layout(in settings);
                return LayoutBounds.height;
            }
            finally
            {
                budgets = kept;
            }
        }

        /// <summary>
        /// The largest size on the <see cref="FitSizeStep"/> grid in min..max at which the text's
        /// height fits the box's (min when none does).
        /// </summary>
        public float FindOptimalFontSizeCore(float minSize, float maxSize, float width, float height, TextProcessSettings settings, FitBudgets probe)
        {
            if (MeasureFitHeight(maxSize, width, settings, probe) <= height) return maxSize;
            int low = 0, high = (int)Math.Floor((maxSize - minSize) / FitSizeStep);
            if (MeasureFitHeight(minSize, width, settings, probe) > height) return minSize;
            // low fits, high does not.
            while (high - low > 1)
            {
                int middle = (low + high) >> 1;
                if (MeasureFitHeight(minSize + middle * FitSizeStep, width, settings, probe) <= height) low = middle;
                else high = middle;
            }
            return minSize + low * FitSizeStep;
        }

        /// <summary>Measures the words at the size, so the whole-word cap can be asked.</summary>
        public void EnsureLines(float width, float fontSize, bool wholeWords)
        {
            var settings = new TextProcessSettings { fontSize = 1f, width = width, wordWrap = wholeWords, lineSpacing = 1f };
            MeasureClusters(settings);
            widestWordEm = WidestWord(0, buffers.codepoints.count);
        }

        /// <summary>The largest size at which the widest word still fits the width.</summary>
        public float WholeWordCap(float width) => widestWordEm > 0f ? width / widestWordEm : float.PositiveInfinity;

        /// <summary>The whole-word cap with the budgets applied (tighter tracking lets words grow).</summary>
        public float MeasureWholeWordCap(float width, float maxSize, FitBudgets probe)
        {
            FitBudgets kept = budgets;
            budgets = probe;
            try
            {
                EnsureLines(width, maxSize, true);
                return Math.Min(maxSize, WholeWordCap(width));
            }
            finally
            {
                budgets = kept;
            }
        }

        private struct Cut
        {
            public int start;
            public int end;
            public string replacement;
            public int range;
        }

        private struct AppliedRange
        {
            public ParseRule rule;
            public int sourceStart;
            public int sourceEnd;
            public TextRange range;
            public string parameter;
            public object payload;
        }
    }
}

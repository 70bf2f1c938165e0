using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using BelraLix;
using BelraLix.Motion;
using UnityEngine;

namespace BelraLix {

/// <summary>
/// Lays out tables from <see cref="TabularParseRule"/>: column widths, rows,
/// rules and captions.
/// </summary>
[Serializable]
[TypeGroup("Layout", 20), TypeDescription("Lays out tables from TabularParseRule: column widths, rows, rules and captions.")]
public sealed class TableModifier : BaseModifier, IStateOwnershipContainer, IStateMemberReplay, IStateAccessSource, IPropertySource {

    [Tooltip("Thickness of table rules, in em; LaTeX's 0.4pt is 0.04. Rules stay at least one pixel thick.")]
    [SerializeField, StateProperty(nameof(MarkLayoutDirty)), Min(0)]
    float ruleWidth = 0.04f;

    [Tooltip("Space on each side of cell content, in em, where the column specification sets none; LaTeX's 6pt is 0.6.")]
    [SerializeField, StateProperty(nameof(MarkLayoutDirty)), Min(0)]
    float cellPadding = 0.6f;

    [Tooltip("Alignment of wrapping columns (p, m, b, X) that set none of their own.")]
    [SerializeField, StateProperty(nameof(MarkPositionsDirty))]
    HorizontalAlignment paragraphAlignment;

    [Tooltip("Space between a caption and its table, in em.")]
    [SerializeField, StateProperty(nameof(MarkLayoutDirty)), Min(0)]
    float captionSpacing = 0.5f;

    const float DoubleRuleSep = 0.2f;
    const float StrutAbove = 0.7f;
    const float StrutBelow = 0.3f;
    const float MathAxis = 0.25f;
    const int MaxReportedWarnings = 64;

    PooledList<Entry> entries;
    List<TableLayout> tables;
    int tableCount;
    Dictionary<TableSpec, TableLayout> tableOf;
    HashSet<string> reportedWarnings;
    Action shapedCallback;
    OrderedEventHandler<LineStyleContext> lineStyleCallback;
    OrderedEventHandler<LineHeightContext> lineHeightCallback;
    Action mainPassCallback;

    sealed class EntryOrder : IComparer<Entry> {

        public static readonly EntryOrder Instance = new EntryOrder();

        public int Compare(Entry a, Entry b) {
            if (a.start != b.start) {
                return a.start.CompareTo(b.start);
            }
            if (a.end != b.end) {
                return b.end.CompareTo(a.end);
            }
            return b.cell.table.order.CompareTo(a.cell.table.order);
        }
    }

    struct Entry {
        public TableCellSpec cell;
        public int start;
        public int end;
    }

    sealed class TableLayout : ILayoutBlockOwner {

        public TableModifier modifier;
        public TableSpec spec;
        public PooledBuffer<CellRef> cells;
        public int captionStart = -1;
        public int captionEnd = -1;
        public int blockStart;
        public int block = -1;
        int firstFrame;
        int ruleCluster;
        float[] columnMin = Array.Empty<float>();
        float[] columnMax = Array.Empty<float>();
        float[] arrangeMin = Array.Empty<float>();
        float[] arrangeMax = Array.Empty<float>();
        float[] columnWidth = Array.Empty<float>();
        float[] columnLeft = Array.Empty<float>();
        float[] padStart = Array.Empty<float>();
        float[] padEnd = Array.Empty<float>();
        float[] gridWidth = Array.Empty<float>();
        float[] rowTop = Array.Empty<float>();
        float[] rowHeight = Array.Empty<float>();
        float[] rowAbove = Array.Empty<float>();
        float[] rowBelow = Array.Empty<float>();
        float[] rowExtra = Array.Empty<float>();
        float[] bandTop = Array.Empty<float>();
        float[] bandHeight = Array.Empty<float>();
        float[] joinAbove = Array.Empty<float>();
        float[] joinBelow = Array.Empty<float>();
        float[] ruleTop = Array.Empty<float>();
        float[] ruleThickness = Array.Empty<float>();
        byte[] verticalStrokes = Array.Empty<byte>();
        float ruleShaping;
        float separatorShaping;
        const byte StrokeCount = 127;
        const byte StrokeDashed = 128;

        public bool HasCaption => captionStart >= 0 && block >= 0;
        public bool HasRules => block >= 0 && spec.horizontalRules.Length + verticalStrokes.Length > 0;

        public void Begin(TableModifier owner, TableSpec table) {
            modifier = owner;
            spec = table;
            PooledBuffer.Clear(ref cells);
            captionStart = captionEnd = -1;
            block = -1;
        }

        public void Release() {
            PooledBuffer.Clear(ref cells);
            block = -1;
        }

        public void AddCell(TableCellSpec cell, int start, int end) {
            PooledBuffer.Add(ref cells, new CellRef { spec = cell, start = start, end = end, frame = -1 });
        }

        public void SetCaption(int start, int end) {
            if (captionStart >= 0) {
                return;
            }
            captionStart = start;
            captionEnd = end;
        }

        unsafe public bool Declare(TextProcessor processor, UniTextBuffers buffers) {
            block = -1;
            if (cells.count == 0) {
                return false;
            }
            var paragraphs = buffers.paragraphs.data;
            int textEnd = buffers.codepoints.count;
            for (int i = 0; i < cells.count; i++) {
                var cell = cells[i];
                if (cell.start >= textEnd) {
                    if (i != cells.count - 1 || cell.end > cell.start) {
                        return false;
                    }
                    cell.frame = -2;
                    cells[i] = cell;
                    continue;
                }
                int first = processor.ParagraphAt(cell.start);
                if (first < 0 || paragraphs[first].startIndex != cell.start) {
                    return false;
                }
                int last = processor.ParagraphAt(Math.Max(cell.start, cell.end - 1));
                if (last < first) {
                    return false;
                }
                cell.frameStart = cell.start;
                cell.frameEnd = paragraphs[last].endIndex + 1;
                if (i + 1 < cells.count && cells[i + 1].start != cell.frameEnd) {
                    return false;
                }
                cells[i] = cell;
            }
            int count = cells.count - 1;
            while (count >= 0 && cells[count].frame == -2) {
                count--;
            }
            if (count < 0) {
                return false;
            }
            blockStart = cells[0].frameStart;
            int firstParagraph = processor.ParagraphAt(blockStart);
            block = processor.AddBlock(this, blockStart, cells[count].frameEnd, spec.placement, (paragraphs[firstParagraph].baseLevel & 1) != 0);
            for (int i = 0; i <= count; i++) {
                var cell = cells[i];
                cell.frame = processor.AddFrame(block, cell.frameStart, cell.frameEnd);
                cells[i] = cell;
            }
            for (int i = count + 1; i < cells.count; i++) {
                var cell = cells[i];
                cell.frame = -1;
                cells[i] = cell;
            }
            firstFrame = cells[0].frame;
            ruleCluster = cells[0].frameEnd - 1;
            PrepareStrokes();
            return true;
        }

        TableColumnSpec ColumnOf(in CellRef cell) {
            return cell.spec.spanSpec ?? spec.columns[cell.spec.column];
        }

        float Padding(float columnPadding, float em) {
            if (float.IsNaN(columnPadding)) {
                return spec.cellPadding?.Resolve(em) ?? modifier.cellPadding * em;
            }
            return columnPadding * em;
        }

        int LastColumn(in CellRef cell) {
            return Math.Min(spec.ColumnCount - 1, cell.spec.column + Math.Max(1, cell.spec.columnSpan) - 1);
        }

        public HorizontalAlignment AlignmentOfFrame(int frame, HorizontalAlignment paragraphAlignment) {
            var cell = cells[frame - firstFrame];
            return cell.spec.align ?? ColumnOf(in cell).align ?? paragraphAlignment;
        }

        void PrepareStrokes() {
            int stride = spec.ColumnCount + 1;
            int count = spec.RowCount * stride;
            if (verticalStrokes.Length != count) {
                verticalStrokes = new byte[count];
            } else {
                System.Array.Clear(verticalStrokes, 0, count);
            }
            bool any = false;
            for (int i = 0; i < cells.count; i++) {
                var cell = cells[i];
                int row = cell.spec.row;
                if ((uint)row >= (uint)spec.RowCount) {
                    continue;
                }
                int first = cell.spec.column;
                int last = LastColumn(in cell);
                byte left;
                byte right;
                if (cell.spec.spanSpec != null) {
                    left = Strokes(cell.spec.spanLeftRule);
                    right = Strokes(cell.spec.spanRightRule);
                } else {
                    left = first == 0 ? Strokes(spec.verticalRules[0]) : (byte)0;
                    right = Strokes(spec.verticalRules[last + 1]);
                }
                ref byte leftSlot = ref verticalStrokes[row * stride + first];
                ref byte rightSlot = ref verticalStrokes[row * stride + last + 1];
                if ((left & StrokeCount) > (leftSlot & StrokeCount)) {
                    leftSlot = left;
                }
                if ((right & StrokeCount) > (rightSlot & StrokeCount)) {
                    rightSlot = right;
                }
                any |= left > 0 || right > 0;
            }
            if (!any) {
                verticalStrokes = Array.Empty<byte>();
            }
        }

        unsafe public void MeasureBlock(UniTextBuffers buffers, int blockIndex, out float minWidth, out float maxWidth) {
            int columns = spec.ColumnCount;
            EnsureColumns(columns);
            float em = buffers.shapingFontSize;
            ruleShaping = modifier.ruleWidth * em;
            separatorShaping = DoubleRuleSep * em;
            float gridMin = 0f;
            for (int i = 0; i <= columns; i++) {
                gridWidth[i] = StrokeSpan(spec.verticalRules[i].count);
                gridMin += gridWidth[i];
            }
            for (int i = 0; i < columns; i++) {
                ref var column = ref spec.columns[i];
                padStart[i] = Padding(column.padStart, em);
                padEnd[i] = Padding(column.padEnd, em);
                float width = column.kind == TableColumnKind.Fixed && !column.width.IsWidthFraction
                    ? column.width.Resolve(em) + padStart[i] + padEnd[i] : 0f;
                columnMin[i] = width;
                columnMax[i] = width;
            }
            var frames = buffers.layoutFrames.data;
            int maxSpan = 1;
            for (int i = 0; i < cells.count; i++) {
                var cell = cells[i];
                int span = LastColumn(in cell) - cell.spec.column + 1;
                if (span > 1) {
                    maxSpan = Math.Max(maxSpan, span);
                } else {
                    int column = cell.spec.column;
                    if (cell.spec.spanSpec == null && spec.columns[column].kind == TableColumnKind.Fixed && !spec.columns[column].width.IsWidthFraction) {
                        continue;
                    }
                    CellWidths(in cell, frames, em, out float min, out float max);
                    columnMin[column] = Math.Max(columnMin[column], min);
                    columnMax[column] = Math.Max(columnMax[column], max);
                }
            }
            for (int span = 2; span <= maxSpan; span++) {
                for (int i = 0; i < cells.count; i++) {
                    var cell = cells[i];
                    int first = cell.spec.column;
                    int last = LastColumn(in cell);
                    if (last - first + 1 != span) {
                        continue;
                    }
                    CellWidths(in cell, frames, em, out float min, out float max);
                    float bars = 0f;
                    for (int column = first + 1; column <= last; column++) {
                        bars += gridWidth[column];
                    }
                    GrowSpan(columnMin, first, last, min - bars);
                    GrowSpan(columnMax, first, last, max - bars);
                }
            }
            minWidth = gridMin;
            maxWidth = gridMin;
            for (int i = 0; i < columns; i++) {
                columnMax[i] = Math.Max(columnMax[i], columnMin[i]);
                minWidth += columnMin[i];
                maxWidth += columnMax[i];
            }
            if (spec.declaredWidth is LatexLength declared && !declared.IsWidthFraction) {
                maxWidth = Math.Max(minWidth, declared.Resolve(em));
            }
        }

        unsafe void CellWidths(in CellRef cell, LayoutFrame* frames, float em, out float min, out float max) {
            CellPadding(in cell, em, out float left, out float right);
            if (cell.spec.spanSpec is { kind: TableColumnKind.Fixed } spanned && !spanned.width.IsWidthFraction) {
                min = max = spanned.width.Resolve(em) + left + right;
                return;
            }
            min = left + right;
            max = left + right;
            if (cell.frame < 0) {
                return;
            }
            min += frames[cell.frame].minContent;
            max += frames[cell.frame].maxContent;
        }

        void CellPadding(in CellRef cell, float em, out float start, out float end) {
            if (cell.spec.spanSpec is { } spanned) {
                start = Padding(spanned.padStart, em);
                end = Padding(spanned.padEnd, em);
                return;
            }
            start = padStart[cell.spec.column];
            end = padEnd[LastColumn(in cell)];
        }

        void GrowSpan(float[] widths, int first, int last, float required) {
            float width = 0f, flex = 0f;
            for (int i = first; i <= last; i++) {
                width += widths[i];
                flex += columnMax[i];
            }
            float deficit = required - width;
            if (deficit <= 0f) {
                return;
            }
            if (flex <= 0f) {
                widths[last] += deficit;
                return;
            }
            for (int i = first; i <= last; i++) {
                widths[i] += deficit * columnMax[i] / flex;
            }
        }

        float StrokeSpan(int strokes) {
            return strokes > 0 ? strokes * ruleShaping + (strokes - 1) * separatorShaping : 0f;
        }

        unsafe public void ArrangeBlock(UniTextBuffers buffers, int blockIndex, float availableWidth) {
            int columns = spec.ColumnCount;
            float em = buffers.shapingFontSize;
            bool finite = !float.IsPositiveInfinity(availableWidth);
            float grid = 0f;
            for (int i = 0; i <= columns; i++) {
                grid += gridWidth[i];
            }
            float minimum = grid;
            float naturalWidth = grid;
            for (int i = 0; i < columns; i++) {
                ref var column = ref spec.columns[i];
                float min = columnMin[i];
                float max = columnMax[i];
                if (column.kind == TableColumnKind.Fixed && column.width.IsWidthFraction && finite) {
                    min = max = column.width.Resolve(em, availableWidth) + padStart[i] + padEnd[i];
                }
                arrangeMin[i] = min;
                arrangeMax[i] = max;
                minimum += min;
                naturalWidth += max;
            }
            float target = naturalWidth;
            if (spec.declaredWidth is LatexLength declared && (finite || !declared.IsWidthFraction)) {
                target = declared.Resolve(em, availableWidth);
            }
            target = Math.Max(target, minimum);
            if (finite) {
                target = Math.Min(target, availableWidth);
            }
            if (target >= naturalWidth) {
                Expand(target - naturalWidth);
            } else if (target >= minimum) {
                Interpolate(target - grid, minimum - grid, naturalWidth - grid);
            } else {
                Shrink(target - grid);
            }
            float x = 0f;
            for (int i = 0; i < columns; i++) {
                x += gridWidth[i];
                columnLeft[i] = x;
                x += columnWidth[i];
            }
            ref var block = ref buffers.layoutBlocks.data[blockIndex];
            float width = x + gridWidth[columns];
            buffers.layoutBlocks.data[blockIndex].width = width;
            var frames = buffers.layoutFrames.data;
            for (int i = 0; i < cells.count; i++) {
                var cell = cells[i];
                if (cell.frame < 0) {
                    continue;
                }
                int first = cell.spec.column;
                int last = LastColumn(in cell);
                CellPadding(in cell, em, out float left, out float right);
                float cellLeft = columnLeft[first] + left;
                float cellWidth = Math.Max(0f, columnLeft[last] + columnWidth[last] - right - cellLeft);
                var frame = frames + cell.frame;
                frame->left = block.rtl ? width - cellLeft - cellWidth : cellLeft;
                frame->right = frame->left + cellWidth;
            }
        }

        unsafe public void PlaceFrames(UniTextBuffers buffers, int blockIndex) {
            int rows = spec.RowCount;
            float em = buffers.shapingFontSize;
            EnsureRows(rows, spec.horizontalRules.Length);
            PlaceRules(em, rows);
            float stretch = spec.arrayStretch > 0f ? spec.arrayStretch : 1f;
            for (int r = 0; r < rows; r++) {
                rowAbove[r] = StrutAbove * em * stretch;
                rowBelow[r] = StrutBelow * em * stretch;
                rowExtra[r] = spec.rows[r].extraBelow.Resolve(em);
            }
            var frames = buffers.layoutFrames.data;
            for (int i = 0; i < cells.count; i++) {
                var cell = cells[i];
                int row = cell.spec.row;
                if (cell.frame < 0 || (uint)row >= (uint)rows || cell.spec.rowSpan > 1) {
                    continue;
                }
                CellExtent(in cell, buffers, em, out float anchor, out float height);
                rowAbove[row] = Math.Max(rowAbove[row], anchor);
                rowBelow[row] = Math.Max(rowBelow[row], height - anchor);
            }
            float y = 0f;
            for (int r = 0; r < rows; r++) {
                bandTop[r] = y;
                y += bandHeight[r];
                rowTop[r] = y;
                rowHeight[r] = rowAbove[r] + rowBelow[r] + rowExtra[r];
                y += rowHeight[r];
            }
            bandTop[rows] = y;
            y += bandHeight[rows];
            for (int i = 0; i < cells.count; i++) {
                var cell = cells[i];
                if (cell.frame < 0) {
                    continue;
                }
                int row = Math.Max(0, Math.Min(rows - 1, cell.spec.row));
                CellExtent(in cell, buffers, em, out float anchor, out float height);
                float top;
                if (cell.spec.rowSpan > 1) {
                    int last = Math.Min(rows - 1, row + cell.spec.rowSpan - 1);
                    float spanTop = rowTop[row];
                    float spanBottom = rowTop[last] + rowHeight[last] - rowExtra[last];
                    top = cell.spec.rowSpanAlign == TableCellVerticalAlign.Top ? spanTop
                        : cell.spec.rowSpanAlign == TableCellVerticalAlign.Bottom ? spanBottom - height
                        : (spanTop + spanBottom - height) * 0.5f;
                } else {
                    top = rowTop[row] + rowAbove[row] - anchor;
                }
                frames[cell.frame].boxY = top;
                frames[cell.frame].boxHeight = height;
            }
            buffers.layoutBlocks.data[blockIndex].height = y;
        }

        /// <summary>
        /// The height of a cell's laid-out lines and how far below their top the row's baseline falls: the
        /// first line's baseline (top and baseline cells), the last line's (bottom cells), or the math
        /// axis through their middle (middle cells).
        /// </summary>
        unsafe void CellExtent(in CellRef cell, UniTextBuffers buffers, float em, out float anchor, out float height) {
            ref var frame = ref buffers.layoutFrames.data[cell.frame];
            anchor = height = 0f;
            if (frame.lineCount <= 0) {
                return;
            }
            var first = buffers.lines.data[frame.lineStart];
            var last = buffers.lines.data[frame.lineStart + frame.lineCount - 1];
            height = last.bottom + last.gapAfter - frame.top;
            switch (ColumnOf(in cell).verticalAlign) {
                case TableCellVerticalAlign.Bottom:
                    anchor = last.baseline - frame.top;
                    break;
                case TableCellVerticalAlign.Middle:
                    anchor = height * 0.5f + MathAxis * em;
                    break;
                default:
                    anchor = first.baseline - frame.top;
                    break;
            }
        }

        void Expand(float excess) {
            int columns = spec.ColumnCount;
            for (int i = 0; i < columns; i++) {
                columnWidth[i] = arrangeMax[i];
            }
            if (excess <= 0f) {
                return;
            }
            float flex = 0f;
            float natural = 0f;
            for (int i = 0; i < columns; i++) {
                ref var column = ref spec.columns[i];
                if (column.kind == TableColumnKind.Flex) {
                    flex += Math.Max(column.flexWeight, 0f);
                } else if (column.kind == TableColumnKind.Auto) {
                    natural += arrangeMax[i];
                }
            }
            for (int i = 0; i < columns; i++) {
                ref var column = ref spec.columns[i];
                float share = flex > 0f ? (column.kind == TableColumnKind.Flex ? Math.Max(column.flexWeight, 0f) / flex : 0f)
                    : natural > 0f ? (column.kind == TableColumnKind.Auto ? arrangeMax[i] / natural : 0f) : 1f / columns;
                columnWidth[i] += excess * share;
            }
        }

        void Interpolate(float target, float min, float max) {
            int columns = spec.ColumnCount;
            if (spec.declaredWidth.HasValue && TryShareFlex(target)) {
                return;
            }
            float fraction = max > min ? (target - min) / (max - min) : 1f;
            for (int i = 0; i < columns; i++) {
                columnWidth[i] = arrangeMin[i] + (arrangeMax[i] - arrangeMin[i]) * fraction;
            }
        }

        bool TryShareFlex(float target) {
            int columns = spec.ColumnCount;
            float flex = 0f;
            float natural = target;
            for (int i = 0; i < columns; i++) {
                if (spec.columns[i].kind == TableColumnKind.Flex) {
                    flex += Math.Max(spec.columns[i].flexWeight, 0f);
                } else {
                    natural -= arrangeMax[i];
                }
            }
            if (flex <= 0f) {
                return false;
            }
            for (int i = 0; i < columns; i++) {
                if (spec.columns[i].kind == TableColumnKind.Flex && natural * Math.Max(spec.columns[i].flexWeight, 0f) / flex < arrangeMin[i]) {
                    return false;
                }
            }
            for (int i = 0; i < columns; i++) {
                columnWidth[i] = spec.columns[i].kind == TableColumnKind.Flex
                    ? natural * Math.Max(spec.columns[i].flexWeight, 0f) / flex : arrangeMax[i];
            }
            return true;
        }

        void Shrink(float target) {
            int columns = spec.ColumnCount;
            float fixedPadding = 0f;
            float adjustable = 0f;
            for (int i = 0; i < columns; i++) {
                fixedPadding += padStart[i] + padEnd[i];
                adjustable += Math.Max(0f, arrangeMin[i] - padStart[i] - padEnd[i]);
            }
            float available = Math.Max(0f, target - fixedPadding);
            float scale = adjustable > 0f ? available / adjustable : 0f;
            for (int i = 0; i < columns; i++) {
                float content = Math.Max(0f, arrangeMin[i] - padStart[i] - padEnd[i]);
                columnWidth[i] = content * scale + padStart[i] + padEnd[i];
            }
        }

        void PlaceRules(float fontSize, int rows) {
            for (int i = 0; i <= rows; i++) {
                bandHeight[i] = 0f;
                joinAbove[i] = float.NaN;
                joinBelow[i] = float.NaN;
            }
            var rules = spec.horizontalRules;
            int previousRow = -1;
            float previousTop = 0f;
            for (int i = 0; i < rules.Length; i++) {
                ref var rule = ref rules[i];
                int row = Math.Max(0, Math.Min(rows, rule.row));
                float thickness = (float.IsNaN(rule.thickness) ? modifier.ruleWidth : rule.thickness) * fontSize;
                ruleThickness[i] = thickness;
                if (rule.takesSpace) {
                    float top = bandHeight[row] + rule.spaceAbove * fontSize;
                    ruleTop[i] = top;
                    bandHeight[row] = top + thickness + rule.spaceBelow * fontSize;
                    bool full = thickness > 0f && rule.lastColumn < 0;
                    if (full && top <= 0f) {
                        joinBelow[row] = top + thickness;
                    }
                    joinAbove[row] = full && rule.spaceBelow <= 0f ? top : float.NaN;
                } else if (previousRow == row) {
                    ruleTop[i] = previousTop;
                } else {
                    ruleTop[i] = row == 0 ? 0f : bandHeight[row] - thickness;
                }
                previousRow = row;
                previousTop = ruleTop[i];
            }
        }

        unsafe public void DrawRules(UniTextMeshGenerator gen, UniTextFontProvider fontProvider, UniTextBuffers buffers,
                                     float scale, float strokePixels, long varHash) {
            ref var block = ref buffers.layoutBlocks.data[this.block];
            float originX = block.left;
            float originY = block.top;
            float width = block.width;
            bool rtl = block.rtl;
            int rows = spec.RowCount;
            int columns = spec.ColumnCount;
            float em = buffers.shapingFontSize;
            var rules = spec.horizontalRules;
            for (int i = 0; i < rules.Length; i++) {
                ref var rule = ref rules[i];
                if (ruleThickness[i] <= 0f) {
                    continue;
                }
                float stroke = PixelStroke(ruleThickness[i]);
                int row = Math.Max(0, Math.Min(rows, rule.row));
                float start, end;
                if (rule.lastColumn < 0) {
                    start = 0f;
                    end = width;
                } else {
                    int first = Math.Min(rule.firstColumn, columns - 1);
                    int last = Math.Max(first, Math.Min(rule.lastColumn, columns - 1));
                    start = columnLeft[first];
                    end = columnLeft[last] + columnWidth[last];
                }
                start += rule.trimStart * em;
                end -= rule.trimEnd * em;
                if (end <= start) {
                    continue;
                }
                if (rtl) {
                    float reflected = width - end;
                    end = width - start;
                    start = reflected;
                }
                float centerline = gen.SnapY(gen.offsetY - (originY + bandTop[row] + ruleTop[i]), 1f);
                float pixelStart = gen.SnapX(gen.offsetX + originX + start * scale, 1f);
                float pixelEnd = gen.SnapX(gen.offsetX + originX + end * scale, 1f);
                LineRenderHelper.DrawSemanticLine(gen, fontProvider, pixelStart, pixelEnd,
                    centerline - stroke * 0.5f, 0f, ruleCluster, varHash, stroke, rule.dashed);
            }
            if (verticalStrokes.Length == 0) {
                return;
            }
            float pixelStroke = PixelStroke(strokePixels);
            int stride = columns + 1;
            for (int v = 0; v <= columns; v++) {
                float left = v == 0 ? 0f : columnLeft[v - 1] + columnWidth[v - 1];
                int row = 0;
                while (row < rows) {
                    byte value = verticalStrokes[row * stride + v];
                    if (value == 0) {
                        row++;
                        continue;
                    }
                    int from = row;
                    while (row + 1 < rows && verticalStrokes[(row + 1) * stride + v] == value && bandHeight[row + 1] <= 0f) {
                        row++;
                    }
                    int to = row;
                    row++;
                    float top = originY + (float.IsNaN(joinAbove[from]) ? rowTop[from] : bandTop[from] + joinAbove[from]);
                    float bottom = originY + rowTop[to] + rowHeight[to] + (float.IsNaN(joinBelow[to + 1]) ? 0f : joinBelow[to + 1]);
                    float gap = gridWidth[v];
                    int count = value & StrokeCount;
                    bool dashed = (value & StrokeDashed) != 0;
                    for (int s = 0; s < count; s++) {
                        float offset = gap > 0f ? left + ruleShaping * (s + 0.5f) + separatorShaping * s
                            : left + (s - (count - 1) * 0.5f) * (ruleShaping + separatorShaping);
                        if (rtl) {
                            offset = width - offset;
                        }
                        float x = gen.SnapX(gen.offsetX + originX + offset * scale - pixelStroke * 0.5f, 1f) + pixelStroke * 0.5f;
                        float topY = gen.SnapY(gen.offsetY - top, 1f);
                        float bottomY = gen.SnapY(gen.offsetY - bottom, 1f);
                        LineRenderHelper.DrawVerticalSemanticLine(gen, fontProvider, x, topY, bottomY,
                            ruleCluster, varHash, pixelStroke, dashed);
                    }
                }
            }
        }

        static float PixelStroke(float thickness) {
            return Math.Max(1f, MathF.Round(thickness));
        }

        static byte Strokes(in TableVerticalRule rule) {
            return (byte)(Math.Min(rule.count, StrokeCount) | (rule.dashed && rule.count > 0 ? StrokeDashed : 0));
        }

        void EnsureColumns(int columns) {
            if (columnMin.Length >= columns && gridWidth.Length >= columns + 1) {
                return;
            }
            columnMin = new float[columns];
            columnMax = new float[columns];
            arrangeMin = new float[columns];
            arrangeMax = new float[columns];
            columnWidth = new float[columns];
            columnLeft = new float[columns];
            padStart = new float[columns];
            padEnd = new float[columns];
            gridWidth = new float[columns + 1];
        }

        void EnsureRows(int rows, int rules) {
            if (rowTop.Length < rows) {
                rowTop = new float[rows];
                rowHeight = new float[rows];
                rowAbove = new float[rows];
                rowBelow = new float[rows];
                rowExtra = new float[rows];
            }
            if (bandTop.Length < rows + 1) {
                bandTop = new float[rows + 1];
                bandHeight = new float[rows + 1];
                joinAbove = new float[rows + 1];
                joinBelow = new float[rows + 1];
            }
            if (ruleTop.Length < rules) {
                ruleTop = new float[rules];
                ruleThickness = new float[rules];
            }
        }
    }

    struct CellRef {
        public TableCellSpec spec;
        public int start;
        public int end;
        public int frameStart;
        public int frameEnd;
        public int frame;
    }

    public static class Members {
        public static readonly StateMember RuleWidth = StateMember.Create<TableModifier>(1);
        public static readonly StateMember CellPadding = StateMember.Create<TableModifier>(2);
        public static readonly StateMember ParagraphAlignment = StateMember.Create<TableModifier>(3);
        public static readonly StateMember CaptionSpacing = StateMember.Create<TableModifier>(4);
    }

    public static class StateAccess {
        static StateAccess() {
            RuleWidth = new StateAccessor<TableModifier, float>(Members.RuleWidth,
                nameof(ruleWidth),
                static owner => owner.ruleWidth,
                static (owner, value) => owner.ruleWidth = value,
                static owner => owner.MarkLayoutDirty(Members.RuleWidth),
                PropertyValueAdapters.Get<float>());
            CellPadding = new StateAccessor<TableModifier, float>(Members.CellPadding,
                nameof(cellPadding),
                static owner => owner.cellPadding,
                static (owner, value) => owner.cellPadding = value,
                static owner => owner.MarkLayoutDirty(Members.CellPadding),
                PropertyValueAdapters.Get<float>());
            ParagraphAlignment = new StateAccessor<TableModifier, HorizontalAlignment>(Members.ParagraphAlignment,
                nameof(paragraphAlignment),
                static owner => owner.paragraphAlignment,
                static (owner, value) => owner.paragraphAlignment = value,
                static owner => owner.MarkPositionsDirty(Members.ParagraphAlignment),
                PropertyValueAdapters.Enum(static value => (byte)value, static value => (HorizontalAlignment)(byte)value));
            CaptionSpacing = new StateAccessor<TableModifier, float>(Members.CaptionSpacing,
                nameof(captionSpacing),
                static owner => owner.captionSpacing,
                static (owner, value) => owner.captionSpacing = value,
                static owner => owner.MarkLayoutDirty(Members.CaptionSpacing),
                PropertyValueAdapters.Get<float>());
            __lsOwnAccess = new StateAccessor[] { RuleWidth, CellPadding, ParagraphAlignment, CaptionSpacing };
            All = __lsOwnAccess;
            __lsOwnMarked = StateAccessors.None;
            Marked = __lsOwnMarked;
        }

        public static readonly StateAccessor<TableModifier, float> RuleWidth;
        public static readonly StateAccessor<TableModifier, float> CellPadding;
        public static readonly StateAccessor<TableModifier, HorizontalAlignment> ParagraphAlignment;
        public static readonly StateAccessor<TableModifier, float> CaptionSpacing;
        static readonly StateAccessor[] __lsOwnAccess;
        public static readonly StateAccessor[] All;
        static readonly StateAccessor[] __lsOwnMarked;
        public static readonly StateAccessor[] Marked;
    }

    public static class PropertyAccess {
        public static readonly PropertyReader<TableModifier, bool> IsInitialized = new PropertyReader<TableModifier, bool>(
            "IsInitialized", static (TableModifier owner) => owner.IsInitialized);
        static readonly IPropertyReader[] __lsOwnProperties = new IPropertyReader[] { TableModifier.StateAccess.RuleWidth,
            TableModifier.StateAccess.CellPadding, TableModifier.StateAccess.ParagraphAlignment, TableModifier.StateAccess.CaptionSpacing,
            IsInitialized };
        public static readonly IPropertyReader[] __LS_Table = __lsOwnProperties;
    }

    public TableModifier() {}

    protected override void OnEnable() {
        if (entries == null) {
            entries = new PooledList<Entry>(16);
        }
        PooledList.FakeClear(entries);
        tables ??= new List<TableLayout>();
        tableOf ??= new Dictionary<TableSpec, TableLayout>();
        shapedCallback ??= OnShaped;
        lineStyleCallback ??= OnResolveLineStyle;
        lineHeightCallback ??= OnCalculateLineHeight;
        mainPassCallback ??= OnMainPassComplete;
        uniText.TextProcessor.Shaped.Subscribe(shapedCallback, 0);
        uniText.TextProcessor.OnResolveLineStyle.Subscribe(lineStyleCallback, -1000);
        uniText.TextProcessor.OnCalculateLineHeight.Subscribe(lineHeightCallback);
        uniText.MeshGenerator.onMainPassComplete.Subscribe(mainPassCallback);
    }

    protected override void OnDisable() {
        uniText.TextProcessor.Shaped.Unsubscribe(shapedCallback);
        uniText.TextProcessor.OnResolveLineStyle.Unsubscribe(lineStyleCallback);
        uniText.TextProcessor.OnCalculateLineHeight.Unsubscribe(lineHeightCallback);
        uniText.MeshGenerator.onMainPassComplete.Unsubscribe(mainPassCallback);
    }

    protected override void OnDestroy() {
        ClearEntries();
        if (entries != null) {
            PooledList.Return(entries);
        }
        ReleaseTables();
    }

    protected override void BeforeApply() {
        ClearEntries();
    }

    protected override void OnApply(in RangeApplyContext context) {
        var payload = context.Payload;
        var segment = context.Segment;
        if (payload is not TableCellSpec cell) {
            return;
        }
        var range = segment.Range;
        PooledList.Add(entries, new Entry { cell = cell, start = range.start, end = range.End });
    }

    void ClearEntries() {
        if (entries == null) {
            return;
        }
        for (int i = 0; i < entries.Count; i++) {
            entries[i].cell = null;
        }
        PooledList.FakeClear(entries);
    }

    void ReleaseTables() {
        if (tables == null) {
            return;
        }
        for (int i = 0; i < tableCount; i++) {
            tables[i].Release();
        }
        tableCount = 0;
        tableOf.Clear();
    }

    void OnShaped() {
        ReleaseTables();
        if (entries.Count == 0) {
            return;
        }
        PooledList.Sort(entries, 0, entries.Count, EntryOrder.Instance);
        for (int i = 0; i < entries.Count; i++) {
            ref var entry = ref entries[i];
            var table = entry.cell.table;
            if (!tableOf.TryGetValue(table, out var layout)) {
                if (tableCount == tables.Count) {
                    tables.Add(new TableLayout());
                }
                layout = tables[tableCount++];
                layout.Begin(this, table);
                tableOf.Add(table, layout);
                ReportWarnings(table);
            }
            if (entry.cell.isCaption) {
                layout.SetCaption(entry.start, entry.end);
            } else {
                layout.AddCell(entry.cell, entry.start, entry.end);
            }
        }
        var processor = uniText.TextProcessor;
        bool rules = false;
        for (int i = 0; i < tableCount; i++) {
            rules |= tables[i].Declare(processor, buffers);
        }
        if (rules) {
            buffers.RequestVirtualCodepoint(95u);
        }
    }

    void ReportWarnings(TableSpec spec) {
        if (spec.warnings == null) {
            return;
        }
        reportedWarnings ??= new HashSet<string>();
        for (int i = 0; i < spec.warnings.Count; i++) {
            if (reportedWarnings.Count >= MaxReportedWarnings) {
                return;
            }
            if (reportedWarnings.Add(spec.warnings[i])) {
                Debug.LogWarning("UniText rendered a LaTeX table around " + spec.warnings[i] + ".");
            }
        }
    }

    unsafe void OnResolveLineStyle(ref LineStyleContext context) {
        if (tableCount == 0) {
            return;
        }
        var lines = buffers.lines;
        if ((uint)context.lineIndex >= (uint)lines.count) {
            return;
        }
        int frame = lines.data[context.lineIndex].frame;
        if (frame >= 0) {
            if (buffers.layoutBlocks.data[buffers.layoutFrames.data[frame].block].owner is TableLayout layout && layout.modifier == this) {
                context.alignment = layout.AlignmentOfFrame(frame, paragraphAlignment);
            }
            return;
        }
        for (int i = 0; i < tableCount; i++) {
            var layout = tables[i];
            if (!layout.HasCaption || context.startCluster < layout.captionStart || context.startCluster >= layout.captionEnd) {
                continue;
            }
            if (IsSingleCaptionLine(lines, context.lineIndex, layout)) {
                context.alignment = HorizontalAlignment.Center;
            }
            break;
        }
    }

    unsafe static bool IsSingleCaptionLine(NativeBuffer<TextLine> lines, int index, TableLayout table) {
        if (index > 0 && lines.data[index - 1].range.start >= table.captionStart) {
            return false;
        }
        return index + 1 >= lines.count || lines.data[index + 1].range.start >= table.captionEnd;
    }

    void OnCalculateLineHeight(ref LineHeightContext context) {
        for (int i = 0; i < tableCount; i++) {
            var table = tables[i];
            if (!table.HasCaption) {
                continue;
            }
            float spacing = captionSpacing * context.fontSize;
            if (table.captionEnd <= table.blockStart) {
                if (context.startCluster < table.captionEnd && context.endCluster >= table.captionEnd) {
                    uniText.TextProcessor.AddLineGap(context.lineIndex, spacing);
                }
            } else if (context.startCluster <= table.captionStart && context.endCluster > table.captionStart) {
                uniText.TextProcessor.ReserveLineSpace(context.lineIndex, spacing);
            }
        }
    }

    unsafe void OnMainPassComplete() {
        if (tableCount == 0) {
            return;
        }
        var gen = uniText.MeshGenerator;
        var fontProvider = uniText.FontProvider;
        float em = uniText.CurrentFontSize;
        float scale = buffers.GetGlyphScale(em);
        long varHash = 0;
        bool varReady = false;
        for (int i = 0; i < tableCount; i++) {
            var table = tables[i];
            if (!table.HasRules) {
                continue;
            }
            if (!varReady) {
                varHash = LineRenderHelper.RuleVarHash(buffers, fontProvider, "No font can render table rules.");
                varReady = true;
            }
            table.DrawRules(gen, fontProvider, buffers, scale, em * ruleWidth, varHash);
        }
    }

    StateAccessor[] IStateAccessSource.StateAccessors => StateAccess.All;
    StateAccessor[] IStateAccessSource.MarkedStateAccessors => StateAccess.Marked;
    IPropertyReader[] IPropertySource.PropertyAccessors => PropertyAccess.__LS_Table;

    [System.CodeDom.Compiler.GeneratedCode("BelraLix.StateCodeGen", "1.0")]
    public float RuleWidth {
        get => ruleWidth;
        set => __LS_Set_ruleWidth(value);
    }

    void __LS_Set_ruleWidth(float candidate) {
        if (ruleWidth.Equals(candidate)) {
            ruleWidth = candidate;
            return;
        }
        float previous = ruleWidth;
        ruleWidth = candidate;
        try {
            MarkLayoutDirty(Members.RuleWidth);
        } catch (Exception failure) {
            ruleWidth = previous;
            try {
                MarkLayoutDirty(Members.RuleWidth);
            } catch (Exception rollbackFailure) {
                throw new AggregateException("State transition failed and its rollback also failed.", failure, rollbackFailure);
            }
            throw;
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("BelraLix.StateCodeGen", "1.0")]
    public float CellPadding {
        get => cellPadding;
        set => __LS_Set_cellPadding(value);
    }

    void __LS_Set_cellPadding(float candidate) {
        if (cellPadding.Equals(candidate)) {
            cellPadding = candidate;
            return;
        }
        float previous = cellPadding;
        cellPadding = candidate;
        try {
            MarkLayoutDirty(Members.CellPadding);
        } catch (Exception failure) {
            cellPadding = previous;
            try {
                MarkLayoutDirty(Members.CellPadding);
            } catch (Exception rollbackFailure) {
                throw new AggregateException("State transition failed and its rollback also failed.", failure, rollbackFailure);
            }
            throw;
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("BelraLix.StateCodeGen", "1.0")]
    public HorizontalAlignment ParagraphAlignment {
        get => paragraphAlignment;
        set => __LS_Set_paragraphAlignment(value);
    }

    void __LS_Set_paragraphAlignment(HorizontalAlignment candidate) {
        if (ValueEquality<HorizontalAlignment>.Same(paragraphAlignment, candidate)) {
            paragraphAlignment = candidate;
            return;
        }
        HorizontalAlignment previous = paragraphAlignment;
        paragraphAlignment = candidate;
        try {
            MarkPositionsDirty(Members.ParagraphAlignment);
        } catch (Exception failure) {
            paragraphAlignment = previous;
            try {
                MarkPositionsDirty(Members.ParagraphAlignment);
            } catch (Exception rollbackFailure) {
                throw new AggregateException("State transition failed and its rollback also failed.", failure, rollbackFailure);
            }
            throw;
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("BelraLix.StateCodeGen", "1.0")]
    public float CaptionSpacing {
        get => captionSpacing;
        set => __LS_Set_captionSpacing(value);
    }

    void __LS_Set_captionSpacing(float candidate) {
        if (captionSpacing.Equals(candidate)) {
            captionSpacing = candidate;
            return;
        }
        float previous = captionSpacing;
        captionSpacing = candidate;
        try {
            MarkLayoutDirty(Members.CaptionSpacing);
        } catch (Exception failure) {
            captionSpacing = previous;
            try {
                MarkLayoutDirty(Members.CaptionSpacing);
            } catch (Exception rollbackFailure) {
                throw new AggregateException("State transition failed and its rollback also failed.", failure, rollbackFailure);
            }
            throw;
        }
    }

    void __LS_InitializeOwnedStateCore() {
        StateOwnership.Initialize(this);
    }

    void __LS_VisitOwnedStateCore(IStateOwnershipVisitor visitor) {}

    void __LS_BindStateCollectionsCore() {}

    void __LS_ValidateDeserializedStateCore() {}

    bool __LS_ReplayStateMemberCore(IStateMemberReplay source, StateMember member) {
        if (source is TableModifier other) {
            if (member == Members.RuleWidth) {
                __LS_Set_ruleWidth(other.ruleWidth);
                return true;
            }
            if (member == Members.CellPadding) {
                __LS_Set_cellPadding(other.cellPadding);
                return true;
            }
            if (member == Members.ParagraphAlignment) {
                __LS_Set_paragraphAlignment(other.paragraphAlignment);
                return true;
            }
            if (member == Members.CaptionSpacing) {
                __LS_Set_captionSpacing(other.captionSpacing);
                return true;
            }
        }
        return false;
    }

    void IStateOwnershipContainer.VisitOwnedState(IStateOwnershipVisitor visitor) {
        __LS_VisitOwnedStateCore(visitor);
    }

    bool IStateMemberReplay.ReplayStateMember(IStateMemberReplay source, StateMember member) {
        if (source == null) {
            throw new ArgumentNullException(nameof(source));
        }
        if (!member.IsValid) {
            throw new ArgumentException("A generated member token is required.", nameof(member));
        }
        return __LS_ReplayStateMemberCore(source, member);
    }

    [System.CodeDom.Compiler.GeneratedCode("BelraLix.StateCodeGen", "1.0")]
    void CaptureStateAfterDeserialize() {
        __LS_ValidateDeserializedStateCore();
        __LS_InitializeOwnedStateCore();
        __LS_BindStateCollectionsCore();
    }

    protected override BaseModifier __LS_CreateStateCopyCore() {
        return new TableModifier();
    }

    protected override void __LS_CopyStateCore(object source, StateCopyContext context) {
        base.__LS_CopyStateCore(source, context);
        var other = (TableModifier)source;
        ruleWidth = other.ruleWidth;
        cellPadding = other.cellPadding;
        paragraphAlignment = other.paragraphAlignment;
        captionSpacing = other.captionSpacing;
    }

    protected override void __LS_ReplayStateCore(object source, StateCopyContext context) {
        base.__LS_ReplayStateCore(source, context);
        var other = (TableModifier)source;
        __LS_Set_ruleWidth(other.ruleWidth);
        __LS_Set_cellPadding(other.cellPadding);
        __LS_Set_paragraphAlignment(other.paragraphAlignment);
        __LS_Set_captionSpacing(other.captionSpacing);
    }

    protected override void __LS_FinishStateCopyCore() {
        base.__LS_FinishStateCopyCore();
        __LS_InitializeOwnedStateCore();
        __LS_BindStateCollectionsCore();
    }

    /// <summary>
    /// Value snapshot for <see cref="TableModifier"/>.
    /// </summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public struct __LS_ValueSnapshot {
        internal TableModifier value;
        internal float state_ruleWidth;
        internal float state_cellPadding;
        internal HorizontalAlignment state_paragraphAlignment;
        internal float state_captionSpacing;

        public bool StateEquals(TableModifier current) {
            if (current == null) {
                return value == null;
            }
            if (value == null || !ReferenceEquals(value, current)) {
                return false;
            }
            if (!state_ruleWidth.Equals(current.ruleWidth)) {
                return false;
            }
            if (!state_cellPadding.Equals(current.cellPadding)) {
                return false;
            }
            if (!ValueEquality<HorizontalAlignment>.Same(state_paragraphAlignment, current.paragraphAlignment)) {
                return false;
            }
            if (!state_captionSpacing.Equals(current.captionSpacing)) {
                return false;
            }
            return true;
        }

        public bool StateEquals(in __LS_ValueSnapshot current) {
            if ((value == null) != (current.value == null)) {
                return false;
            }
            if (value == null) {
                return true;
            }
            if (!ReferenceEquals(value, current.value)) {
                return false;
            }
            if (!state_ruleWidth.Equals(current.state_ruleWidth)) {
                return false;
            }
            if (!state_cellPadding.Equals(current.state_cellPadding)) {
                return false;
            }
            if (!ValueEquality<HorizontalAlignment>.Same(state_paragraphAlignment, current.state_paragraphAlignment)) {
                return false;
            }
            if (!state_captionSpacing.Equals(current.state_captionSpacing)) {
                return false;
            }
            return true;
        }

        public TableModifier Restore() {
            if (value == null) {
                return null;
            }
            value.__LS_RestoreValueSnapshot(in this);
            value.__LS_BindStateCollectionsCore();
            return value;
        }

        public void CopyFrom(in __LS_ValueSnapshot source) {
            if (source.value == null) {
                this = default;
                return;
            }
            value = source.value;
            state_ruleWidth = source.state_ruleWidth;
            state_cellPadding = source.state_cellPadding;
            state_paragraphAlignment = source.state_paragraphAlignment;
            state_captionSpacing = source.state_captionSpacing;
        }
    }

    /// <summary>
    /// Snapshot strategy used by generated collections and state wrappers.
    /// </summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public readonly struct __LS_ValueSnapshotStrategy : IStateCollectionElementSnapshot<TableModifier, __LS_ValueSnapshot> {
        public void Capture(TableModifier value, ref __LS_ValueSnapshot snapshot) {
            if (value == null) {
                snapshot = default;
                return;
            }
            value.__LS_CaptureValueSnapshot(ref snapshot);
        }
        void IStateCollectionElementSnapshot<TableModifier, __LS_ValueSnapshot>.CopySnapshot(in __LS_ValueSnapshot source, ref __LS_ValueSnapshot destination) => CopySnapshot(in source, ref destination);
        bool IStateCollectionElementSnapshot<TableModifier, __LS_ValueSnapshot>.StateEquals(TableModifier value, in __LS_ValueSnapshot snapshot) => StateEquals(value, in snapshot);
        bool IStateCollectionElementSnapshot<TableModifier, __LS_ValueSnapshot>.SnapshotEquals(in __LS_ValueSnapshot previous, in __LS_ValueSnapshot current) => SnapshotEquals(in previous, in current);
        bool IStateCollectionElementSnapshot<TableModifier, __LS_ValueSnapshot>.SnapshotValuesEqual(in __LS_ValueSnapshot previous, in __LS_ValueSnapshot current) => SnapshotValuesEqual(in previous, in current);
        TableModifier IStateCollectionElementSnapshot<TableModifier, __LS_ValueSnapshot>.Restore(in __LS_ValueSnapshot snapshot) => Restore(in snapshot);
        TableModifier IStateCollectionElementSnapshot<TableModifier, __LS_ValueSnapshot>.SnapshotValue(in __LS_ValueSnapshot snapshot) => SnapshotValue(in snapshot);
        public void CopySnapshot(in __LS_ValueSnapshot source, ref __LS_ValueSnapshot destination) => destination.CopyFrom(in source);
        public bool StateEquals(TableModifier value, in __LS_ValueSnapshot snapshot) => snapshot.StateEquals(value);
        public bool SnapshotEquals(in __LS_ValueSnapshot previous, in __LS_ValueSnapshot current) => previous.StateEquals(in current);
        public bool SnapshotValuesEqual(in __LS_ValueSnapshot previous, in __LS_ValueSnapshot current) => __LS_ValueEquals(previous.value, current.value);
        public TableModifier Restore(in __LS_ValueSnapshot snapshot) => snapshot.Restore();
        public TableModifier SnapshotValue(in __LS_ValueSnapshot snapshot) => snapshot.value;
        public bool ValuesEqual(TableModifier previous, TableModifier current) => __LS_ValueEquals(previous, current);
    }

    internal void __LS_CaptureValueSnapshot(ref __LS_ValueSnapshot snapshot) {
        snapshot.value = this;
        snapshot.state_ruleWidth = ruleWidth;
        snapshot.state_cellPadding = cellPadding;
        snapshot.state_paragraphAlignment = paragraphAlignment;
        snapshot.state_captionSpacing = captionSpacing;
    }

    internal void __LS_RestoreValueSnapshot(in __LS_ValueSnapshot snapshot) {
        ruleWidth = snapshot.state_ruleWidth;
        cellPadding = snapshot.state_cellPadding;
        paragraphAlignment = snapshot.state_paragraphAlignment;
        captionSpacing = snapshot.state_captionSpacing;
    }

    internal static bool __LS_ValueEquals(TableModifier previous, TableModifier current) {
        return ReferenceEquals(previous, current);
    }
}
}

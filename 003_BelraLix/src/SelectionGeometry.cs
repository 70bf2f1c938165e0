/*
 * Geometry helpers for text selection. RangeGeometry finds where a highlight row's content starts
 * and clips highlight segments to the content edges. SelectionHitTest turns a local point or a
 * codepoint index into a line index, using binary searches over line tops and ranges, and for
 * lines inside layout blocks it descends through frames and nested blocks. The two argument types
 * carry a selection before and after a change, and the changing variant lets its receiver replace
 * the proposal or set Cancel.
 */
using UnityEngine;
namespace BelraLix
{
    static class RangeGeometry
    {
        [System.ThreadStatic] static PooledBuffer<LineRangeEntry> entryScratch;

        /// <summary>Visual left edge of the line's contents for a highlight row (glyphs outer extent, selection-independent): the visual start of an RTL line excludes its hanging trailing whitespace</summary>
        internal static unsafe float ContentLeft(UniTextBase text, in TextLine line, System.ReadOnlySpan<PositionedGlyph> glyphs, int firstG, int lastG) {
            // When trailing whitespace is not measured, the scan returns the left edge of the
            // first glyph in [firstG, lastG) whose codepoint is not hanging whitespace. A cluster
            // outside the codepoint buffer counts as content. Example: clusters at glyphs 0 and 1
            // are spaces and glyph 2 is a letter, so the result is glyphs[2].left.
            if (line.IsRtl && !text.MeasureTrailingWhitespace && line.trailingWhitespace > 0f) {
                int[] codepoints = text.Buffers.codepoints.data; int codepoints_count = text.Buffers.codepoints.count;
                for (int g = firstG; g < lastG; g++) {
                    int c = glyphs[g].cluster;
                    if ((uint)c >= (uint)codepoints_count || !LineBreaker.IsHangingWhitespace(codepoints[c])) return glyphs[g].left;
                }
                return glyphs[lastG].left; // all-hanging line: fall back to its last glyph
            }
            return glyphs[firstG].left;
        }
        /// <summary>
        /// Clips the segment to [contentLeft, contentRight] before adding it. Example: minX 5, maxX
        /// 40 and content edges 10 to 30 give a 10 to 30 entry. With minX 35 the clipped range
        /// becomes 35 to 30, so nothing is added.
        /// </summary>
        static void AddEntry(ref PooledBuffer<LineRangeEntry> output, int lineIndex, int firstGlyph, int lastGlyph, float minX, float maxX, float minY, float maxY, float contentLeft, float contentRight) {
            float clampedMinX = minX < contentLeft ? contentLeft : minX;
            float clampedMaxX = maxX > contentRight ? contentRight : maxX;
            if (clampedMaxX <= clampedMinX) return; // segment lies wholly outside the content edges — no highlight
            PooledBuffer.Add(ref output, new LineRangeEntry { lineIdx = lineIndex, firstGlyphIdx = firstGlyph, lastGlyphIdx = lastGlyph, minX = clampedMinX, maxX = clampedMaxX, minY = minY, maxY = maxY });
        }

        /// <summary>
        /// Returns the smallest rect that covers both inputs. A zero-size rect at the origin still
        /// pulls the result out to the origin.
        /// </summary>
        internal static Rect Union(Rect a, Rect b) {
            float xMin = Mathf.Min(a.xMin, b.xMin);
            float yMin = Mathf.Min(a.yMin, b.yMin);
            float xMax = Mathf.Max(a.xMax, b.xMax);
            float yMax = Mathf.Max(a.yMax, b.yMax);
            return Rect.MinMaxRect(xMin, yMin, xMax, yMax);
        }
    }
    /// <summary>Before/after view of a committed interactive selection change.</summary>
    public readonly struct SelectionChangedArgs
    {
        public TextSelection Previous { get; }
        public TextSelection Current { get; }
        public string UserEvent { get; }

        public SelectionChangedArgs(TextSelection previous, TextSelection current, string userEvent) {
            Previous = previous;
            Current = current;
            UserEvent = userEvent;
        }
    }

    /// <summary>Before/after sequencing view of an interactive selection step.</summary>
    public sealed class SelectionChangingArgs
    {
        public TextSelection Previous { get; }
        /// <summary>
        /// Proposed has a setter and Cancel starts false, so whoever receives these args during the
        /// step can replace the selection or veto it.
        /// </summary>
        public TextSelection Proposed { get; set; }
        public string UserEvent { get; }
        public bool Cancel { get; set; }

        internal SelectionChangingArgs(TextSelection previous, TextSelection proposed, string userEvent) {
            Previous = previous;
            Proposed = proposed;
            UserEvent = userEvent;
        }
    }
    public static class SelectionHitTest
    {
        /// <summary>
        /// Moves the point into text space, where x is measured from the rect's left edge and y
        /// downward from its top. Example: a rect with yMax 100 and a point with y 70 give textY
        /// 30.
        /// </summary>
        public static int FindLineAtLocalPoint(Vector2 localPos, Rect textRect, UniTextBuffers buffers)
            => FindLineAt(localPos.x - textRect.xMin, textRect.yMax - localPos.y, buffers);

        /// <summary>Core hit test in text space: points above the text map to line 0, points below it to the last line</summary>
        internal static int FindLineAt(float textX, float textY, UniTextBuffers buffers) {
            int n = buffers.lines.count;
            if (n <= 1) return 0;
            if (!buffers.HasLineGeometry)
                return n - 1; // geometry settles asynchronously
            NativeBuffer<TextLine> lines = buffers.lines;
            bool hasBlocks = buffers.layoutBlocks.count > 0;
            // Lower-bound search for the first line whose successor starts below the point
            int lo = 0;
            int hi = n - 2;
            int answer = n - 1;
            while (lo <= hi) {
                int mid = (lo + hi) >> 1;
                if (textY < FlowTop(buffers, mid + 1, hasBlocks)) { answer = mid; hi = mid - 1; } else lo = mid + 1;
            }
            // If the chosen line belongs to a frame, the block around that frame is hit-tested
            // instead, so the returned line can differ from answer.
            int frame = lines[answer].frame;
            if (frame >= 0) return FindLineInBlock(buffers.BlockInFlow(frame, -1), textX, textY, buffers);
            return answer;
        }

        /// <summary>
        /// A line inside a frame reports the top of the block that BlockInFlow returns for it. The
        /// search therefore treats that whole block as one row.
        /// </summary>
        static float FlowTop(UniTextBuffers buffers, int line, bool hasBlocks) {
            ref TextLine info = ref buffers.lines[line];
            return hasBlocks && info.frame >= 0 ? buffers.layoutBlocks[buffers.BlockInFlow(info.frame, -1)].top : info.top;
        }

        /// <summary>Nearest rendered frame by horizontal content edges and visual text/inset bounds, then nearest drawn line</summary>
        static int FindLineInBlock(int block, float textX, float textY, UniTextBuffers buffers) {
            ref LayoutBlock blockMeta = ref buffers.layoutBlocks[block];
            NativeBuffer<LayoutFrame> frames = buffers.layoutFrames;
            int nearestFrame = -1;
            float nearestSqr = float.PositiveInfinity;
            for (int i = blockMeta.frameStart; i < blockMeta.frameStart + blockMeta.frameCount; i++) {
                ref LayoutFrame frame = ref frames[i];
                if (frame.lineCount <= 0) continue;
                // The distance to each frame's box is zero inside it, and squared distances avoid
                // square roots. Because the comparison uses >=, a tie keeps the earlier frame.
                float boxTop = frame.top - frame.y + frame.boxY;
                float dx = textX < frame.left ? frame.left - textX : textX > frame.right ? textX - frame.right : 0f;
                float dy = textY < boxTop ? boxTop - textY : textY > boxTop + frame.boxHeight ? textY - boxTop - frame.boxHeight : 0f;
                float distanceSqr = dx * dx + dy * dy;
                if (distanceSqr >= nearestSqr) continue;
                nearestSqr = distanceSqr;
                nearestFrame = i;
            }
            // If no frame holds any lines, the result is the first line at or after the block's
            // start codepoint, capped at the last line index.
            if (nearestFrame < 0) return System.Math.Min(buffers.FirstLineAtOrAfter(blockMeta.cpStart), buffers.lines.count - 1);
            ref LayoutFrame target = ref frames[nearestFrame];
            NativeBuffer<TextLine> lines = buffers.lines;
            int lineEnd = target.lineStart + target.lineCount;
            int lastDrawn = -1;
            for (int li = target.lineStart; li < lineEnd; li++) {
                ref TextLine line = ref lines[li];
                // A line from another frame belongs to a nested block. The search recurses only if
                // the point lies within that block's vertical span. Otherwise it skips lines until
                // their start reaches the nested block's end codepoint.
                if (line.frame != nearestFrame) {
                    int nested = buffers.BlockInFlow(line.frame, nearestFrame);
                    ref LayoutBlock nestedBlock = ref buffers.layoutBlocks[nested];
                    if (textY >= nestedBlock.top && textY < nestedBlock.top + nestedBlock.height)
                        return FindLineInBlock(nested, textX, textY, buffers);
                    // Skip the remaining lines that belong to the nested block
                    while (li + 1 < lineEnd && lines[li + 1].range.start < nestedBlock.cpEnd) li++;
                    continue;
                }
                lastDrawn = li;
                // Returns the first drawn line whose bottom lies below the point.
                if (textY < line.bottom) return li;
            }
            // Below every drawn line of the frame: keep the last drawn one
            return lastDrawn >= 0 ? lastDrawn : target.lineStart;
        }

        /// <summary>Hit-test target for a block line's interactive range: stops before a terminating <c>\n</c> / <c>\r</c> / <c>\r\n</c> so hit-tests agree with caret movement</summary>
        internal static int LineCaretEnd(in TextLine line, UniTextBuffers buffers) {
            // Example: a line starting at 10 with length 5, where codepoint 13 is '\r' and 14 is
            // '\n', gives 13. Without a trailing break, or when buffers is null, the range end is
            // returned.
            if (line.range.length == 0) return line.range.start;
            int end = line.range.End;
            int last = end - 1;
            if (buffers != null && last < buffers.codepoints.count && UnicodeData.IsMandatoryBreakChar(buffers.codepoints[last]))
                return last > line.range.start && buffers.codepoints[last] == '\n' && buffers.codepoints[last - 1] == '\r' ? last - 1 : last;
            return end;
        }

        /// <summary>
        /// Binary search over lines whose ranges ascend. An index outside every range leaves best
        /// at the last line, and no lines at all gives -1. With upstream, an index exactly at a
        /// line's start goes to the previous line. Example: ranges [0,10) and [10,20) with index 10
        /// give 1, or 0 with upstream.
        /// </summary>
        public static int FindLineAtCodepoint(int codepointIndex, NativeBuffer<TextLine> lines, bool upstream = false) {
            int lo = 0;
            int hi = lines.count - 1;
            int best = lines.count - 1;
            while (lo <= hi) {
                int mid = (lo + hi) >> 1;
                ref TextLine line = ref lines[mid];
                if (codepointIndex < line.range.start) hi = mid - 1;
                else if (codepointIndex >= line.range.End) lo = mid + 1;
                else { best = mid; break; }
            }
            if (upstream && best > 0 && codepointIndex == lines[best].range.start) best--;
            return best;
        }
    }
}

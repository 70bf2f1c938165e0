using System;
using System.Collections.Generic;
using UnityEngine;

namespace BelraLix
{
    public partial class UniTextBase
    {
        /// <summary>
        /// Whether a line's trailing whitespace takes room in it: never, the layout hangs it past
        /// the line's width (see <see cref="TextLine.trailingWhitespace"/>).
        /// </summary>
        public bool MeasureTrailingWhitespace => false;

        /// <summary>
        /// Whether the markup shows as typed: every markup range keeps its markup in the shown text (set by an input
        /// field whose markup visibility is Raw).
        /// </summary>
        public bool MarkupShownRaw { get; set; }

        /// <summary>Whether the text processor's analysis (and its source map) is of the text as it is now.</summary>
        internal bool IsAnalysed => (dirty & Reshape) == 0;

        /// <summary>
        /// The source code points (min, max) whose markup ranges show their markup as typed, the others hidden (set by
        /// an input field whose markup visibility is RevealActiveRange, to its selection); null for none.
        /// </summary>
        public (int min, int max)? MarkupRevealed { get; set; }

        /// <summary>The rules colouring the markup that shows: the most specific matching a range's markup colours it.</summary>
        public IReadOnlyList<ChromeRule> MarkupChrome { get; set; }

        // The chars of a source whose markup ranges show: all of them when raw.
        private (int start, int end)? RevealedChars(string source) => MarkupShownRaw ? (0, source.Length)
            : MarkupRevealed is (int min, int max) ? (UniTextSelectable.CharIndex(source, min), UniTextSelectable.CharIndex(source, max)) : null;

        /// <summary>
        /// The parse of a source as the text shows it (its styles, the markup shown raw or revealed, the chrome): the
        /// text's own processor while its analysis is of that source, else a new one over the buffers given.
        /// </summary>
        internal TextProcessor ParseOf(string source, UniTextBuffers buffers)
        {
            if (IsAnalysed && source == text) return TextProcessor;
            var processor = new TextProcessor(buffers);
            processor.Parse(source.AsSpan(), Styles, RevealedChars(source), MarkupChrome);
            return processor;
        }

        /// <summary>
        /// The caret position (a shown code point index) nearest the local point, by the last
        /// layout: the line under the point, then the glyph whose half the point falls in.
        /// </summary>
        public int GetCaretAtLocalPoint(Vector2 localPoint) => GetCaretAtLocalPoint(localPoint, out _);

        /// <summary>The caret nearest the local point; lineEnd when it is the range end of the line under the point, past its last glyph.</summary>
        internal int GetCaretAtLocalPoint(Vector2 localPoint, out bool lineEnd)
        {
            lineEnd = false;
            UniTextBuffers buffers = Buffers;
            if (!buffers.HasLineGeometry) return 0;
            float textX = localPoint.x - MeshGenerator.offsetX;
            float textY = MeshGenerator.offsetY - localPoint.y;
            int lineIndex = SelectionHitTest.FindLineAt(textX, textY, buffers);
            ref TextLine line = ref buffers.lines[lineIndex];
            int caret = SelectionHitTest.LineCaretEnd(line, buffers);
            float nearest = float.PositiveInfinity;
            for (int g = line.glyphStart; g < line.glyphStart + line.glyphCount; g++)
            {
                ref PositionedGlyph glyph = ref buffers.positionedGlyphs[g];
                float middle = glyph.left + glyph.advance * 0.5f;
                // A point left of the glyph's middle puts the caret before it; the nearest such
                // glyph wins, so a point past every middle keeps the line's end.
                if (textX < middle && middle - textX < nearest)
                {
                    nearest = middle - textX;
                    caret = glyph.cluster;
                }
            }
            lineEnd = caret == line.range.End && line.range.length > 0;
            return caret;
        }
    
        /// <summary>The screen rectangle of the laid-out line under a screen position; false before any layout.</summary>
        public bool TryGetLineScreenRect(Vector2 screenPosition, out Rect lineRect)
        {
            lineRect = default;
            UniTextBuffers buffers = Buffers;
            if (!buffers.HasLineGeometry) return false;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, screenPosition, ScreenCamera, out Vector2 local);
            ref TextLine line = ref buffers.lines[SelectionHitTest.FindLineAt(local.x - MeshGenerator.offsetX, MeshGenerator.offsetY - local.y, buffers)];
            lineRect = LayoutRectToScreen(line.left, line.top, line.left + line.width, line.bottom);
            return true;
        }

        // The camera the text's canvas is seen through; none for an overlay canvas.
        private Camera ScreenCamera
        {
            get
            {
                Canvas root = canvas;
                return root != null && root.renderMode != UnityEngine.RenderMode.ScreenSpaceOverlay ? root.worldCamera : null;
            }
        }

        /// <summary>The screen rectangle of a box of the last layout, given right and down from its origin.</summary>
        internal Rect LayoutRectToScreen(float left, float top, float right, float bottom)
        {
            Camera camera = ScreenCamera;
            Vector2 a = RectTransformUtility.WorldToScreenPoint(camera, rectTransform.TransformPoint(new Vector3(MeshGenerator.offsetX + left, MeshGenerator.offsetY - bottom)));
            Vector2 b = RectTransformUtility.WorldToScreenPoint(camera, rectTransform.TransformPoint(new Vector3(MeshGenerator.offsetX + right, MeshGenerator.offsetY - top)));
            return Rect.MinMaxRect(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y));
        }
    }
}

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
        /// Whether the markup shows as typed: the styles' rules parse nothing (set by an input
        /// field whose markup visibility is Raw).
        /// </summary>
        public bool MarkupShownRaw { get; set; }

        /// <summary>
        /// The caret position (a shown code point index) nearest the local point, by the last
        /// layout: the line under the point, then the glyph whose half the point falls in.
        /// </summary>
        public int GetCaretAtLocalPoint(Vector2 localPoint)
        {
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
            return caret;
        }
    
        /// <summary>The screen rectangle of the laid-out line under a screen position; false before any layout.</summary>
        public bool TryGetLineScreenRect(Vector2 screenPosition, out Rect lineRect)
        {
            lineRect = default;
            UniTextBuffers buffers = Buffers;
            if (!buffers.HasLineGeometry) return false;
            Canvas root = canvas;
            Camera camera = root != null && root.renderMode != UnityEngine.RenderMode.ScreenSpaceOverlay ? root.worldCamera : null;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, screenPosition, camera, out Vector2 local);
            ref TextLine line = ref buffers.lines[SelectionHitTest.FindLineAt(local.x - MeshGenerator.offsetX, MeshGenerator.offsetY - local.y, buffers)];
            Vector2 min = RectTransformUtility.WorldToScreenPoint(camera, rectTransform.TransformPoint(new Vector3(MeshGenerator.offsetX + line.left, MeshGenerator.offsetY - line.bottom)));
            Vector2 max = RectTransformUtility.WorldToScreenPoint(camera, rectTransform.TransformPoint(new Vector3(MeshGenerator.offsetX + line.left + line.width, MeshGenerator.offsetY - line.top)));
            lineRect = Rect.MinMaxRect(Mathf.Min(min.x, max.x), Mathf.Min(min.y, max.y), Mathf.Max(min.x, max.x), Mathf.Max(min.y, max.y));
            return true;
        }
    }
}

// Stand-in for UnityEngine.UI.Clipping (Unity UI package); written from Unity's documentation and this project's
// callers, not Unity's code. The clip rect of a chain of RectMask2Ds is the overlap of their canvas rects.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public static class Clipping
    {
        /// <summary>
        /// The overlap of the masks' canvas rects (the root canvas's space). validRect is false, and the rect empty,
        /// when there is no mask or the rects do not overlap.
        /// </summary>
        public static Rect FindCullAndClipWorldRect(List<RectMask2D> rectMaskParents, out bool validRect)
        {
            validRect = false;
            if (rectMaskParents == null || rectMaskParents.Count == 0) return new Rect();
            Rect current = rectMaskParents[0].canvasRect;
            float xMin = current.xMin, yMin = current.yMin, xMax = current.xMax, yMax = current.yMax;
            for (int i = 1; i < rectMaskParents.Count; i++)
            {
                Rect next = rectMaskParents[i].canvasRect;
                xMin = Mathf.Max(xMin, next.xMin);
                yMin = Mathf.Max(yMin, next.yMin);
                xMax = Mathf.Min(xMax, next.xMax);
                yMax = Mathf.Min(yMax, next.yMax);
            }
            if (xMax <= xMin || yMax <= yMin) return new Rect();
            validRect = true;
            return Rect.MinMaxRect(xMin, yMin, xMax, yMax);
        }
    }
}

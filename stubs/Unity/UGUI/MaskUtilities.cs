// Stand-in for UnityEngine.UI.MaskUtilities (Unity UI package); written from Unity's documentation and this project's
// callers, not Unity's code. Finds the masks over an element. A canvas that overrides sorting ends the search: masks
// above it do not reach below it. The stand-in has no stencil Mask component, so every stencil depth is 0.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class MaskUtilities
    {
        /// <summary>Tells the clippables under the mask (not on its own object) to find their clipper again.</summary>
        public static void Notify2DMaskStateChanged(Component mask)
        {
            var clippables = new List<IClippable>();
            mask.GetComponentsInChildren(clippables);
            foreach (IClippable clippable in clippables)
            {
                if (clippable.gameObject == mask.gameObject) continue;
                if (clippable is Behaviour b && b == null) continue;
                clippable.RecalculateClipping();
            }
        }

        /// <summary>The outermost canvas that overrides sorting, from start up to the root; else the topmost canvas.</summary>
        public static Transform FindRootSortOverrideCanvas(Transform start)
        {
            var canvases = new List<Canvas>();
            start.GetComponentsInParent(false, canvases);
            Canvas found = null;
            for (int i = 0; i < canvases.Count; i++)
            {
                found = canvases[i];
                if (found.overrideSorting) break;
            }
            return found != null ? found.transform : null;
        }

        /// <summary>The number of stencil masks between the transform and stopAfter; none exist in the stand-in.</summary>
        public static int GetStencilDepth(Transform transform, Transform stopAfter) => 0;

        /// <summary>
        /// The nearest active and enabled RectMask2D above the clippable (its own object excluded), unless a canvas
        /// that overrides sorting lies between them.
        /// </summary>
        public static RectMask2D GetRectMaskForClippable(IClippable clippable)
        {
            if (clippable == null) return null;
            for (Transform t = clippable.rectTransform != null ? clippable.rectTransform.parent : null; t != null; t = t.parent)
            {
                if (t.TryGetComponent(out RectMask2D mask) && mask.isActiveAndEnabled) return mask;
                if (t.TryGetComponent(out Canvas canvas) && canvas.isActiveAndEnabled && canvas.overrideSorting) return null;
            }
            return null;
        }

        /// <summary>The clipper and every active and enabled RectMask2D above it, nearest first, up to a canvas that overrides sorting.</summary>
        public static void GetRectMasksForClip(RectMask2D clipper, List<RectMask2D> masks)
        {
            masks.Clear();
            if (clipper == null) return;
            masks.Add(clipper);
            for (Transform t = clipper.transform; t != null; t = t.parent)
            {
                if (t != clipper.transform && t.TryGetComponent(out RectMask2D mask) && mask.isActiveAndEnabled) masks.Add(mask);
                if (t.TryGetComponent(out Canvas canvas) && canvas.isActiveAndEnabled && canvas.overrideSorting) break;
            }
        }
    }
}

// Stand-in for UnityEngine.UI.LayoutRebuilder (Unity UI package); written from Unity's documentation and this project's
// callers, not Unity's code. Marking a rect for a layout rebuild queues the layout root above it for the next layout
// pass. The stand-in has no layout groups or fitters, so no layout root is ever found and nothing is queued.
namespace UnityEngine.UI
{
    public class LayoutRebuilder
    {
        LayoutRebuilder() { }

        /// <summary>Finds no layout root above the rect, as none exists in the stand-in, so nothing is queued.</summary>
        public static void MarkLayoutForRebuild(RectTransform rect) { }

        /// <summary>Has no layout groups or fitters to run, as none exists in the stand-in: the rect keeps its size.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}

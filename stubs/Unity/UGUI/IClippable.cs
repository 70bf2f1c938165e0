// Stand-in for UnityEngine.UI.IClippable (Unity UI package); written from Unity's documentation and this project's
// callers, not Unity's code. An element a RectMask2D clips: it is handed the mask's clip rect (in the root canvas's
// space), the clip's softness, and asked to cull itself against the rect.
namespace UnityEngine.UI
{
    public interface IClippable
    {
        GameObject gameObject { get; }
        RectTransform rectTransform { get; }

        /// <summary>Finds the clipper again, after the masks above it changed.</summary>
        void RecalculateClipping();

        void Cull(Rect clipRect, bool validRect);
        void SetClipRect(Rect value, bool validRect);
        void SetClipSoftness(Vector2 clipSoftness);
    }
}

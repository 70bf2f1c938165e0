using UnityEngine;

namespace BelraLix
{
    /// <summary>Facts about canvases the input and rendering code asks alike.</summary>
    public static class CanvasUtil
    {
        /// <summary>
        /// True for a canvas drawn over the screen: an overlay canvas, or a camera canvas with no
        /// camera, which Unity draws as an overlay.
        /// </summary>
        public static bool IsOverlay(Canvas canvas) =>
            canvas.renderMode == RenderMode.ScreenSpaceOverlay
            || (canvas.renderMode == RenderMode.ScreenSpaceCamera && canvas.worldCamera == null);

        /// <summary>The camera that maps the canvas to the screen; null for an overlay.</summary>
        public static Camera GetCanvasCamera(Canvas canvas) => IsOverlay(canvas) ? null : canvas.worldCamera;

        public static bool IsMobilePlatform() => Application.isMobilePlatform;
    }
}

using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// How an image's source aspect ratio relates to its container.
    /// </summary>
    public static class ImageLayout
    {
        /// <summary>
        /// Resolves the on-screen rect and texture window for a source ratio.
        /// </summary>
        public static void Fit(Rect rect, float aspect, ImageFit fit, Vector2 alignment, out Rect area, out Rect window)
        {
            area = rect;
            window = new Rect(0f, 0f, 1f, 1f);
            // Stretch, a non-positive aspect or an empty rect keeps the whole rect and the full
            // texture window, which also avoids dividing by a zero height or aspect.
            if (fit == ImageFit.Stretch || aspect <= 0f || rect.width <= 0f || rect.height <= 0f)
            {
                return;
            }

            var frame = rect.width / rect.height;
            if (fit == ImageFit.Contain)
            {
                // When the frame is wider than the source, height limits the size. For example, a
                // 200x100 rect with aspect 1 gives 100x100, and alignment 0.5 offsets x by 50.
                Vector2 size = frame > aspect ? new Vector2(rect.height * aspect, rect.height) : new Vector2(rect.width, rect.width / aspect);
                area = new Rect(
                    rect.x + (rect.width - size.x) * alignment.x,
                    rect.y + (rect.height - size.y) * alignment.y,
                    size.x,
                    size.y);
                return;
            }

            // Any fit other than Stretch or Contain crops the texture instead. For example, frame
            // 2 with aspect 1 gives uv (1, 0.5), and alignment 0.5 starts the window at y 0.25.
            Vector2 uv = frame > aspect ? new Vector2(1f, aspect / frame) : new Vector2(frame / aspect, 1f);
            window = new Rect((1f - uv.x) * alignment.x, (1f - uv.y) * alignment.y, uv.x, uv.y);
        }

        /// <summary>
        /// Aspect of the displayed image, accounting for a quarter turn.
        /// </summary>
        public static float Displayed(float aspect, RotationMode rotation)
        {
            switch (rotation)
            {
                case RotationMode.D90:
                case RotationMode.D270:
                    // A quarter turn swaps width and height, so aspect 2 becomes 0.5.
                    return 1f / aspect;
                default:
                    return aspect;
            }
        }
    }
}

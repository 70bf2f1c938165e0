// The pointer half of BelraLixRaycaster: where a pointer event lands on a display and which camera
// a canvas is seen through.
#nullable enable

using UnityEngine;
using UnityEngine.EventSystems;



namespace BelraLix {


public sealed partial class BelraLixRaycaster {

  // overlay canvases carry no rays and no usable world coordinates, so they
  // release rather than translate.
  internal static Camera? EventCameraOf(Canvas canvas) {
    if (CanvasUtil.IsOverlay(canvas)) return null;

    // A non-overlay canvas without its own world camera is seen through Camera.main, which is null
    // when no camera carries the MainCamera tag.
    return canvas.worldCamera != null ? canvas.worldCamera : Camera.main;
  }

  internal static Vector3 EventPosition(PointerEventData eventData) {
    Vector3 pos = RelativeMouseAtScaled(eventData.position, eventData.displayIndex);

    if (pos == Vector3.zero)
      pos = eventData.position;

    // For secondary displays, z carries the display index, which puts it back where the scaling
    // step returned a z of 0.
    if (eventData.displayIndex > 0)
      pos.z = eventData.displayIndex;

    return pos;
  }

  // maps a screen position into a display's rendering resolution
  private static Vector3 RelativeMouseAtScaled(Vector2 position, int displayIndex) {
    Display display = Display.main;

    // In windowed mode, the position is used as is and tagged with its display.
    if (!Screen.fullScreen)
      return new Vector3(position.x, position.y, displayIndex);

    // An index beyond the connected displays falls back to the primary display.
    if (displayIndex >= Display.displays.Length)
      displayIndex = 0;

    display = Display.displays[displayIndex];

    // Scaling only matters when the display renders at a resolution other than its native one.
    if (display.renderingWidth != display.systemWidth ||
        display.renderingHeight != display.systemHeight) {
      float systemAspect = (float)display.systemWidth / display.systemHeight;
      Vector2 size = new Vector2(display.renderingWidth, display.renderingHeight);
      Vector2 offset = Vector2.zero;

      if (Screen.fullScreen) {
        // Example: native 1920x1080 and a rendering and screen size of 1440x1080. Since 1080 ×
        // 1.333 = 1440 < 1920, size.x becomes 1920 and offset.x becomes 240, centring the narrower
        // image.
        if (display.systemHeight * ((float)Screen.width / Screen.height) <
            display.systemWidth) {
          size.x = display.renderingHeight * systemAspect;
          offset.x = (size.x - display.renderingWidth) * 0.5f;
        } else {
          size.y = display.renderingWidth / systemAspect;
          offset.y = (size.y - display.renderingHeight) * 0.5f;
        }
      }

      Vector2 extent = size - offset;

      if (position.y < -offset.y || position.y > extent.y ||
          position.x < -offset.x || position.x > extent.x) {
        Vector2 scaled = position;

        if (!Screen.fullScreen) {
          scaled.x -= (display.renderingWidth - display.systemWidth) * 0.5f;
          scaled.y -= (display.renderingHeight - display.systemHeight) * 0.5f;
        } else {
          scaled += offset;
          scaled.x *= display.systemWidth / size.x;
          scaled.y *= display.systemHeight / size.y;
        }

        Vector3 result = new Vector3(scaled.x, scaled.y, displayIndex);

        // The rescaled point is returned only for a nonzero display index; display 0 falls through
        // to the raw position.
        if (result.z != 0f) return result;
      }

      return new Vector3(position.x, position.y, 0f);
    }

    return new Vector3(position.x, position.y, displayIndex);
  }
}
}

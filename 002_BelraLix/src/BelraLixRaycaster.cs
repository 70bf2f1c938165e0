#nullable enable

using System.Collections.Generic;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;



namespace BelraLix {


// A standalone UI raycaster. Unlike a graphic raycaster it owns no discovery -
// it gathers its canvas's raycastable hosts and the graphics registered against
// the canvas, and reports results in the stock contract's terms.
[RequireComponent(typeof(Canvas))]
[DisallowMultipleComponent]
[AddComponentMenu("BelraLix/Core/BelraLixRaycaster")]
public sealed partial class BelraLixRaycaster : BaseRaycaster {

  private Canvas? canvas;
  /// <summary>
  /// re-fetched whenever the cached reference compares null, including after destruction.
  /// </summary>
  private Canvas Canvas => canvas != null ? canvas! : canvas = GetComponent<Canvas>();

  public override Camera? eventCamera => EventCameraOf(Canvas);

  /// <summary>
  /// an overlay canvas orders against other modules by its own sorting order; the rest defer to the
  /// base.
  /// </summary>
  public override int sortOrderPriority => Canvas.renderMode ==
      RenderMode.ScreenSpaceOverlay ? Canvas.sortingOrder : base.sortOrderPriority;

  public override int renderOrderPriority => Canvas.renderMode ==
      RenderMode.ScreenSpaceOverlay ? Canvas.rootCanvas.renderOrder
      : base.renderOrderPriority;
#nullable disable

  /// <summary>
  /// shared by every instance; each use clears it before leaving, including on the early return.
  /// </summary>
  private static readonly List<Component> components = new List<Component>();

  private struct Hit {

    public GameObject gameObject;
    public int depth;
  }

  // reused between casts; cleared on return
  private static readonly PooledList<Hit> hits = new PooledList<Hit>();

  /// <summary>
  /// descending depth, so the highest depth, drawn last and on top, comes first.
  /// </summary>
  private static readonly System.Comparison<Hit> byDepth = static (a, b) =>
      b.depth.CompareTo(a.depth);

  // under a GraphicRaycaster the graphics are that module's alone - vouch with
  // it, and add no graphics of our own
  public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList) {
    Canvas canvas = Canvas;

    if (canvas == null) return;

    bool vouched = TryGetComponent<GraphicRaycaster>(out var vouch) &&
        vouch.isActiveAndEnabled;

    Collect(canvas, vouched ? vouch : this,
        vouched ? null : GraphicRegistry.GetRaycastableGraphicsForCanvas(canvas),
        eventData, resultAppendList);
  }

  internal static void Collect(Canvas target, BaseRaycaster module,
      IList<Graphic>? graphics, PointerEventData eventData,
      List<RaycastResult> resultAppendList) {
    IReadOnlyList<CanvasHost> raycastables = CanvasHost.RaycastablesOf(target);

    if (raycastables.Count == 0 &&
        (graphics == null || graphics!.Count == 0)) return;

    Camera? camera = EventCameraOf(target);
    // overlay or camera-less canvases take their own target display, others the camera's.
    int displayIndex = target.renderMode == RenderMode.ScreenSpaceOverlay ||
        camera == null ? target.targetDisplay : camera!.targetDisplay;

    Vector3 eventPosition = EventPosition(eventData);

    // the event position's z carries its display index, so a pointer on a display other than the
    // one this canvas renders to never hits.
    if ((int)eventPosition.z != displayIndex) return;

    Rect rootRect = target.rootCanvas.pixelRect;
    // without a camera the point is normalised against the root canvas rect, so x 960 on a rect at
    // 0 with width 1920 gives 0.5.
    Vector2 pos = camera == null ?
        new Vector2((eventPosition.x - rootRect.x) / rootRect.width,
            (eventPosition.y - rootRect.y) / rootRect.height)
        : (Vector2)camera!.ScreenToViewportPoint(eventPosition);

    if (pos.x < 0f || pos.x > 1f || pos.y < 0f || pos.y > 1f) return;

    hits.Clear();

    // hits collect unordered; the depth comparison below puts them in order
    for (int index = 0; index < raycastables.Count; index++) {
      CanvasHost element = raycastables[index];
      ICanvasHostClient hostClient = element.Client;

      if (!hostClient.RaycastTarget || element.Culled || element.Depth == -1 ||
          !RectTransformUtility.RectangleContainsScreenPoint(element.RectTransform,
              eventPosition, camera, hostClient.RaycastPadding)) continue;

      // beyond the far clip plane is never drawn
      if (camera != null &&
          camera!.WorldToScreenPoint(element.RectTransform.position).z >
          camera!.farClipPlane) continue;

      // the host's own surface: culling opinion, raycast area, and
      // subclass filtering - exactly a graphic's authority
      if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(element.RectTransform,
          eventPosition, camera, out Vector2 localPoint)) continue;

      if (!hostClient.Hit(localPoint)) continue;

      if (!PassesFilters(element.RectTransform, eventPosition, camera)) continue;

      hits.Add(new Hit {
          gameObject = element.Owner.gameObject, depth = element.Depth });
    }

    if (graphics != null)
      for (int index = 0; index < graphics.Count; index++) {
        Graphic graphic = graphics[index];

        // a graphic with depth -1 has not been drawn by its canvas.
        if (!graphic.raycastTarget || graphic.canvasRenderer.cull ||
            graphic.depth == -1 || !RectTransformUtility
                .RectangleContainsScreenPoint(graphic.rectTransform, eventPosition,
                    camera, graphic.raycastPadding)) continue;

        // same as the host's: beyond the far clip plane is never drawn
        if (camera != null &&
            camera!.WorldToScreenPoint(graphic.rectTransform.position).z >
            camera!.farClipPlane) continue;

        if (!graphic.Raycast(eventPosition, camera)) continue;

        hits.Add(new Hit {
            gameObject = graphic.gameObject, depth = graphic.depth });
      }

    if (hits.Count == 0) return;

    // same ordering as the graphic raycaster: unordered pass then a depth
    // sorting, so the first target rendered on top is first
    hits.Sort(byDepth);

    // overlay keeps the default ray and a distance of 0, so worldPosition is the ray origin.
    Ray screenRay = camera != null ?
        camera!.ScreenPointToRay(eventPosition) : new Ray();

    for (int index = 0; index < hits.Count; index++) {
      GameObject go = hits[index].gameObject;
      Transform transforms = go.transform;
      Vector3 normal = transforms.forward;

      // facing away: without a camera the rotation's forward is tested instead
      if (camera == null ?
          Vector3.Dot(Vector3.forward, transforms.rotation * Vector3.forward) <= 0f :
          Vector3.Dot(transforms.position -
              camera!.transform.position -
              camera!.transform.forward * camera!.nearClipPlane,
              normal) < 0f) continue;

      float distance = 0f;

      if (camera != null && target.renderMode != RenderMode.ScreenSpaceOverlay) {
        // ray-plane intersection along the element's forward, distance = n·(p - o) / n·d; a
        // negative value lies behind the ray's origin.
        distance = Vector3.Dot(normal, transforms.position - screenRay.origin) /
            Vector3.Dot(normal, screenRay.direction);

        if (distance < 0f) continue;
      }

      resultAppendList.Add(new RaycastResult {
          gameObject = go,
          module = module,
          distance = distance,
          screenPosition = eventPosition,
          displayIndex = displayIndex,
          index = resultAppendList.Count,
          depth = hits[index].depth,
          sortingLayer = target.sortingLayerID,
          sortingOrder = target.sortingOrder,
          worldPosition = screenRay.origin +
              screenRay.direction * distance,
          worldNormal = -normal,
      });
    }

    hits.Clear();
  }

  private static bool PassesFilters(Transform rect, Vector2 position,
      Camera? camera) {
    bool ignoreParent = false;

    for (Transform transform = rect; transform != null; transform = transform.parent) {
      transform.GetComponents(components);

      bool outOfBound = false;

      for (int index = 0; index < components.Count; index++) {
        Component component = components[index];

        if (component is Canvas canvas && canvas.overrideSorting)
          outOfBound = true;

        if (component is not ICanvasRaycastFilter filter) continue;

        // the host is its own authority: the surface owner speaks of itself
        // through Hit, never through the filter chain
        if (component is Graphic || component is ICanvasHostClient) continue;

        if (component is CanvasGroup group) {
          // once a group ignores parent groups, every group further up is skipped; that group
          // itself is still tested.
          if (!group.enabled || ignoreParent) continue;
          if (group.ignoreParentGroups) ignoreParent = true;
        }

        if (!filter.IsRaycastLocationValid(position, camera)) {
          components.Clear();

          return false;
        }
      }

      components.Clear();

      // a canvas that overrides sorting ends the walk after its own components are checked, so
      // filters above it never apply.
      if (outOfBound) break;
    }

    return true;
  }
}
}

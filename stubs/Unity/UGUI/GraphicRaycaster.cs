// Stand-in for UnityEngine.UI.GraphicRaycaster (Unity UI package); written from Unity's documentation and this
// project's callers, not Unity's code. It raycasts against the graphics registered with its canvas: a graphic is hit
// when it is drawn, a raycast target and not culled, the pointer falls in its padded rect on the canvas's display and
// within the camera's view, and its raycast filters pass. Hits come topmost (greatest depth) first; graphics facing
// away are skipped. Blocking objects are not consulted.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        Canvas m_Canvas;

        Canvas canvas => m_Canvas != null ? m_Canvas : m_Canvas = GetComponent<Canvas>();

        /// <summary>None for an overlay canvas or a camera canvas without a camera; otherwise the canvas's camera, or the main camera.</summary>
        public override Camera eventCamera
        {
            get
            {
                Canvas target = canvas;
                if (target == null || target.renderMode == RenderMode.ScreenSpaceOverlay
                    || (target.renderMode == RenderMode.ScreenSpaceCamera && target.worldCamera == null)) return null;
                return target.worldCamera != null ? target.worldCamera : Camera.main;
            }
        }

        /// <summary>An overlay canvas orders by its sorting order.</summary>
        public override int sortOrderPriority
            => canvas != null && canvas.renderMode == RenderMode.ScreenSpaceOverlay ? canvas.sortingOrder : base.sortOrderPriority;

        /// <summary>An overlay canvas orders by its root canvas's render order.</summary>
        public override int renderOrderPriority
            => canvas != null && canvas.renderMode == RenderMode.ScreenSpaceOverlay ? canvas.rootCanvas.renderOrder : base.renderOrderPriority;

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            Canvas target = canvas;
            if (target == null) return;
            IList<Graphic> graphics = GraphicRegistry.GetRaycastableGraphicsForCanvas(target);
            if (graphics.Count == 0) return;

            Camera camera = eventCamera;
            int displayIndex = target.renderMode == RenderMode.ScreenSpaceOverlay || camera == null ? target.targetDisplay : camera.targetDisplay;
            if (eventData.displayIndex != displayIndex) return;

            Vector2 position = eventData.position;
            Vector2 viewport = camera == null
                ? new Vector2(position.x / Screen.width, position.y / Screen.height)
                : (Vector2)camera.ScreenToViewportPoint(position);
            if (viewport.x < 0f || viewport.x > 1f || viewport.y < 0f || viewport.y > 1f) return;

            var hits = new List<Graphic>();
            foreach (Graphic graphic in graphics)
            {
                if (graphic.depth == -1 || !graphic.raycastTarget || graphic.canvasRenderer.cull) continue;
                if (!RectTransformUtility.RectangleContainsScreenPoint(graphic.rectTransform, position, camera, graphic.raycastPadding)) continue;
                if (camera != null && camera.WorldToScreenPoint(graphic.rectTransform.position).z > camera.farClipPlane) continue;
                if (graphic.Raycast(position, camera)) hits.Add(graphic);
            }
            hits.Sort((a, b) => b.depth.CompareTo(a.depth));

            Ray ray = camera != null ? camera.ScreenPointToRay(position) : new Ray();
            foreach (Graphic hit in hits)
            {
                Transform t = hit.transform;
                Vector3 forward = t.forward;
                Vector3 facing = camera != null ? camera.transform.forward : Vector3.forward;
                if (Vector3.Dot(facing, forward) <= 0f) continue;

                float distance = 0f;
                if (camera != null && target.renderMode != RenderMode.ScreenSpaceOverlay)
                {
                    distance = Vector3.Dot(forward, t.position - ray.origin) / Vector3.Dot(forward, ray.direction);
                    if (distance < 0f) continue;
                }

                resultAppendList.Add(new RaycastResult
                {
                    gameObject = hit.gameObject,
                    module = this,
                    distance = distance,
                    screenPosition = position,
                    displayIndex = displayIndex,
                    index = resultAppendList.Count,
                    depth = hit.depth,
                    sortingLayer = target.sortingLayerID,
                    sortingOrder = target.sortingOrder,
                    worldPosition = ray.origin + ray.direction * distance,
                    worldNormal = -forward,
                });
            }
        }
    }
}

// Stand-in for UnityEngine.Canvas (Unity UI module); written from Unity's documentation and this project's
// callers, not Unity's code. It draws nothing; its render order is worked out from the sorting of the root canvases.
// The stand-in host raises willRenderCanvases once a frame, in the player loop's PostLateUpdate.PlayerUpdateCanvases,
// after LateUpdate and the host's PostLateUpdate callbacks and before the cameras render (StandIn.Host).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    public sealed class Canvas : Behaviour
    {
        public delegate void WillRenderCanvases();

        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
        public float scaleFactor { get; set; } = 1f;
        public float referencePixelsPerUnit { get; set; } = 100f;
        public Camera worldCamera { get; set; }
        /// <summary>How far in front of its camera a camera canvas lies.</summary>
        public float planeDistance { get; set; } = 100f;
        /// <summary>A nested canvas that sorts on its own, by its layer and order, instead of with its parent.</summary>
        public bool overrideSorting { get; set; }
        public int sortingLayerID { get; set; }
        public int sortingOrder { get; set; }
        /// <summary>The display an overlay canvas draws on.</summary>
        public int targetDisplay { get; set; }
        /// <summary>The vertex streams beyond position, colour and the first UV set that the canvas passes to its shaders.</summary>
        public AdditionalCanvasShaderChannels additionalShaderChannels { get; set; }

        /// <summary>The canvas's screen rect in pixels: the camera's pixel rect for a camera canvas that has a camera,
        /// the whole screen otherwise.</summary>
        public Rect pixelRect => renderMode == RenderMode.ScreenSpaceCamera && worldCamera != null
            ? worldCamera.pixelRect
            : new Rect(0f, 0f, Screen.width, Screen.height);

        /// <summary>The place of this canvas's root among the active root canvases in the order they are drawn: by
        /// sorting layer, then sorting order, then hierarchy order.</summary>
        public int renderOrder
        {
            get
            {
                Canvas root = rootCanvas;
                var canvases = new List<Canvas>();
                World.FindAll(canvases, false);
                var roots = canvases.FindAll(c => c.isActiveAndEnabled && c.isRootCanvas);
                var order = new List<Canvas>(roots);
                order.Sort((a, b) =>
                {
                    int byLayer = SortingLayer.GetLayerValueFromID(a.sortingLayerID).CompareTo(SortingLayer.GetLayerValueFromID(b.sortingLayerID));
                    if (byLayer != 0) return byLayer;
                    if (a.sortingOrder != b.sortingOrder) return a.sortingOrder.CompareTo(b.sortingOrder);
                    return roots.IndexOf(a).CompareTo(roots.IndexOf(b));
                });
                return order.IndexOf(root);
            }
        }
        public bool isRootCanvas => transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null;

        /// <summary>The topmost canvas of the hierarchy this one is in.</summary>
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                {
                    var canvas = t.GetComponent<Canvas>();
                    if (canvas) root = canvas;
                }
                return root;
            }
        }

        /// <summary>The material UI graphics draw with when they set none.</summary>
        public static Material GetDefaultCanvasMaterial() => new Material(Shader.Find("UI/Default")) { name = "Default UI Material" };

        /// <summary>Raised just before the canvases render each frame.</summary>
        public static event WillRenderCanvases willRenderCanvases;

        /// <summary>Called by the host; a handler that throws is logged, as the player does.</summary>
        internal static void SendWillRenderCanvases()
        {
            try { willRenderCanvases?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }
}

// Stand-in for UnityEngine.Canvas (Unity UI module); written from Unity's documentation and this project's
// callers, not Unity's code. It draws nothing; the stand-in host raises willRenderCanvases once a frame, after
// LateUpdate and the PostLateUpdate callbacks and before the cameras render (StandIn.Host.Frame).
using System;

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
        /// <summary>A nested canvas that sorts on its own, by its layer and order, instead of with its parent.</summary>
        public bool overrideSorting { get; set; }
        public int sortingLayerID { get; set; }
        public int sortingOrder { get; set; }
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

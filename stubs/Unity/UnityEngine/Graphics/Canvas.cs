// Stand-in for UnityEngine.Canvas (Unity UI module); written from Unity's documentation and this project's
// callers, not Unity's code. It draws nothing; the stand-in host raises willRenderCanvases once a frame, after
// LateUpdate and the PostLateUpdate callbacks and before the cameras render (StandIn.Host.Frame).
using System;

namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        public delegate void WillRenderCanvases();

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

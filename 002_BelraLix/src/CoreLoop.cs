using System;
using UnityEngine;
using UnityEngine.StandIn;
using Object = UnityEngine.Object;

namespace BelraLix
{
    /// <summary>
    /// Core's per-frame callbacks, in phases run in this order each frame: Maintaining at the
    /// start, Updating before the behaviours' Update, then, where the frame is rendered,
    /// CanvasScaling and CanvasPreRendering before canvases render (before
    /// Canvas.willRenderCanvases) and Rendering once for each camera, with
    /// <see cref="RenderingCamera"/> set to it. The player loop drives it; here that is the
    /// stand-in host's loop, whose cameras render after the canvases' event.
    /// </summary>
    public static class CoreLoop
    {
        public static readonly Phase Maintaining = new Phase();
        public static readonly Phase Updating = new Phase();
        public static readonly Phase CanvasScaling = new Phase();
        public static readonly Phase CanvasPreRendering = new Phase();
        public static readonly Phase Rendering = new Phase();

        /// <summary>Counts the frames begun since the loop was first used.</summary>
        public static int Frame { get; private set; }

        /// <summary>The camera Rendering runs for; null outside it.</summary>
        public static Camera RenderingCamera { get; private set; }

        static CoreLoop()
        {
            // The static constructor runs once, so each phase is driven once per frame.
            Host.Initialization += BeginFrame;
            Host.Update += Updating.Tick;
            Host.PostLateUpdate += PrepareCanvases;
            Host.Render += Render;
        }

        static void BeginFrame()
        {
            Frame++;
            Maintaining.Tick();
        }

        static void PrepareCanvases()
        {
            CanvasScaling.Tick();
            CanvasPreRendering.Tick();
        }

        static void Render()
        {
            // The stand-in's cameras have no render callbacks: each enabled camera renders here,
            // in instance id order.
            foreach (Camera camera in Object.FindObjectsByType<Camera>(FindObjectsSortMode.InstanceID))
            {
                if (!camera.isActiveAndEnabled) continue;
                RenderingCamera = camera;
                try { Rendering.Tick(); }
                finally { RenderingCamera = null; }
            }
        }

        /// <summary>
        /// One phase's callbacks. A callback added while the phase runs first runs the next
        /// frame; one removed while it runs does not run again. A callback that throws is logged
        /// and the others still run.
        /// </summary>
        public sealed class Phase
        {
            readonly Roster<Action> callbacks = new Roster<Action>();

            internal Phase() { }

            public TickHandle Add(Action callback) => new TickHandle { registration = callbacks.Add(callback) };

            /// <summary>Clears the handle; a default or already removed handle does nothing.</summary>
            public void Remove(ref TickHandle handle) => callbacks.Remove(ref handle.registration);

            /// <summary>
            /// Adds the callback when on and the handle is not registered, removes it when off;
            /// anything else leaves the handle as it is.
            /// </summary>
            public void Toggle(ref TickHandle handle, Action callback, bool on)
            {
                if (!on) Remove(ref handle);
                else if (!handle.registration.IsActive) handle = Add(callback);
            }

            internal void Tick() => callbacks.Dispatch(default(Invoker));

            readonly struct Invoker : IRosterInvoker<Action>
            {
                public void Invoke(Action callback) => callback();
            }
        }
    }
}

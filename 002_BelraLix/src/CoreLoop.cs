using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.LowLevel;
using UnityEngine.PlayerLoop;
using UnityEngine.Rendering;

namespace BelraLix
{
    /// <summary>
    /// Core's per-frame callbacks, in phases run in this order each frame: Maintaining at the
    /// start, Updating before the behaviours' Update, then, where the frame is rendered,
    /// CanvasScaling and CanvasPreRendering before canvases render (before
    /// Canvas.willRenderCanvases) and Rendering once for each camera, with
    /// <see cref="RenderingCamera"/> set to it. Its systems sit in the player loop: Maintaining
    /// first in Initialization, Updating first in Update, the canvas phases in PostLateUpdate
    /// before PlayerUpdateCanvases; Rendering runs on the pipeline's beginCameraRendering.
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
            Insert(typeof(Initialization), null, BeginFrame);
            Insert(typeof(Update), null, Updating.Tick);
            Insert(typeof(PostLateUpdate), typeof(PostLateUpdate.PlayerUpdateCanvases), PrepareCanvases);
            RenderPipelineManager.beginCameraRendering += Render;
        }

        /// <summary>
        /// Adds a system running <paramref name="update"/> to the player loop's
        /// <paramref name="phase"/>, before its subsystem of type <paramref name="before"/>, or
        /// first when that is null.
        /// </summary>
        internal static void Insert(Type phase, Type before, PlayerLoopSystem.UpdateFunction update)
        {
            PlayerLoopSystem loop = PlayerLoop.GetCurrentPlayerLoop();
            int at = Array.FindIndex(loop.subSystemList, system => system.type == phase);
            var systems = new List<PlayerLoopSystem>(loop.subSystemList[at].subSystemList ?? Array.Empty<PlayerLoopSystem>());
            systems.Insert(Math.Max(0, systems.FindIndex(system => system.type == before)),
                new PlayerLoopSystem { type = update.Method.DeclaringType, updateDelegate = update });
            loop.subSystemList[at].subSystemList = systems.ToArray();
            PlayerLoop.SetPlayerLoop(loop);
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

        static void Render(ScriptableRenderContext context, Camera camera)
        {
            RenderingCamera = camera;
            try { Rendering.Tick(); }
            finally { RenderingCamera = null; }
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

using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BelraLix
{
    /// <summary>
    /// Collects the canvas hosts that owe a rebuild and builds them in one pass just before canvases render.
    /// </summary>
    public static class CanvasVisualBatch
    {
        private static readonly List<CanvasHost> pending = new List<CanvasHost>(64);

        private static bool initialized;

        private static bool running;

        /// <summary>
        /// Raised after a pass built at least one host, once the pending list is cleared, and on
        /// <see cref="NotifyBuilt"/>. A host scheduled from inside a handler is built in a later pass.
        /// </summary>
        public static event Action Built;

        private static void EnsureInitialized()
        {
            if (initialized) { return; }

            initialized = true;
            _ = CanvasUpdateRegistry.instance;
            Canvas.willRenderCanvases += Process;
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void Rebind()
        {
            if (!initialized) { return; }

            // Touching the registry creates it, so its willRenderCanvases handler is subscribed
            // before Process and runs first.
            _ = CanvasUpdateRegistry.instance;
            // Removing before adding leaves exactly one subscription however often this runs.
            Canvas.willRenderCanvases -= Process;
            Canvas.willRenderCanvases += Process;
        }

        internal static void Schedule(CanvasHost host)
        {
            EnsureInitialized();
            // A host already pending keeps its slot, so scheduling twice never adds a second
            // entry.
            if (host.batchSlot >= 0) { return; }

            host.batchSlot = pending.Count;
            pending.Add(host);
        }

        internal static void Withdraw(CanvasHost host)
        {
            int slot = host.batchSlot;
            // The slot is reset before the bounds check, so a later Schedule can add the host
            // again even if its old slot has gone stale.
            host.batchSlot = -1;

            // The slot may already hold another host; only clear it while it still points at this one.
            if ((uint)slot >= (uint)pending.Count) { return; }

            if (pending[slot] == host) { pending[slot] = null; }
        }

        internal static void NotifyBuilt()
        {
            Built?.Invoke();
        }

        private static void Process()
        {
            // Building can raise this callback again; the guard keeps it from re-entering.
            if (running) { return; }

            running = true;
            try
            {
                // Returning inside the try still runs the finally, so the guard is always reset.
                if (pending.Count == 0) { return; }

                bool built = false;
                for (int index = 0; index < pending.Count; index++)
                {
                    CanvasHost candidate = pending[index];
                    if (candidate == null) { continue; }

                    // The slot is freed before Build, so a host that reschedules itself while
                    // building is appended and built later in this same loop.
                    pending[index] = null;
                    candidate.batchSlot = -1;

                    // A culled or no longer owing host is dropped, not kept; it builds again only
                    // after a new Schedule.
                    if (candidate.Culled || !candidate.Owes) { continue; }

                    candidate.Build();
                    built = true;
                }

                pending.Clear();

                if (built) { Built?.Invoke(); }
            }
            finally
            {
                running = false;
            }
        }
    }

    /// <summary>
    /// Raycaster for canvases that hold CanvasVisuals. It steps in only beside an active GraphicRaycaster
    /// and where no active BelraLixRaycaster handles the canvas.
    /// </summary>
    [AddComponentMenu("")]
    internal sealed class CanvasVisualRaycaster : BaseRaycaster
    {
        private Canvas canvas;

        private Canvas Canvas => canvas != null ? canvas : canvas = GetComponent<Canvas>();

        public override Camera eventCamera
        {
            get
            {
                Canvas target = Canvas;
                return target != null ? BelraLixRaycaster.EventCameraOf(target) : null;
            }
        }

        public override void Raycast(UnityEngine.EventSystems.PointerEventData eventData, List<UnityEngine.EventSystems.RaycastResult> resultAppendList)
        {
            // Needs an active GraphicRaycaster; an active BelraLixRaycaster takes the canvas over.
            if (!TryGetComponent(out GraphicRaycaster graphics) || !graphics.isActiveAndEnabled) { return; }
            if (TryGetComponent(out BelraLixRaycaster native) && native.isActiveAndEnabled) { return; }

            BelraLixRaycaster.Collect(Canvas, graphics, null, eventData, resultAppendList);
        }
    }
}

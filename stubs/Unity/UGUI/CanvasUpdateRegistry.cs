// Stand-in for UnityEngine.UI.CanvasUpdate, ICanvasElement and CanvasUpdateRegistry (Unity UI package); written from
// Unity's documentation and this project's callers, not Unity's code. Elements queued for a rebuild are rebuilt
// when the canvases are about to render (Canvas.willRenderCanvases): the layout queue through Prelayout, Layout and
// PostLayout, then the clippers of ClipperRegistry clip, then the graphic queue through PreRender and LatePreRender.
// An element queued twice is rebuilt once.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public enum CanvasUpdate { Prelayout = 0, Layout = 1, PostLayout = 2, PreRender = 3, LatePreRender = 4, MaxUpdateValue = 5 }

    public interface ICanvasElement
    {
        void Rebuild(CanvasUpdate executing);
        Transform transform { get; }
        void LayoutComplete();
        void GraphicUpdateComplete();
        bool IsDestroyed();
    }

    public class CanvasUpdateRegistry
    {
        static readonly List<ICanvasElement> s_Layout = new List<ICanvasElement>();
        static readonly List<ICanvasElement> s_Graphic = new List<ICanvasElement>();
        static readonly CanvasUpdateRegistry s_Instance = new CanvasUpdateRegistry();
        static bool s_Hooked;
        static bool s_Performing;

        CanvasUpdateRegistry() { }

        /// <summary>The registry; getting it subscribes its rebuild to Canvas.willRenderCanvases, ahead of later subscribers.</summary>
        public static CanvasUpdateRegistry instance
        {
            get
            {
                Hook();
                return s_Instance;
            }
        }

        public static bool IsRebuildingGraphics() => s_Performing;

        public static void RegisterCanvasElementForLayoutRebuild(ICanvasElement element) => Queue(s_Layout, element);

        public static void RegisterCanvasElementForGraphicRebuild(ICanvasElement element) => Queue(s_Graphic, element);

        public static void UnRegisterCanvasElementForRebuild(ICanvasElement element)
        {
            s_Layout.Remove(element);
            s_Graphic.Remove(element);
        }

        static void Queue(List<ICanvasElement> queue, ICanvasElement element)
        {
            Hook();
            if (!queue.Contains(element)) queue.Add(element);
        }

        static void Hook()
        {
            if (s_Hooked) return;
            s_Hooked = true;
            Canvas.willRenderCanvases += PerformUpdate;
            StandIn.Host.Resetting += () => { s_Layout.Clear(); s_Graphic.Clear(); };
        }

        static void PerformUpdate()
        {
            s_Performing = true;
            try
            {
                Run(s_Layout, CanvasUpdate.Prelayout, CanvasUpdate.PostLayout, e => e.LayoutComplete());
                ClipperRegistry.instance.Cull();
                Run(s_Graphic, CanvasUpdate.PreRender, CanvasUpdate.LatePreRender, e => e.GraphicUpdateComplete());
            }
            finally { s_Performing = false; }
        }

        static void Run(List<ICanvasElement> queue, CanvasUpdate first, CanvasUpdate last, System.Action<ICanvasElement> complete)
        {
            var elements = queue.ToArray();
            queue.Clear();
            for (CanvasUpdate update = first; update <= last; update++)
                foreach (ICanvasElement element in elements)
                {
                    if (element.IsDestroyed()) continue;
                    try { element.Rebuild(update); }
                    catch (System.Exception e) { Debug.LogException(e); }
                }
            foreach (ICanvasElement element in elements)
                if (!element.IsDestroyed()) complete(element);
        }
    }
}

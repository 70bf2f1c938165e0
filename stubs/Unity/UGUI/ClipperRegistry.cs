// Stand-in for UnityEngine.UI.ClipperRegistry (Unity UI package); written from Unity's documentation and this
// project's callers, not Unity's code. The registered clippers, asked to clip (Cull) by CanvasUpdateRegistry once
// each canvas update, after layout and before the graphics rebuild, in registration order. A clipper registered
// twice is kept once. A new play session of the stand-in host starts with none.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class ClipperRegistry
    {
        static readonly ClipperRegistry s_Instance = new ClipperRegistry();
        readonly List<IClipper> m_Clippers = new List<IClipper>();

        protected ClipperRegistry() { }

        static ClipperRegistry()
        {
            StandIn.Host.Resetting += () => s_Instance.m_Clippers.Clear();
        }

        public static ClipperRegistry instance => s_Instance;

        public void Cull()
        {
            foreach (IClipper clipper in m_Clippers.ToArray())
            {
                if (clipper is Object o && o == null) continue;
                try { clipper.PerformClipping(); }
                catch (System.Exception e) { Debug.LogException(e); }
            }
        }

        public static void Register(IClipper c)
        {
            if (c == null || s_Instance.m_Clippers.Contains(c)) return;
            s_Instance.m_Clippers.Add(c);
            // Clipping runs inside the canvas update, which has to be hooked for it to run.
            _ = CanvasUpdateRegistry.instance;
        }

        public static void Unregister(IClipper c) => s_Instance.m_Clippers.Remove(c);
    }
}

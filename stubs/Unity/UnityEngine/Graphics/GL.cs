// Stand-in for UnityEngine.GL (Unity engine core module); written from Unity's documentation and this project's
// callers, not Unity's code. The stand-in draws no immediate-mode geometry and sets no GL matrices: it keeps the
// sRGB write switch and counts the matrix saves, so a PopMatrix without its PushMatrix fails.
using System;

namespace UnityEngine
{
    public static class GL
    {
        static int s_Saved;

        /// <summary>Whether writes into sRGB render textures convert linear values to sRGB; on by default.</summary>
        public static bool sRGBWrite { get; set; } = true;

        public static void PushMatrix() => s_Saved++;

        public static void PopMatrix()
        {
            if (s_Saved == 0) throw new InvalidOperationException("GL.PopMatrix without a matching GL.PushMatrix.");
            s_Saved--;
        }
    }
}

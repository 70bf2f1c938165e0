// Stand-in for UnityEngine.Font (Unity text rendering module); written from Unity's documentation and this project's
// callers, not Unity's code. The stand-in rasterizes no font: textureRebuilt is raised by nothing here and keeps its
// subscribers as Unity's static event does.
using System;

namespace UnityEngine
{
    public sealed class Font : Object
    {
        /// <summary>Raised when a dynamic font's texture was rebuilt.</summary>
        public static event Action<Font> textureRebuilt;
    }
}

// Stand-in for UnityEngine.AdditionalCanvasShaderChannels (Unity UI module); written from Unity's documentation and
// this project's callers, not Unity's code. The vertex streams a canvas passes to its shaders beyond position, colour
// and the first UV set, as flags.
using System;

namespace UnityEngine
{
    [Flags]
    public enum AdditionalCanvasShaderChannels
    {
        None = 0,
        TexCoord1 = 1,
        TexCoord2 = 2,
        TexCoord3 = 4,
        Normal = 8,
        Tangent = 16,
    }
}

using UnityEngine;

namespace BelraLix
{
    /// <summary>The width lines wrap at, handed to the text's OnResolveLayoutWidth handlers with the content box: handlers may change it.</summary>
    public struct LayoutWidthContext
    {
        public Rect box;
        public float width;
    }
}

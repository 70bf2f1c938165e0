using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// A component that clips what lies under it in a canvas capture: a rect in its own local
    /// space, or null while it clips nothing. An empty rect hides everything under it.
    /// </summary>
    public interface ICanvasClipSource
    {
        Rect? CanvasClipRect { get; }
    }
}

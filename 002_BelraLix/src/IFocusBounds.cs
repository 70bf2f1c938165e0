using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// A rect component whose focus area differs from its rect. Focus navigation measures the
    /// distances between objects with this rect, in the component's local space, instead of the
    /// RectTransform's own rect.
    /// </summary>
    public interface IFocusBounds
    {
        Rect FocusBounds { get; }
    }
}

// Stand-in for UnityEngine.InputSystem.UI.UIPointerType (Unity Input System package); written from Unity's
// documentation and this project's callers, not Unity's code.
namespace UnityEngine.InputSystem.UI
{
    /// <summary>The kind of device behind a UI pointer.</summary>
    public enum UIPointerType
    {
        None = 0,
        MouseOrPen = 1,
        Touch = 2,
        /// <summary>A device in space, such as an XR controller, that points with its position and orientation.</summary>
        Tracked = 3,
    }
}

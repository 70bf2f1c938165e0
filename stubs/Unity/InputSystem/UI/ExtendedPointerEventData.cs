// Stand-in for UnityEngine.InputSystem.UI.ExtendedPointerEventData (Unity Input System package); written from Unity's
// documentation and this project's callers, not Unity's code. Pointer event data with the kind of pointer, the device
// behind it and, for a tracked device, its pose.
using UnityEngine.EventSystems;

namespace UnityEngine.InputSystem.UI
{
    public class ExtendedPointerEventData : PointerEventData
    {
        public ExtendedPointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public UIPointerType pointerType { get; set; }

        /// <summary>The device the event came from, where it is known.</summary>
        public InputDevice device { get; set; }

        /// <summary>The tracked device's position in world space, for a Tracked pointer.</summary>
        public Vector3 trackedDevicePosition { get; set; }

        /// <summary>The tracked device's orientation in world space, for a Tracked pointer.</summary>
        public Quaternion trackedDeviceOrientation { get; set; }
    }
}

// Stand-in for UnityEngine.InputSystem.InputDevice, Pointer and Pen (Unity Input System package); written from Unity's
// documentation and this project's callers, not Unity's code. The kinds of device an event can come from; the
// stand-in has no device of these kinds behind its actions, and the types serve to tell devices apart.
namespace UnityEngine.InputSystem
{
    /// <summary>A physical or virtual input device.</summary>
    public class InputDevice
    {
    }

    /// <summary>A device that points at a screen position: a mouse, a pen or a touch screen.</summary>
    public class Pointer : InputDevice
    {
    }

    /// <summary>A pen or stylus.</summary>
    public class Pen : Pointer
    {
    }
}

// Stand-in for UnityEngine.Input, Touch, TouchPhase and IMECompositionMode (Unity engine input module, the legacy
// input manager); written from Unity's documentation and this project's callers, not Unity's code. The keys are the
// stand-in keyboard's (InputSystem.Keyboard.current, which a host presses through InputStandIn), as in a player that
// reads both input systems; a key the keyboard lacks is never held. There is no mouse or touch screen behind the
// legacy manager: no button is held, there are no touches, the mouse rests at the origin and no text is typed. The
// IME settings are kept as they are set.
namespace UnityEngine
{
    /// <summary>Where a touch is in its life.</summary>
    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    /// <summary>Whether the input method editor composes text.</summary>
    public enum IMECompositionMode { Auto = 0, On = 1, Off = 2 }

    /// <summary>One finger on a touch screen.</summary>
    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        /// <summary>Whether the stand-in keyboard's key is held.</summary>
        public static bool GetKey(KeyCode key) => Control(key)?.isPressed ?? false;

        /// <summary>Whether the stand-in keyboard's key went down this frame.</summary>
        public static bool GetKeyDown(KeyCode key) => Control(key)?.wasPressedThisFrame ?? false;

        static InputSystem.Controls.KeyControl Control(KeyCode key)
        {
            var keyboard = InputSystem.Keyboard.current;
            switch (key)
            {
                case KeyCode.Tab: return keyboard.tabKey;
                case KeyCode.LeftShift: return keyboard.leftShiftKey;
                case KeyCode.Home: return keyboard.homeKey;
                case KeyCode.End: return keyboard.endKey;
                case KeyCode.PageUp: return keyboard.pageUpKey;
                case KeyCode.PageDown: return keyboard.pageDownKey;
                case KeyCode.F2: return keyboard.f2Key;
                case KeyCode.F3: return keyboard.f3Key;
                case KeyCode.F4: return keyboard.f4Key;
                case KeyCode.Return: return keyboard.FindKey("enter");
                case KeyCode.KeypadEnter: return keyboard.FindKey("numpadEnter");
                case KeyCode.LeftControl: return keyboard.FindKey("leftCtrl");
                case KeyCode.RightControl: return keyboard.FindKey("rightCtrl");
                case KeyCode.LeftCommand: return keyboard.FindKey("leftMeta");
                case KeyCode.RightCommand: return keyboard.FindKey("rightMeta");
                case KeyCode.Menu: return keyboard.FindKey("contextMenu");
                default:
                    // The other keys by their name in camel case: Backspace "backspace", LeftArrow "leftArrow", A "a".
                    string name = key.ToString();
                    return keyboard.FindKey(char.ToLowerInvariant(name[0]) + name.Substring(1));
            }
        }

        /// <summary>Whether the mouse button went down this frame: never, with no mouse.</summary>
        public static bool GetMouseButtonDown(int button) => false;

        /// <summary>Whether the mouse button is held: never, with no mouse.</summary>
        public static bool GetMouseButton(int button) => false;

        /// <summary>The mouse position in pixels: the origin, with no mouse.</summary>
        public static Vector3 mousePosition => Vector3.zero;

        /// <summary>How many fingers touch the screen: none.</summary>
        public static int touchCount => 0;

        /// <summary>A touch by index; there are none to get.</summary>
        public static Touch GetTouch(int index) => throw new System.ArgumentException("Index out of bounds: the stand-in has no touches.", nameof(index));

        /// <summary>The text typed this frame: none.</summary>
        public static string inputString => string.Empty;

        /// <summary>The text the IME is composing: none.</summary>
        public static string compositionString => string.Empty;

        public static IMECompositionMode imeCompositionMode { get; set; } = IMECompositionMode.Auto;

        /// <summary>Where the IME's composition window goes, in screen pixels.</summary>
        public static Vector2 compositionCursorPos { get; set; }
    }
}

/*
 * Translates Unity key codes into NativeKeyCode values and classifies keys by their numeric code.
 * TryFromUnity maps a Unity key, or yields None and false, and IsLetter can test the mapped key,
 * while IsDeliverable checks raw integer codes against a fixed range.
 */
using UnityEngine;

namespace BelraLix
{
    public static class NativeKeyCodeExtensions
    {
        /// <summary>
        /// Being const, this value is compiled into any code that reads it.
        /// </summary>
        public const NativeKeyCode MaxDelivered = NativeKeyCode.ContextMenu;

        /// <summary>
        /// Takes a raw int so a code can be checked before it is cast to NativeKeyCode. It accepts
        /// 0 through 44 inclusive except 30: 29 and 44 pass, while 30, 45 and -1 fail.
        /// </summary>
        public static bool IsDeliverable(int keyCode)
        {
            return keyCode >= 0 &&
                keyCode <= 44 &&
                keyCode != 30;
        }

        public static bool IsLetter(NativeKeyCode key) =>
            (int)key <= 14 ||
            key == NativeKeyCode.I ||
            key == NativeKeyCode.U ||
            ((int)key >= 34 && (int)key <= 42);

        /// <summary>
        /// Unity's Menu key maps to ContextMenu, the only entry whose names differ.
        /// </summary>
        internal static bool TryFromUnity(UnityEngine.KeyCode key, out NativeKeyCode native)
        {
            // Any Unity key not listed falls to the discard arm and becomes None.
            native = key switch
            {
                UnityEngine.KeyCode.LeftArrow => NativeKeyCode.LeftArrow,
                UnityEngine.KeyCode.RightArrow => NativeKeyCode.RightArrow,
                UnityEngine.KeyCode.UpArrow => NativeKeyCode.UpArrow,
                UnityEngine.KeyCode.DownArrow => NativeKeyCode.DownArrow,
                UnityEngine.KeyCode.Home => NativeKeyCode.Home,
                UnityEngine.KeyCode.End => NativeKeyCode.End,
                UnityEngine.KeyCode.PageUp => NativeKeyCode.PageUp,
                UnityEngine.KeyCode.PageDown => NativeKeyCode.PageDown,
                UnityEngine.KeyCode.Backspace => NativeKeyCode.Backspace,
                UnityEngine.KeyCode.Delete => NativeKeyCode.Delete,
                UnityEngine.KeyCode.Return => NativeKeyCode.Return,
                UnityEngine.KeyCode.KeypadEnter => NativeKeyCode.KeypadEnter,
                UnityEngine.KeyCode.Tab => NativeKeyCode.Tab,
                UnityEngine.KeyCode.Escape => NativeKeyCode.Escape,
                UnityEngine.KeyCode.Insert => NativeKeyCode.Insert,
                UnityEngine.KeyCode.Backslash => NativeKeyCode.Backslash,
                UnityEngine.KeyCode.F10 => NativeKeyCode.F10,
                UnityEngine.KeyCode.Menu => NativeKeyCode.ContextMenu,
                UnityEngine.KeyCode.A => NativeKeyCode.A,
                UnityEngine.KeyCode.B => NativeKeyCode.B,
                UnityEngine.KeyCode.C => NativeKeyCode.C,
                UnityEngine.KeyCode.D => NativeKeyCode.D,
                UnityEngine.KeyCode.E => NativeKeyCode.E,
                UnityEngine.KeyCode.F => NativeKeyCode.F,
                UnityEngine.KeyCode.G => NativeKeyCode.G,
                UnityEngine.KeyCode.H => NativeKeyCode.H,
                UnityEngine.KeyCode.I => NativeKeyCode.I,
                UnityEngine.KeyCode.J => NativeKeyCode.J,
                UnityEngine.KeyCode.K => NativeKeyCode.K,
                UnityEngine.KeyCode.L => NativeKeyCode.L,
                UnityEngine.KeyCode.M => NativeKeyCode.M,
                UnityEngine.KeyCode.N => NativeKeyCode.N,
                UnityEngine.KeyCode.O => NativeKeyCode.O,
                UnityEngine.KeyCode.P => NativeKeyCode.P,
                UnityEngine.KeyCode.Q => NativeKeyCode.Q,
                UnityEngine.KeyCode.R => NativeKeyCode.R,
                UnityEngine.KeyCode.S => NativeKeyCode.S,
                UnityEngine.KeyCode.T => NativeKeyCode.T,
                UnityEngine.KeyCode.U => NativeKeyCode.U,
                UnityEngine.KeyCode.V => NativeKeyCode.V,
                UnityEngine.KeyCode.W => NativeKeyCode.W,
                UnityEngine.KeyCode.X => NativeKeyCode.X,
                UnityEngine.KeyCode.Y => NativeKeyCode.Y,
                UnityEngine.KeyCode.Z => NativeKeyCode.Z,
                _ => NativeKeyCode.None,
            };
            // The out value is assigned on every path and holds None when this returns false.
            return native != NativeKeyCode.None;
        }
    }
}

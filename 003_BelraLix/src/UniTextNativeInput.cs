using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// Stand-in for the native text input of phones (the on-screen keyboard and its input method),
    /// which is a device: no on-screen keyboard shows here, so it covers no part of the screen.
    /// Typing reaches fields through the Input System keyboard instead.
    /// </summary>
    public static class UniTextNativeInput
    {
        /// <summary>The screen area the on-screen keyboard covers: none.</summary>
        public static Rect KeyboardArea => Rect.zero;
    }
}

using System;

namespace BelraLix
{
    /// <summary>
    /// The interface's accessibility state: the text-size scale the UI applies on top of its own
    /// scaling. With <see cref="FollowSystem"/> on it follows the operating system's text-size
    /// setting; off, it holds the game's value.
    /// </summary>
    public static class Accessibility
    {
        static bool followSystem;

        /// <summary>Whether the scale follows the operating system's accessibility settings.</summary>
        public static bool FollowSystem
        {
            get => followSystem;
            set
            {
                if (followSystem == value) return;
                float before = InterfaceScale;
                followSystem = value;
                if (InterfaceScale != before) InterfaceScaleChanged?.Invoke();
            }
        }

        /// <summary>
        /// The text-size scale, 1 for the size the UI was made at. The platforms this build runs on
        /// report no system text scale, so following the system gives 1 as well.
        /// </summary>
        public static float InterfaceScale => 1f;

        /// <summary>Raised when <see cref="InterfaceScale"/> changed.</summary>
        public static event Action InterfaceScaleChanged;
    }
}

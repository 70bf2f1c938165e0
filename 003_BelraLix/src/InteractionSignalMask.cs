using System;

namespace BelraLix
{
    /// <summary>The interaction signals a selector requires or excludes.</summary>
    [Flags]
    public enum InteractionSignalMask
    {
        None = 0,
        Hovered = 1 << 0,
        Pressed = 1 << 1,
        Focused = 1 << 2,
        Disabled = 1 << 3,
    }
}

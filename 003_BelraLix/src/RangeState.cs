using System;

namespace BelraLix
{
    /// <summary>A range's interaction state: Normal, or the signals that hold.</summary>
    [Flags]
    public enum RangeState
    {
        Normal = 0,
        Hovered = 1 << 0,
        Pressed = 1 << 1,
        Focused = 1 << 2,
        Disabled = 1 << 3,
    }
}

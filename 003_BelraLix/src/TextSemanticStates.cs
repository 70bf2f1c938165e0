/*
 * Bit flags for the accessibility states of a text range; each state has its own bit, so several
 * combine with OR.
 */
using System;

namespace BelraLix
{
    /// <summary>Accessibility states announced for a range.</summary>
    [Flags]
    public enum TextSemanticStates
    {
        /// <summary>
        /// Zero means no state is announced.
        /// </summary>
        None = 0,
        Disabled = 1 << 0,
        Selected = 1 << 1,
        Checked = 1 << 2,
        Busy = 1 << 3,
        Expanded = 1 << 4,
        Visited = 1 << 5,
    }
}

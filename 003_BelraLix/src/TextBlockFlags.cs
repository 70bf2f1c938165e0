using System;

namespace BelraLix
{
    /// <summary>What the scan of a block found, the flags of <see cref="TextScanResult"/>.</summary>
    [Flags]
    public enum TextBlockFlags : uint
    {
        None = 0,
        /// <summary>A code point at or above 128.</summary>
        NonAscii = 1 << 0,
        /// <summary>A character of the profile's trigger set (<see cref="ScanProfile.SetTriggers"/>).</summary>
        Triggers = 1 << 2,
    }
}

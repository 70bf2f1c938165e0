using System;

namespace BelraLix
{
    /// <summary>The modifier keys held with a key; Cmd is the Apple command key.</summary>
    [Flags]
    public enum NativeModifiers
    {
        None = 0,
        Shift = 1 << 0,
        Ctrl = 1 << 1,
        Cmd = 1 << 2,
    }
}

using System;

namespace BelraLix
{
    /// <summary>
    /// How a field asks the platform's on-screen keyboard to show. A phone's keyboard is a device this build does
    /// not have (<see cref="UniTextNativeInput"/> is its stand-in), and no file reads a setting of it: a field's
    /// property values carry it as it is.
    /// </summary>
    [Serializable]
    public class NativeKeyboardConfig
    {
    }
}

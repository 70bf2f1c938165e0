namespace BelraLix
{
    /// <summary>What opened a command menu, which decides where it is placed and what keeps it open.</summary>
    public enum TextMenuTrigger
    {
        /// <summary>A secondary press, at the pointer.</summary>
        Pointer = 0,
        /// <summary>The context menu key, at the caret, its first entry highlighted.</summary>
        Keyboard = 1,
        /// <summary>A finished selection, above it.</summary>
        Selection = 2,
    }
}

using System;

namespace BelraLix
{
    /// <summary>Actions accessibility services may ask of a range.</summary>
    [Flags]
    public enum TextSemanticActions
    {
        None = 0,
        Activate = 1 << 0,
        Copy = 1 << 1,
        Expand = 1 << 2,
        Collapse = 1 << 3,
    }
}

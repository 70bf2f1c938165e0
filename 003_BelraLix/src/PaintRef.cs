using System;

namespace BelraLix
{
    /// <summary>
    /// A reference to a paint an <see cref="IPaintProvider"/> holds. No file reads what it refers to: property values
    /// carry it as it is.
    /// </summary>
    [Serializable]
    public struct PaintRef
    {
    }
}

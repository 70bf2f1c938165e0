using System;

namespace BelraLix
{
    /// <summary>A gesture a modifier recognizes on its ranges beyond hover, press and click.</summary>
    [Serializable]
    public abstract class RangeGestureRecognizer
    {
    }
}

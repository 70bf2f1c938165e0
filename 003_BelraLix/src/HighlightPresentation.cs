using System;

namespace BelraLix
{
    /// <summary>How a range's highlight is drawn; each kind of presentation is a subclass picked in the inspector.</summary>
    [Serializable]
    public abstract class HighlightPresentation
    {
    }
}

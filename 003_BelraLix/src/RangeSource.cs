using System;
using System.Collections.Generic;

namespace BelraLix
{
    /// <summary>Where a range query finds its ranges in a text; each kind of source is a subclass picked in the inspector.</summary>
    [Serializable]
    public abstract class RangeSource
    {
        /// <summary>Adds the source's ranges in the text, in text order.</summary>
        protected internal abstract void Collect(UniText text, List<(RangeIdentity identity, TextRange range)> into);
    }
}

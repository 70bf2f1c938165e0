using System;

namespace BelraLix
{
    /// <summary>The condition a range state rule holds while it matches, read from the range's signals.</summary>
    [Serializable]
    public abstract class RangeStateSelector : RangeConfigurationObject
    {
        protected internal abstract bool Matches(in RangeSignalReader signals);
    }
}

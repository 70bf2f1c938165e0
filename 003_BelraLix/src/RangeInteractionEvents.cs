using System;

namespace BelraLix
{
    /// <summary>The interactions of one modifier's ranges, for code that listens to them.</summary>
    public sealed class RangeInteractionEvents
    {
        public event Action<RangeInteraction> Interacted;

        internal void Raise(RangeInteraction interaction) => Interacted?.Invoke(interaction);
    }
}

using System;
using System.Collections.Generic;
using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// Which ranges of a text something drives: those of its source, or, without one, every range the
    /// target modifier is applied to. Found again on each evaluation, so the members follow text edits.
    /// </summary>
    [Serializable]
    public sealed class RangeQueryDefinition : IStateChangeSource
    {
        [Tooltip("Where the ranges come from; empty takes the ranges of the target modifier.")]
        [SerializeReference, TypeSelector] private RangeSource source;

        [field: NonSerialized]
        public event StateChangedHandler Changed;

        public RangeSource Source
        {
            get => source;
            set
            {
                if (ReferenceEquals(source, value)) return;
                source = value;
                Changed?.Invoke(this, new StateChange(default));
            }
        }

        /// <summary>The members, in text order.</summary>
        internal void Collect(UniText text, BaseModifier target, List<(RangeIdentity identity, TextRange range)> into)
        {
            if (source != null) source.Collect(text, into);
            else if (target != null) text.TextProcessor.CollectRangesOf(target, into);
        }
    }
}

using System;
using System.Collections.Generic;
using UnityEngine;

namespace BelraLix
{
    /// <summary>A catalog whose named entries are edited in place, in a list on the provider.</summary>
    [Serializable]
    public abstract class InlineNamedCatalog<T> : INamedCatalog<T>, IStateCopyable where T : class
    {
        [Tooltip("Entries looked up by name; the first of a name wins.")]
        [SerializeReference] private List<T> entries = new List<T>();

        public List<T> Entries => entries;

        /// <summary>The name the entry is looked up by.</summary>
        protected abstract string GetEntryName(T entry);

        public bool TryGet(string name, out T entry)
        {
            if (!string.IsNullOrEmpty(name) && entries != null)
            {
                foreach (T candidate in entries)
                {
                    if (candidate != null && string.Equals(GetEntryName(candidate), name, StringComparison.OrdinalIgnoreCase))
                    {
                        entry = candidate;
                        return true;
                    }
                }
            }
            entry = null;
            return false;
        }

        /// <summary>An empty provider of the concrete type, which the copy then fills.</summary>
        protected abstract InlineNamedCatalog<T> __LS_CreateStateCopyCore();

        object IStateCopyable.CreateStateCopy(StateCopyContext context)
        {
            InlineNamedCatalog<T> copy = __LS_CreateStateCopyCore();
            ((IStateCopyable)copy).CopyStateFrom(this, context);
            return copy;
        }

        void IStateCopyable.CopyStateFrom(object source, StateCopyContext context)
        {
            var other = (InlineNamedCatalog<T>)source;
            entries = other.entries == null ? new List<T>() : new List<T>(other.entries);
        }
    }
}

using System;

namespace BelraLix
{
    /// <summary>The base of selection UI entities: the text they serve while attached, and a hook for detaching.</summary>
    [Serializable]
    public abstract class SelectableEntity : ISelectableEntity
    {
        [NonSerialized] private UniTextBase owner;

        public UniTextBase Owner => owner;

        public void Attach(UniTextBase text)
        {
            if (ReferenceEquals(owner, text)) return;
            if (owner != null) Detach();
            owner = text;
        }

        public void Detach()
        {
            if (owner == null) return;
            OnDetach();
            owner = null;
        }

        protected virtual void OnDetach() { }

        /// <summary>The text the entity serves; an entity used while detached is an error.</summary>
        protected UniTextBase RequireOwner()
            => owner != null ? owner : throw new InvalidOperationException(GetType().Name + " is used without being attached to a text.");
    }
}

using System;

namespace BelraLix
{
    /// <summary>
    /// A modifier that writes a value per code point under <see cref="AttributeKey"/>: every
    /// modifier of the key on a text writes the same <see cref="attribute"/>, which the text reads
    /// (a font id, a language slot, ...). A modifier that needs more per pass shares one
    /// <see cref="AttributeChannel"/> per key through <see cref="CreateChannel"/>.
    /// </summary>
    [Serializable]
    public abstract class PooledAttributeModifier<T> : BaseModifier
    {
        [NonSerialized] protected PooledArrayAttribute<T> attribute;

        /// <summary>The key the values are kept under, one of <see cref="AttributeKeys"/> or the modifier's own.</summary>
        protected abstract string AttributeKey { get; }

        /// <summary>The channel every modifier of the key on this text shares, null when the modifier makes none.</summary>
        protected AttributeChannel SharedChannel { get; private set; }

        /// <summary>The shared channel, made once per key and text; null for none.</summary>
        protected virtual AttributeChannel CreateChannel() => null;

        protected override void OnEnable()
        {
            attribute = buffers.GetOrCreateAttributeData<PooledArrayAttribute<T>>(AttributeKey);
            SharedChannel = buffers.JoinChannel(uniText, AttributeKey, CreateChannel);
        }

        protected override void OnDisable()
        {
            if (SharedChannel != null) buffers.LeaveChannel(AttributeKey);
            SharedChannel = null;
            attribute = null;
        }
    }
}

using System;

namespace BelraLix
{
    /// <summary>
    /// What all the modifiers of one attribute key on a text share for a pass: one channel per key
    /// and text, activated by the first modifier that takes the key up and released with the
    /// last. <see cref="OnBeginCycle"/> runs at the start of every pass.
    /// </summary>
    public abstract class AttributeChannel
    {
        private int users;

        protected UniText uniText { get; private set; }

        protected UniTextBuffers buffers { get; private set; }

        public string Key { get; private set; }

        internal void Join(UniText owner, string key)
        {
            if (users++ > 0) return;
            uniText = owner;
            buffers = owner.Buffers;
            Key = key;
            OnActivate();
        }

        /// <summary>True when the last user left and the channel was released.</summary>
        internal bool Leave()
        {
            if (users == 0 || --users > 0) return false;
            try { OnDeactivate(); }
            finally
            {
                OnRelease();
                uniText = null;
                buffers = null;
            }
            return true;
        }

        internal void BeginCycle() => OnBeginCycle();

        protected virtual void OnActivate()
        {
        }

        protected virtual void OnDeactivate()
        {
        }

        protected virtual void OnBeginCycle()
        {
        }

        protected virtual void OnRelease()
        {
        }
    }
}

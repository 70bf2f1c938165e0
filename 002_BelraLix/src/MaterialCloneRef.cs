using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace BelraLix
{
    /// <summary>
    /// One holder's reference to a shared clone of a <see cref="SharedMaterialClonePool{TKey}"/>.
    /// The default value holds nothing. Bind and Release change the value, so a copy taken out of a
    /// list has to be written back after them.
    /// </summary>
    internal struct MaterialCloneRef<TKey> where TKey : IEquatable<TKey>
    {
        private SharedMaterialClonePool<TKey> pool;
        private TKey key;
        private Material material;

        /// <summary>The bound clone; null while nothing is bound.</summary>
        internal Material Material => material;

        /// <summary>
        /// The pool's clone for the key, brought up to date with the source. Binding the key
        /// already held keeps the reference; another key or pool releases the old clone first.
        /// </summary>
        internal Material Bind(SharedMaterialClonePool<TKey> pool, in TKey key, Object source)
        {
            if (pool == null)
                throw new ArgumentNullException(nameof(pool));

            bool held = ReferenceEquals(this.pool, pool) && this.key.Equals(key);
            if (!held)
            {
                Release();
                this.pool = pool;
                this.key = key;
            }
            material = pool.Acquire(in key, source, !held);
            return material;
        }

        /// <summary>Lets go of the clone; nothing happens while nothing is bound.</summary>
        internal void Release()
        {
            if (pool != null)
                pool.Release(in key, material);
            pool = null;
            key = default;
            material = null;
        }
    }
}

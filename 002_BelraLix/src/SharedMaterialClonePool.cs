using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace BelraLix
{
    /// <summary>
    /// Material clones shared by key: every holder whose key is equal draws with the same clone.
    /// Holders bind through a <see cref="MaterialCloneRef{TKey}"/>, which counts them. A clone is
    /// made by <see cref="CreateClone"/> on the first bind of its key and brought up to date by
    /// <see cref="OnRebind"/> on every bind, the first included. A clone no holder refers to is
    /// kept for <see cref="IdleFrames"/> frames, so a holder that lets go and binds again the next
    /// frame finds it, and is destroyed by the maintenance tick after that; so is an unreferenced
    /// clone whose source object was destroyed. The pool registers itself with
    /// <see cref="SharedMaterialClonePools"/> when it is created. Main thread only.
    /// </summary>
    internal abstract class SharedMaterialClonePool<TKey> : ISharedMaterialClonePool where TKey : IEquatable<TKey>
    {
        /// <summary>Frames an unreferenced clone is kept before the maintenance tick destroys it.</summary>
        internal const int IdleFrames = 60;

        private readonly Dictionary<TKey, Clone> clones = new Dictionary<TKey, Clone>();
        private readonly List<TKey> expired = new List<TKey>();

        protected SharedMaterialClonePool()
        {
            SharedMaterialClonePools.Register(this);
        }

        /// <summary>Clones alive, referenced or idle.</summary>
        internal int Count => clones.Count;

        /// <summary>Makes the clone for a key seen for the first time.</summary>
        protected abstract Material CreateClone(in TKey key, Object source);

        /// <summary>Brings a clone up to date with its source; called on every bind.</summary>
        protected virtual void OnRebind(Material runtime, in TKey key, Object source)
        {
        }

        /// <summary>
        /// The clone for the key, made on first use. A holder taking a reference adds one to its
        /// count; one that already holds it (<paramref name="addReference"/> false) does not.
        /// </summary>
        internal Material Acquire(in TKey key, Object source, bool addReference)
        {
            if (!clones.TryGetValue(key, out Clone clone) || clone.material == null)
            {
                // A clone destroyed from outside is made again; its holders keep their count.
                Material material = CreateClone(in key, source);
                if (material == null)
                    throw new InvalidOperationException($"{GetType().Name} made no clone for '{(source != null ? source.name : "null")}'.");
                clone = new Clone { material = material, source = source, references = clone?.references ?? 0 };
                clones[key] = clone;
            }
            if (addReference)
                clone.references++;
            clone.source = source;
            clone.idleSince = -1;
            OnRebind(clone.material, in key, source);
            return clone.material;
        }

        /// <summary>
        /// Drops one reference to the clone of the key. A material that is no longer the key's
        /// clone, or a key the pool no longer holds, is ignored.
        /// </summary>
        internal void Release(in TKey key, Material material)
        {
            if (!clones.TryGetValue(key, out Clone clone) || !ReferenceEquals(clone.material, material))
                return;
            if (clone.references > 0 && --clone.references == 0)
                clone.idleSince = CoreLoop.Frame;
        }

        public void MaintenanceTick(int frame)
        {
            foreach (KeyValuePair<TKey, Clone> pair in clones)
            {
                Clone clone = pair.Value;
                if (clone.references > 0)
                    continue;
                // Idle long enough, or its source is gone so no holder can bind it again.
                if (clone.material == null || clone.source == null || frame - clone.idleSince >= IdleFrames)
                    expired.Add(pair.Key);
            }
            for (int i = 0; i < expired.Count; i++)
            {
                TKey key = expired[i];
                ObjectUtils.SafeDestroy(clones[key].material);
                clones.Remove(key);
            }
            expired.Clear();
        }

        private sealed class Clone
        {
            internal Material material;
            internal Object source;
            internal int references;
            /// <summary>Frame the last reference went; -1 while referenced.</summary>
            internal int idleSince = -1;
        }
    }
}

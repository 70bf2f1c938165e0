using System;
using UnityEngine;

namespace BelraLix
{
    /// <summary>A catalog that looks names up in a shared catalog asset.</summary>
    [Serializable]
    public abstract class AssetNamedCatalog<TEntry, TAsset> : INamedCatalog<TEntry>, IStateCopyable
        where TEntry : class
        where TAsset : ScriptableObject, INamedCatalog<TEntry>
    {
        [Tooltip("Catalog asset the names are looked up in.")]
        [SerializeField] private TAsset asset;

        public TAsset Asset
        {
            get => asset;
            set => asset = value;
        }

        /// <summary>Without an asset (or with a destroyed one) no name resolves.</summary>
        public bool TryGet(string name, out TEntry entry)
        {
            if (asset != null) return asset.TryGet(name, out entry);
            entry = null;
            return false;
        }

        /// <summary>An empty provider of the concrete type, which the copy then fills.</summary>
        protected abstract AssetNamedCatalog<TEntry, TAsset> __LS_CreateStateCopyCore();

        object IStateCopyable.CreateStateCopy(StateCopyContext context)
        {
            AssetNamedCatalog<TEntry, TAsset> copy = __LS_CreateStateCopyCore();
            copy.asset = asset;
            return copy;
        }

        void IStateCopyable.CopyStateFrom(object source, StateCopyContext context) => asset = ((AssetNamedCatalog<TEntry, TAsset>)source).asset;
    }
}

/*
 * An IObjProvider that reuses the generic asset catalog over UniTextObjects, adding only a factory
 * for fresh instances.
 */
using System;
using BelraLix;
using UnityEngine;

namespace BelraLix
{
[Serializable]
    [TypeDescription("Resolves names through an explicit UniTextObjects asset reference.")]
    public sealed class AssetObjProvider : AssetNamedCatalog<InlineObject,
    UniTextObjects>, IObjProvider
    {
        /// <summary>
        /// Returns a new, empty AssetObjProvider, so copies keep this exact type rather than the
        /// base catalog type.
        /// </summary>
        protected override AssetNamedCatalog<InlineObject, UniTextObjects> __LS_CreateStateCopyCore() { return new AssetObjProvider(); }
    }
}

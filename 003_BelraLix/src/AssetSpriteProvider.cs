using System;
using BelraLix;
using UnityEngine;

namespace BelraLix
{
/// <summary>
/// An <see cref="ISpriteProvider"/> that resolves names through an explicit <see cref="UniTextSprites"/> asset reference.
/// </summary>
[Serializable]
    [TypeDescription("Resolves names through an explicit UniTextSprites asset reference.")]
    public sealed class AssetSpriteProvider : AssetNamedCatalog<InlineSprite,
    UniTextSprites>, ISpriteProvider
    {
        /// <summary>
        /// Returns a new AssetSpriteProvider, so a state copy stays this sealed type and still
        /// implements ISpriteProvider.
        /// </summary>
        protected override AssetNamedCatalog<InlineSprite, UniTextSprites> __LS_CreateStateCopyCore() { return new AssetSpriteProvider(); }
    }
}

/*
 * Exposes a serializable list of named sprites as a sprite provider, naming each entry by its
 * Name, so a null entry gives a null name.
 */
using System;
using UnityEngine;

namespace BelraLix {
[Serializable]
[TypeDescription("Inline list of named sprites edited directly on the modifier.")]
public sealed class InlineSpriteProvider : InlineNamedCatalog<InlineSprite>, ISpriteProvider
{
    protected override string GetEntryName(InlineSprite entry) => entry?.Name;

    protected override InlineNamedCatalog<InlineSprite> __LS_CreateStateCopyCore()
    {
        return new InlineSpriteProvider();
    }
}
} // namespace BelraLix

/*
 * Exposes a serializable list of named inline objects as an object provider, naming each entry by
 * its Name, so a null entry gives a null name.
 */
using System;
using UnityEngine;

namespace BelraLix {
[Serializable]
[TypeDescription("Inline list of named inline objects edited directly on the modifier.")]
public sealed class InlineObjProvider : InlineNamedCatalog<InlineObject>, IObjProvider
{
    protected override string GetEntryName(InlineObject entry) => entry?.Name;

    protected override InlineNamedCatalog<InlineObject> __LS_CreateStateCopyCore()
    {
        return new InlineObjProvider();
    }
}
} // namespace BelraLix

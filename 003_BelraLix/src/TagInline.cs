/*
 * Defines an inline-object entry that pairs a source RectTransform with a mode, and a modifier
 * that resolves such entries by name from a swappable provider. The modifier tells its base class
 * which entries can render, which are singular, and which edits need a mesh rebuild, and it syncs
 * each wrapper with its entry.
 */
using System;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Serialization;

namespace BelraLix
{
    [Serializable]
    public partial class InlineObject : InlineMedia
    {
        [Tooltip("UI object to clone, or a scene object to position in Existing mode.")]
        [SerializeField, FormerlySerializedAs("prefab"), StateProperty]
        private RectTransform source;
        [SerializeField, StateProperty] private InlineObjectMode mode;

        public InlineObject() {}
    }

    [Serializable]
    [TypeDescription("Embeds an inline object (image, icon) within text.")]
    [TypeGroup("Inline", 5)]
    public sealed partial class ObjModifier : InlineObjectModifier<InlineObject, ObjectMediaWrapper, InlineObjectOverride>
    {
        [SerializeReference, TypeSelector, StateProperty(nameof(ApplyProviderChange)), StateLink(nameof(OnProviderStateChanged)), Tooltip("Source of named inline objects for <obj=name> tags handled by this modifier.")]
        private IObjProvider provider = new InlineObjProvider();

        public ObjModifier() {}

        /// <summary>
        /// Rebinds the catalog from the old provider to the new one before marking text dirty, so
        /// tags resolve against the current provider.
        /// </summary>
        private void ApplyProviderChange(IObjProvider previous, IObjProvider current)
        {  RebindCatalog(previous, current); MarkTextDirty(); }
        protected override INamedCatalog<InlineObject> Catalog => provider;
        /// <summary>
        /// ReferenceEquals checks only for a true null reference and skips Unity's overloaded null
        /// check.
        /// </summary>
        protected override bool HasRenderable(InlineObject entry) => !ReferenceEquals(entry.Source, null);
        protected override bool IsSingular(InlineObject entry) => entry.Mode == InlineObjectMode.Existing;
        protected override UniTextDirty MemberStage(StateMember member)
        {
            // Edits to source, mode, or to size, pivot or rotation on an entry or override report
            // the Mesh stage; all other members use the base stage.
            if (member == InlineObject.Members.Source || member == InlineObject.Members.Mode ||
                member == InlineMedia.Members.Size || member == InlineMedia.Members.Pivot ||
                member == InlineMedia.Members.Rotation || member == InlineMediaOverride.Members.Size ||
                member == InlineMediaOverride.Members.Pivot || member == InlineMediaOverride.Members.Rotation)
                return UniTextDirty.Mesh;
            return base.MemberStage(member);
        }

        protected override void ConfigureWrapper(ObjectMediaWrapper wrapper, InlineObject entry, int cluster)
        {
            // A wrapper whose existing instance came from a different source or mode is flagged
            // for destruction; one with no instance simply takes the new values.
            if (!ReferenceEquals(wrapper.instance, null) && (!ReferenceEquals(wrapper.source, entry.Source) || wrapper.mode != entry.Mode))
                wrapper.needDestroy = true;
            wrapper.source = entry.Source; wrapper.mode = entry.Mode;
        }
    }
    [Serializable]
    public sealed class InlineObjectOverride : InlineMediaOverride {}
}

/*
 * Resolves `<sprite=name/>` entries from a provider into sprite image wrappers. The provider
 * serves as the catalog in which entries are looked up. ConfigureWrapper finds the override for an
 * entry by name and layers the override's color and aspect over the entry's own values. Changes to
 * the sprite, color or aspect of an entry are staged as mesh-only changes.
 */
using System;
using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// Shows <c>&lt;sprite=name/&gt;</c> as the named sprite of its provider, an image placed at the
    /// tag's cluster; the sprite's color is its entry's own, the text's, or the override's.
    /// </summary>
    [Serializable]
    [TypeDescription("Embeds an inline sprite (icon, emoji) within text.")]
    [TypeGroup("Inline", 5)]
    public sealed class SpriteModifier : InlineObjectModifier<InlineSprite, SpriteMediaWrapper, InlineSpriteOverride>
    {
        [SerializeReference, TypeSelector, Tooltip("Source of named sprites for <sprite=name/> tags handled by this modifier.")]
        private ISpriteProvider provider = new InlineSpriteProvider();

        public ISpriteProvider Provider
        {
            get => provider;
            set
            {
                // RebindCatalog is given the old provider and the new one before the field
                // changes, and the text is marked dirty afterwards.
                RebindCatalog(provider, value);
                provider = value;
                MarkTextDirty();
            }
        }

        protected override INamedCatalog<InlineSprite> Catalog => provider;

        /// <summary>
        /// ReferenceEquals checks only for a null reference, so a sprite whose Unity object was
        /// destroyed still counts as renderable here.
        /// </summary>
        protected override bool HasRenderable(InlineSprite entry) => !ReferenceEquals(entry.Sprite, null);

        protected override UniTextDirty MemberStage(StateMember member)
        {
            // The sprite, its color and aspect only change what the image shows.
            if (member == InlineSprite.Members.Sprite || member == InlineSprite.Members.Color || member == InlineSprite.Members.PreserveAspect)
                return UniTextDirty.Mesh;
            // Every other member keeps the stage the base class gives it.
            return base.MemberStage(member);
        }

        protected override void ConfigureWrapper(SpriteMediaWrapper wrapper, InlineSprite entry, int cluster)
        {
            InlineSpriteOverride layer = null;
            // The first non-null override whose key equals the entry's name, ignoring case, wins,
            // and any later match is ignored.
            foreach (InlineSpriteOverride candidate in Overrides)
                if (candidate != null && string.Equals(candidate.Key, entry.Name, StringComparison.OrdinalIgnoreCase)) { layer = candidate; break; }

            // With no override or a source of Original, the entry's own color stays. Inherit takes
            // the text's color, and Override takes the override's color.
            Color color = entry.Color;
            if (layer != null && layer.Color.source == SpriteColorSource.Inherit) color = uniText.color;
            else if (layer != null && layer.Color.source == SpriteColorSource.Override) color = layer.Color.color;
            // No override or Inherit keeps the entry's value. Otherwise True gives true and any
            // other value gives false.
            bool preserveAspect = layer == null || layer.PreserveAspect == InheritBool.Inherit ? entry.PreserveAspect : layer.PreserveAspect == InheritBool.True;
            wrapper.sprite = entry.Sprite;
            wrapper.color = color;
            wrapper.preserveAspect = preserveAspect;
        }
    }
}

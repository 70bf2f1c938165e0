using System;
using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// Assigns a BCP 47 language tag to a text range.
    ///
    /// Empty or whitespace tags leave the range untouched. Tags that cannot be
    /// registered keep the text's language; malformed tags also log a warning.
    /// </summary>
    [Serializable, GenerateParameters, TypeGroup("Text Style", 2), TypeDescription("Applies a BCP 47 language tag that activates OpenType 'locl' region-specific glyph variants (critical for CJK).")]
    public partial class LanguageModifier : PooledAttributeModifier<byte>
    {
        protected sealed override string AttributeKey => "language";

        protected override void OnDisable()
        {
            base.OnDisable();
            // Clears every stored slot so no range keeps a language once disabled; skipped when
            // attribute is null.
            attribute?.ClearAll();
        }

        protected override void OnApply(in RangeApplyContext context)
        {
            var tag = Param.Language.Resolve(this, in context);
            if (string.IsNullOrWhiteSpace(tag)) return;

            var slot = LanguageRegistry.Register(tag);
            // Slot 0 means the tag could not be registered; nothing is filled, so the range keeps
            // the text's language.
            if (slot == 0)
            {
                // Only malformed tags warn; a well-formed tag that still gets slot 0 returns
                // silently.
                if (!LanguageRegistry.IsWellFormed(tag))
                    Debug.LogWarning(
                        $"[LanguageModifier] \"{tag}\" is not a well-formed BCP 47 language tag; the range keeps the text's language.");
                return;
            }
            attribute.FillRange(context.Segment.Range, slot);
        }

        [StateProperty(nameof(MarkTextDirty))]
        [Tooltip("BCP 47 language tag, such as ja, zh-Hans or ar, that selects region-specific glyph forms while shaping.")]
        [Parameter, Essential]
        [SerializeField] string language = "en";
    }
}

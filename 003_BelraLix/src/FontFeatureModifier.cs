/*
 * Resolves the feature-settings string for each text range and, unless it is blank, registers it
 * and adds the result to the buffers for that range.
 */
using System;
using UnityEngine;

namespace BelraLix
{
    [Serializable]
    [TypeGroup("Text Style", 1)]
    [TypeDescription("Turns OpenType features on or off (kerning, ligatures, figures, stylistic sets).")]
    [GenerateParameters]
    public partial class FontFeatureModifier : BaseModifier
    {
        [Parameter]
        [StateProperty(nameof(MarkTextDirty))]
        [Essential]
        [SerializeField]
        [Tooltip("Comma-separated OpenType feature settings, such as kern 0 or -liga.")]
        string features = "kern 0";

        protected override void OnApply(in RangeApplyContext context)
        {
            string value = Param.Features.Resolve(this, in context);
            // A null, empty or whitespace-only value returns early, so nothing is registered and
            // the range gets no font features.
            if (string.IsNullOrWhiteSpace(value))
                return;

            // The string is registered first, and what the registry returns is attached only to
            // the current segment's range.
            buffers.AddFontFeatures(context.Segment.Range, FontFeatureRegistry.Register(value));
        }
    }
}

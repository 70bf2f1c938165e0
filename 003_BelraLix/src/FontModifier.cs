using System;
using System.CodeDom.Compiler;
using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// Selects a font from the component's <c>FontStack</c> by
    /// <c>FontFamily.name</c> for an <c>&lt;font&gt;</c> tag range. Glyphs in
    /// the range resolve through that family in stack order.
    /// </summary>
    /// <remarks>
    /// The parameter is the family name, not the numeric font id, so markup
    /// authors never need id arithmetic; the id is resolved at apply
    /// time and copied into the attribute. An unknown name leaves the range
    /// unstyled and logs a warning.
    /// </remarks>
    [Serializable]
    [TypeDescription("Selects a font by FontFamily.name from the component's FontStack for this range.")]
    [TypeGroup("Text Style", 3)]
    [GenerateParameters]
    public partial class FontModifier : PooledAttributeModifier<int>
    {
        [Parameter]
        [Essential]
        [Tooltip("Name of the family in the component's Font Stack to use for the range; case-sensitive.")]
        [SerializeField]
        [StateProperty(nameof(MarkTextDirty))]
        private string familyName = "";

        protected sealed override string AttributeKey => "font";

        protected override void OnDisable()
        {
            base.OnDisable();
            // Clears the ids this modifier filled, so disabling it drops the font choice from its
            // ranges.
            attribute?.ClearAll();
        }

        protected override void OnApply(in RangeApplyContext context)
        {
            var name = Param.FamilyName.Resolve(this, in context);
            // An empty name is not an error: the range stays unfilled and no warning is logged.
            if (string.IsNullOrEmpty(name)) return;

            var fontStack = uniText?.FontProvider;
            if (fontStack == null) return;

            var fontIndex = fontStack.TryGetFontIdByFamilyName(name);
            // Id 0 is the not-found result, so this tag can never select id 0; the range stays
            // unfilled.
            if (fontIndex == 0)
            {
                Debug.LogWarning($"[FontModifier] Family \"{name}\" not found in FontStack. Check FontFamily.name entries on {uniText?.cachedTransformData.name}.");
                return;
            }

            attribute.FillRange(context.Segment.Range, fontIndex);
        }
    }
}

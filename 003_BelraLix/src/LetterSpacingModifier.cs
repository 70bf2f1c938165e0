using System;
using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// Adds room after each letter of its ranges, in em of the letter's size.
    /// </summary>
    [Serializable, GenerateParameters, TypeGroup("Text Style", 5), TypeDescription("Spaces the range's letters.")]
    public partial class LetterSpacingModifier : PooledAttributeModifier<float>
    {
        protected sealed override string AttributeKey => AttributeKeys.LetterSpacing;

        protected override void OnApply(in RangeApplyContext context) => attribute.FillRange(context.Segment.Range, Param.Spacing.Resolve(this, in context));

        [StateProperty(nameof(MarkLayoutDirty))]
        [Tooltip("Room added after each letter, in em; negative tightens.")]
        [Parameter, Essential]
        [SerializeField] float spacing = 0.1f;
    }
}

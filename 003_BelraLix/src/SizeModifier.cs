using System;
using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// Sets its ranges' font size in pixels, as a percentage or em of the text's size, or as a change of it; lines grow with their largest size.
    /// </summary>
    [Serializable, GenerateParameters, TypeGroup("Text Style", 3), TypeDescription("Scales the range's font size.")]
    public partial class SizeModifier : PooledAttributeModifier<UnitValue>
    {
        protected sealed override string AttributeKey => AttributeKeys.Size;

        protected override void OnApply(in RangeApplyContext context) => attribute.FillRange(context.Segment.Range, Param.Size.Resolve(this, in context));

        [StateProperty(nameof(MarkTextDirty))]
        [Tooltip("The range's font size: pixels (24), a percentage of the text's size (50%), em (1.5em) or a change (+4, -2).")]
        [Parameter, Essential]
        [SerializeField] UnitValue size = new UnitValue(100f, UnitKind.Percent);
    }
}

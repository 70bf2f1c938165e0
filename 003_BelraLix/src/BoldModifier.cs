using System;

namespace BelraLix
{
    /// <summary>
    /// Sets its ranges bold: shaping takes the family's bold face (weight 700), or thickens the
    /// regular face's glyphs where the family has none.
    /// </summary>
    [Serializable]
    [TypeGroup("Text Style", 0)]
    [TypeDescription("Renders the range in the bold face of its font.")]
    public class BoldModifier : PooledAttributeModifier<byte>
    {
        protected sealed override string AttributeKey => AttributeKeys.Bold;

        protected override void OnApply(in RangeApplyContext context) => attribute.FillRange(context.Segment.Range, 1);
    }
}

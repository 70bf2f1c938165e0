using System;

namespace BelraLix
{
    /// <summary>
    /// Sets its ranges italic: shaping takes the family's italic face, or slants the upright
    /// face's glyphs where the family has none.
    /// </summary>
    [Serializable]
    [TypeGroup("Text Style", 1)]
    [TypeDescription("Renders the range in the italic face of its font.")]
    public class ItalicModifier : PooledAttributeModifier<byte>
    {
        protected sealed override string AttributeKey => AttributeKeys.Italic;

        protected override void OnApply(in RangeApplyContext context) => attribute.FillRange(context.Segment.Range, 1);
    }
}

using System;
using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// Aligns the lines that start in its ranges. The slots hold the alignment plus one, so 0 leaves a line to the text's alignment.
    /// </summary>
    [Serializable, GenerateParameters, TypeGroup("Layout", 0), TypeDescription("Aligns the lines the range starts.")]
    public partial class AlignmentModifier : PooledAttributeModifier<byte>
    {
        /// <summary>The key the alignment slots are kept under.</summary>
        public const string Key = "align";

        protected sealed override string AttributeKey => Key;

        protected override void OnApply(in RangeApplyContext context) => attribute.FillRange(context.Segment.Range, (byte)(Param.Alignment.Resolve(this, in context) + 1));

        [StateProperty(nameof(MarkLayoutDirty))]
        [Tooltip("Where the lines starting in the range sit: Start, Center, End, Left, Right or Justified.")]
        [Parameter, Essential]
        [SerializeField] HorizontalAlignment alignment = HorizontalAlignment.Center;
    }
}

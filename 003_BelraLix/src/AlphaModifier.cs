/*
 * Applies an opacity setting to ranges of text by storing a transparency byte per cluster, then
 * scales the alpha of each glyph's vertex colors while the mesh is generated. DoApply fills the
 * range with 255 minus the scaled opacity, so 0 means unchanged. OnGlyph reads that byte for the
 * generator's current cluster and multiplies the existing alpha rather than replacing it.
 * ParseAlpha reads the parameter as "#hh" hex, a percentage, or a plain number.
 */
using UnityEngine;
using BelraLix;

namespace BelraLix
{
    [System.Serializable]
    [TypeGroup("Appearance", 2)]

    [TypeDescription("Changes the opacity of the text.")]
    [GenerateParameters]
    public sealed partial class AlphaModifier : GlyphModifier<byte>, IModifierCommitChanges
    {
        UniTextCommitChanges IModifierCommitChanges.CommitChanges => UniTextCommitChanges.Appearance;
        protected override string AttributeKey => "alpha";
        protected override int GlyphCallbackOrder => int.MaxValue - 1;

        protected override System.Action GetOnGlyphCallback() => OnGlyph;

        protected override void DoApply(in RangeApplyContext context)
        {
            // Example: opacity 0.25 gives RoundToInt(63.75) = 64, stored as 255 - 64 = 191.
            attribute.FillRange(context.Segment.Range, Transparency(Param.Alpha.Resolve(this, in context)));
        }

        /// <summary>
        /// Stacking multiplier over the alpha the text already carries.
        /// </summary>
        private void OnGlyph()
        {
            var generator = uniText.MeshGenerator;
            int cluster = generator.currentCluster;
            // The unsigned cast rejects negative clusters and clusters past the end in one
            // comparison.
            if (unchecked((uint)cluster) >= (uint)attribute.Count)
                return;

            byte transparency = attribute[cluster];
            if (transparency == 0)
                return;                         // Fully opaque leaves the vertex array untouched.

            int keep = 255 - transparency;
            var colors = generator.ColorData;
            // Each glyph face covers four consecutive color entries starting at faceBaseIdx.
            int end = generator.faceBaseIdx + 4;
            for (int i = generator.faceBaseIdx; i < end; i++)
                colors[i].a = (byte)((colors[i].a * keep + 127) / 255);
        }

        private static byte Transparency(float opacity) => (byte)(255 - Mathf.RoundToInt(Mathf.Clamp01(opacity) * 255f));

        internal static bool ParseAlpha(System.ReadOnlySpan<char> token, out float value)
        {
            value = 0f;
            if (token.IsEmpty) return false;

            if (token[0] == '#')
            {
                // The hex form must be exactly '#' and two digits; "#80" gives 128 / 255, about
                // 0.502.
                if (token.Length != 3
                    || !Ascii.TryHexDigit(token[1], out byte high)
                    || !Ascii.TryHexDigit(token[2], out byte low))
                    return false;
                value = (high * 16 + low) / 255f;
                return true;
            }

            // "50%" gives 0.5; out-of-range values are not rejected here, since Transparency
            // clamps them to 0..1.
            bool percent = token[^1] == '%';
            var number = percent ? token[..^1] : token;
            if (!ParameterReader.ParseFloat(number, out value)) return false;
            if (percent) value /= 100f;
            return true;
        }

        [SerializeField]
        [Tooltip("Opacity of the text in the range, multiplied with the alpha it already has: 1 leaves it unchanged, 0 makes it invisible.")]
        [Range(0f, 1f)]
        [NumberStateProperty("MarkMeshDirty", Clamp01 = true)]
        [Essential]
        [Parameter(Parser = nameof(ParseAlpha))]
        private float alpha = 0.5f;
    }
}

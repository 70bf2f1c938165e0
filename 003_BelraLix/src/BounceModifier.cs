/*
 * Lifts glyphs above the baseline along a sine wave shifted by cluster index, giving a travelling
 * hop. The serialized fields resolve into Params per range, and OnGlyph uses them for each glyph.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// Glyphs hop off the baseline.
    /// </summary>
    [Serializable]
    [BelraLix.TypeGroup("Animation", BelraLix.TypeGroupReadOrder.Animation)]
    [BelraLix.TypeDescription("Glyphs hop off the baseline.")]
    [GenerateParameters]
    public partial class BounceModifier : GlyphParamModifier<BounceModifier.Params>
    {
        [Tooltip("Hop height in pixels.")]
        [SerializeField]
        [Parameter]
        [Essential]
        [StateProperty("MarkParamsDirty")]
        private float amplitude = 6f;

        [Tooltip("Hops per phase unit.")]
        [SerializeField]
        [Parameter]
        [Essential]
        [StateProperty("MarkParamsDirty")]
        private float frequency = 2f;

        [Tooltip("Phase offset between neighboring glyphs, in radians; 0 makes every glyph hop in sync.")]
        [SerializeField]
        [Parameter]
        [StateProperty("MarkParamsDirty")]
        private float spread = 0.35f;

        public struct Params
        {
            public float amplitude;
            public float frequency;
            public float spread;
        }

        protected override string AttributeKey => "bounce";

        protected override Params ResolveParams(in RangeApplyContext context) => new()
        {
            amplitude = Param.Amplitude.Resolve(this, in context),
            frequency = Param.Frequency.Resolve(this, in context),
            spread    = Param.Spread.Resolve(this, in context),
        };

        protected override void OnGlyph(UniTextMeshGenerator gen, int cluster,
            in Params p, float phase)
        {
            // The phase is shifted by cluster index times spread; with spread 0.35, cluster 4
            // leads cluster 0 by 1.4 radians.
            var hop = Mathf.Sin(phase * p.frequency + cluster * p.spread);
            // The negative half of the sine is dropped, so a glyph rests on the baseline for half
            // of each cycle instead of dipping below it.
            if (hop <= 0f) return;

            // Cubing sharpens the peak: hop 0.5 gives 0.125 of the amplitude, so with amplitude 6
            // the lift is 0.75 pixels, while hop 1 gives the full 6.
            var lift = hop * hop * hop * p.amplitude;
            gen.OffsetQuad(gen.faceBaseIdx, 0f, lift);
        }
    }
}

/*
 * Swings each glyph by rotating its vertices through a sine-driven angle about a pivot taken from
 * its second and third vertices. ResolveParams gathers angle, frequency and spread for a range,
 * then OnGlyph runs per cluster with a shared phase, so clusters differ only by their index times
 * spread.
 */
using System;
using UnityEngine;

namespace BelraLix
{
    /// <summary>Glyphs swing from their top edge.</summary>
    [Serializable]
    [TypeDescription("Glyphs swing from their top edge.")]
    [TypeGroup("Animation", 7)]
    [GenerateParameters]
    public partial class PendulumModifier : GlyphParamModifier<PendulumModifier.Params>
    {
        [StateProperty("MarkParamsDirty")]
        [Parameter, Essential]
        [SerializeField]
        [Tooltip("Peak swing in degrees.")]
        private float angle = 15;

        [StateProperty("MarkParamsDirty")]
        [Parameter, Essential]
        [SerializeField]
        [Tooltip("Swings per phase unit.")]
        private float frequency = 2;

        [StateProperty("MarkParamsDirty")]
        [Parameter]
        [SerializeField]
        [Tooltip("Phase offset between neighboring glyphs, in radians; 0 swings every glyph in sync.")]
        private float spread = 0.5f;

        protected override string AttributeKey => "pendulum";

        protected override Params ResolveParams(in RangeApplyContext context) => new Params
        {
            angle = Param.Angle.Resolve(this, in context),
            frequency = Param.Frequency.Resolve(this, in context),
            spread = Param.Spread.Resolve(this, in context),
        };

        protected override void OnGlyph(UniTextMeshGenerator gen, int cluster, in Params p, float phase)
        {
            // Example: phase 0, frequency 2, spread 0.5, angle 15, cluster 3 gives sin(1.5) ≈
            // 0.997, so about 14.96 degrees, or about 0.261 radians.
            var r = Mathf.Sin(phase * p.frequency + cluster * p.spread) * p.angle * Mathf.Deg2Rad;
            var verts = gen.Vertices;
            int b = gen.faceBaseIdx;
            // The pivot x is the midpoint of vertices b+1 and b+2.
            var px = (verts[b + 1].x + verts[b + 2].x) * 0.5f;
            // Max puts the pivot at the higher of those two vertices.
            float py = Mathf.Max(verts[b + 1].y, verts[b + 2].y);
            UniText.Glyph.Rotate(verts, b, px, py, r);
        }
    }
}

using UnityEngine;
using UnityEngine.Serialization;

namespace BelraLix
{
    /// <summary>
    /// Sine wave along the text: one axis waves, two orbit.
    /// Built on <see cref="GlyphParamModifier{TParams}"/>.
    /// </summary>
    [System.Serializable]
    [GenerateParameters]
    [TypeGroup("Animation", 1)]
    [TypeDescription("Sine wave along the text: one axis waves, two orbit.")]
    public partial class WaveModifier : GlyphParamModifier<WaveModifier.Params>
    {
        // ----- parameters ---------------------------------------------------------------------

        // Y-only by default so text doesn't dance sideways the moment the modifier loads.
        [SerializeField, Parameter, Essential, StateProperty("MarkParamsDirty")]
        [Tooltip("Peak offset in pixels per axis: Y alone waves up and down, X alone side to side, both together orbit — equal values on a circle.")]
        private Vector2 amplitude = new Vector2(0f, 3f);

        /// <summary>
        /// FormerlySerializedAs makes values stored under the name "speed" load into this field.
        /// Removing it drops those values.
        /// </summary>
        [SerializeField, Parameter, Essential, FormerlySerializedAs("speed"), StateProperty("MarkParamsDirty")]
        [Tooltip("Oscillations per phase unit.")]
        private float frequency = 3f;

        [SerializeField, Parameter, StateProperty("MarkParamsDirty")]
        [Tooltip("Phase offset between neighboring glyphs, in radians, so the wave travels along the text; 0 moves every glyph in sync.")]
        private float spread = 0.5f;

        /// <summary>
        /// These fields mirror the serialized parameters one to one, and ResolveParams fills them
        /// for each range.
        /// </summary>
        public struct Params
        {
            public Vector2 amplitude;
            public float frequency;
            public float spread;
        }

        // ----- rendering ----------------------------------------------------------------------

        protected override string AttributeKey => "wave";

        protected override Params ResolveParams(in RangeApplyContext context) => new Params
        {
            amplitude = Param.Amplitude.Resolve(this, in context),
            frequency = Param.Frequency.Resolve(this, in context),
            spread = Param.Spread.Resolve(this, in context),
        };

        /// <summary>
        /// The angle grows with both phase and cluster index. With phase 1, frequency 3, cluster 2
        /// and spread 0.5 it is 3 + 1 = 4 radians.
        /// </summary>
        protected override void OnGlyph(UniTextMeshGenerator gen, int cluster, in Params p, float phase)
        {
            // Both axes in one sample: simultaneous sin/cos is an orbit, not two sines shifted in time.
            float angle = phase * p.frequency + cluster * p.spread;
            // A zero amplitude skips the trig call and leaves that axis still. With amplitude (3,
            // 3) and angle π/2 the result is x 0, y 3.
            float x = p.amplitude.x != 0f ? Mathf.Cos(angle) * p.amplitude.x : 0f;
            float y = p.amplitude.y != 0f ? Mathf.Sin(angle) * p.amplitude.y : 0f;
            gen.OffsetQuad(gen.faceBaseIdx, x, y);
        }
    }
}

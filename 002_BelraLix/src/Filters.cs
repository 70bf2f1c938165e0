/*
 * Color filters that each turn their settings into a three-row color matrix through ToMatrix; in
 * each row the first three values weight the red, green and blue inputs and the fourth adds an
 * offset.
 */
using System;
using UnityEngine;

namespace BelraLix
{
    [Serializable, TypeDescription("Scales contrast around mid-gray; 0 is flat gray.")]
    public sealed partial class ContrastFilter : ColorFilter
    {
        [SerializeField, StateField, Animatable, Range(0f, 3f)] private float amount = 1f;
        public float Amount { get => amount; set => SetAmountState(value); }
        /// <summary>
        /// Negative amounts count as 0, and the offset 0.5*(1-a) keeps mid-gray fixed: a=2 gives
        /// o=-0.5, so 0.5 maps to 2*0.5-0.5=0.5.
        /// </summary>
        public override ColorMatrix ToMatrix() { var a = Mathf.Max(0f, amount); float o = 0.5f * (1f - a); return new ColorMatrix(new Vector4(a,0,0,o), new Vector4(0,a,0,o), new Vector4(0,0,a,o)); }
    }

    [Serializable, TypeDescription("Warm aged-photo toning.")]
    public sealed class SepiaFilter : ColorFilter
    {
        /// <summary>
        /// Each output channel mixes all three inputs; the red weights sum to 1.351, so white input
        /// gives red above 1.
        /// </summary>
        public override ColorMatrix ToMatrix() => new ColorMatrix(new Vector4(.393f,.769f,.189f,0), new Vector4(.349f,.686f,.168f,0), new Vector4(.272f,.534f,.131f,0));
    }

    [Serializable, TypeDescription("Inverts color to its negative.")]
    public sealed class InvertFilter : ColorFilter
    {
        /// <summary>
        /// Each channel becomes 1 minus itself, so 0.2 maps to 0.8.
        /// </summary>
        public override ColorMatrix ToMatrix() => new ColorMatrix(new Vector4(-1,0,0,1), new Vector4(0,-1,0,1), new Vector4(0,0,-1,1));
    }

    [Serializable, TypeDescription("Photographic exposure in stops; each stop doubles the light.")]
    public sealed partial class ExposureFilter : ColorFilter
    {
        [SerializeField, StateField, Animatable, Range(-4f, 4f)] private float stops;
        public float Stops { get => stops; set => SetStopsState(value); }
        /// <summary>
        /// The gain is 2 to the power of stops, with no offset: -1 halves every channel and 2
        /// multiplies it by 4.
        /// </summary>
        public override ColorMatrix ToMatrix() { float g = Mathf.Pow(2f, stops); return new ColorMatrix(new Vector4(g,0,0,0), new Vector4(0,g,0,0), new Vector4(0,0,g,0)); }
    }
}

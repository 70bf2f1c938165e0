using System;
using BelraLix.EditorBridge;
using BelraLix.Collections;
using UnityEngine;

namespace BelraLix
{
    /// <summary>Settles glyphs along a damped wave.</summary>
    [Serializable]
    [TypeGroup("Expressive", 6)]
    [TypeDescription("Ripples glyphs into place along a damped wave.")]
    public sealed class WaveRevealHandler : RevealHandler
    {
        [Tooltip("Peak vertical displacement in pixels, damping out as the glyph settles.")]
        [SerializeField] [StateProperty] private float amplitude = 12f;

        [Tooltip("Wave cycles a glyph rides while it appears.")]
        [SerializeField] [StateProperty] [Min(0f)] private float cycles = 1.5f;

        [Tooltip("Phase offset between neighboring glyphs, in radians, so the ripple travels along the text.")]
        [SerializeField] [StateProperty] private float spread = .7f;

        /// <inheritdoc/>
        public override void Apply(in RevealGlyphInfo info)
        {
            // Neighbors differ in phase by spread: at the default .7, glyph 3 runs 2.1 radians
            // ahead of glyph 0.
            float p = info.Progress;

            // The envelope rides the mirror of the progress curve, so the
            // motion decays to nothing exactly when the glyph settles.
            float r = 1f - p,
                phase = (p * cycles * 2f * Mathf.PI) + (info.ordinal * spread);

            // The factor .55 + .45·sin stays within 0.1 to 1, so the offset keeps its sign;
            // amplitude 12 at r .5 swings 0.6 to 6 px.
            ApplyOffset(in info, 0f, amplitude * r * (.55f + (.45f * Mathf.Sin(phase))));
            ApplyFade(in info, p);
        }
    }
}

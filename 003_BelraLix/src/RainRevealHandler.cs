using System;
using BelraLix.EditorBridge;
using BelraLix.Collections;
using UnityEngine;

namespace BelraLix
{
    /// <summary>Falls glyphs into place with per-glyph height, rotation, and wind.</summary>
    [Serializable]
    [TypeGroup("Expressive", 5)]
    [TypeDescription("Rains glyphs down with per-glyph wind and tilt.")]
    public sealed class RainRevealHandler : GeometricRevealHandler
    {
        [Tooltip("Base height glyphs fall from, in pixels; each glyph varies it between 70 and 130 percent.")]
        [SerializeField] [StateProperty] private float height = 38f;

        [Tooltip("Peak sideways drift while a glyph falls, in pixels.")]
        [SerializeField] [StateProperty] private float wind = 9f;

        [Tooltip("Largest tilt a glyph may start with, in degrees; each glyph gets its own within this.")]
        [SerializeField] [StateProperty] private float angle = 18f;

        /// <inheritdoc/>
        public override void Apply(in RevealGlyphInfo info)
        {
            float p = Progress(in info);
            float r = 1f - p;

            // Each ordinal owns its own fall height and drift, so the text
            // rains in rather than stepping down together.
            float scale = Mathf.Lerp(0.7f, 1.3f, HashNoise.Hash01(info.ordinal, 23)),
                phase = HashNoise.Hash01(info.ordinal, 29) * 2f * Mathf.PI,
                drift = Mathf.Sin((p * 2f * Mathf.PI) + phase) * wind * r;

            // Both offsets scale by r, so a glyph comes to rest at p = 1; e.g. height 38, scale
            // 1.3, r .5 gives a 24.7 px drop.
            ApplyOffset(in info, drift, height * scale * r);
            // Seed 31 differs from 23 and 29, so tilt varies independently of height and sway, and
            // it also shrinks to zero with r.
            ApplyRotation(in info, HashNoise.HashSigned(info.ordinal, 31) * angle * r);
            ApplyFade(in info, p);
        }
    }
}

/*
 * Shakes each glyph into place as it is revealed. Its progress picks a jitter step, and hashed
 * noise keyed by glyph ordinal and step gives offset and rotation scaled by the remaining
 * progress, while fade follows progress.
 */
using System;
using System.CodeDom.Compiler;
using BelraLix;
using UnityEngine;

namespace BelraLix {
    /// <summary>A per-glyph reveal that shakes each symbol into its rest position.</summary>
    [Serializable]
    [TypeGroup("Expressive", 3)]
    [TypeDescription("Shakes glyphs into place with deterministic jitter.")]
    public sealed partial class ShakeRevealHandler : RevealHandler {
        [Tooltip("Peak positional jitter in pixels, fading out as the glyph settles.")] [SerializeField][StateProperty] private float amplitude = 7f;
        [Tooltip("Peak angular jitter in degrees, fading out as the glyph settles.")] [SerializeField][StateProperty] private float angle = 16f;
        [Tooltip("How many times the jitter re-rolls while one glyph appears.")] [Min(1f)] [SerializeField][StateProperty] private float frequency = 8f;

        public override void Apply(in RevealGlyphInfo info) {
            var progress = info.Progress;
            var remaining = 1f - progress;
            // Jitter holds for each step and re-rolls at the next; with frequency 8, progress 0.3
            // gives step 2.
            var phase = Mathf.FloorToInt(progress * frequency);
            // Channels 1, 2 and 3 keep x, y and angle noise independent, and all shrink to zero at
            // progress 1.
            ApplyOffset(in info,
                HashNoise.HashSigned(info.ordinal, phase, 1) * amplitude * remaining,
                HashNoise.HashSigned(info.ordinal, phase, 2) * amplitude * remaining);
            ApplyRotation(in info, HashNoise.HashSigned(info.ordinal, phase, 3) * angle * remaining, new Vector2(0.5f, 0.5f));
            ApplyFade(in info, progress);
        }
    }
}

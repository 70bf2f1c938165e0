/*
 * Maps the renderer's shader capabilities to global shader keywords. Normalize rejects unknown
 * capability bits and drops RoundedRectangles when Shapes is present. Apply normalizes first, then
 * switches every keyword in Keywords on or off, so each call fully replaces the previous keyword
 * state. Tiers pairs each tier keyword with one capability and a capability-atlas flag.
 */
using System;
using UnityEngine;

namespace BelraLix
{
    /// <summary>The renderer's shader capabilities in keyword-materialization order.</summary>
    internal static class BelraLixShaderVariants
    {
        internal const string RampDither = "BELRALIX_RAMP_DITHER";

        /// <summary>
        /// Apply walks this array in order and either enables or disables each keyword, so a
        /// capability absent from the table sets no keyword.
        /// </summary>
        internal static readonly (BelraLixShaderFeature Feature, string Keyword)[] Keywords =
        {
            (BelraLixShaderFeature.Glyphs, "BELRALIX_GLYPHS"),
            (BelraLixShaderFeature.RoundedRectangles, "BELRALIX_ROUNDED_RECTANGLES"),
            (BelraLixShaderFeature.Shapes, "BELRALIX_SHAPES"),
            (BelraLixShaderFeature.AtlasQuads, "BELRALIX_ATLAS_QUADS")
        };

        /// <summary>
        /// The first tier has no keyword and no capability, yet it still requires the capability
        /// atlas.
        /// </summary>
        internal static readonly (string Keyword, BelraLixShaderFeature Features, bool RequiresCapabilityAtlas)[] Tiers =
        {
            (null, BelraLixShaderFeature.None, true),
            ("BELRALIX_TIER_TEXT", BelraLixShaderFeature.Glyphs, false),
            ("BELRALIX_TIER_STYLED_TEXT", BelraLixShaderFeature.Glyphs, true),
            ("BELRALIX_TIER_UNITED_TEXT", BelraLixShaderFeature.Glyphs, true),
            ("BELRALIX_TIER_PANEL_SHAPES", BelraLixShaderFeature.Shapes, true),
            ("BELRALIX_TIER_BASIC_SHAPES", BelraLixShaderFeature.Shapes, true),
            ("BELRALIX_TIER_SHAPES", BelraLixShaderFeature.Shapes, true),
            ("BELRALIX_TIER_ATLAS_QUADS", BelraLixShaderFeature.AtlasQuads, false),
            ("BELRALIX_TIER_EFFECT_TEXT", BelraLixShaderFeature.Glyphs, false),
            ("BELRALIX_TIER_STACKED_TEXT", BelraLixShaderFeature.Glyphs, false)
        };

        /// <summary>
        /// Any bit outside the four known capabilities throws. Shapes subsumes RoundedRectangles:
        /// Shapes | RoundedRectangles normalizes to Shapes, while RoundedRectangles alone is kept.
        /// </summary>
        internal static BelraLixShaderFeature Normalize(BelraLixShaderFeature features)
        {
            if ((features & ~(BelraLixShaderFeature.Glyphs | BelraLixShaderFeature.RoundedRectangles |
                    BelraLixShaderFeature.Shapes | BelraLixShaderFeature.AtlasQuads)) != 0)
                throw new ArgumentOutOfRangeException(nameof(features), features, "Unknown shader capabilities.");

            if ((features & BelraLixShaderFeature.Shapes) != 0)
                features &= ~BelraLixShaderFeature.RoundedRectangles;

            return features;
        }

        /// <summary>
        /// Every keyword is set explicitly. With Glyphs | Shapes, the rounded-rectangle and
        /// atlas-quad keywords are disabled even if an earlier call enabled them.
        /// </summary>
        internal static void Apply(BelraLixShaderFeature features)
        {
            features = Normalize(features);
            foreach ((BelraLixShaderFeature feature, string keyword) in Keywords)
                if ((features & feature) != 0) Shader.EnableKeyword(keyword);
                else Shader.DisableKeyword(keyword);
        }
    }
}

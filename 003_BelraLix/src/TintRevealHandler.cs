using System;
using System.CodeDom.Compiler;
using UnityEngine;
using System.Runtime.CompilerServices;
using BelraLix.LSUnsafe;
using static Unity.Mathematics.math;
using Unity.Mathematics;

#pragma warning disable 0219, 0414, 1591

namespace BelraLix
{
    /// <summary>
    /// Introduces glyphs through a configurable color tint over the authored vertex color.
    /// </summary>
    [Serializable]
    [TypeGroup( TypeGroups.Essentials )]
    [TypeDescription( "Introduces glyphs through a colored flash." )]
    public sealed partial class TintRevealHandler : EasedRevealHandler
    {
        [Tooltip( "Color the glyph starts tinted with; it blends back to the authored color as the glyph appears." )]
        [SerializeField] [StateProperty] private Color32 startTint = new Color32( 64, 224, 255, 255 );

        [Tooltip( "Opacity a glyph starts at as it appears, 0 transparent to 1 opaque." )]
        [SerializeField] [Range( 0f, 1f )] [StateProperty] private float startOpacity = 0.15f;

        public TintRevealHandler()
        {
            // Linear by default, so tint and opacity track reveal progress evenly unless another
            // easing is set.
            Easing=Ease.Of( EasingType.Linear );
        }

        /// <summary>
        /// Applies the reveal animation: the glyph starts fully tinted and tweens back to the authored vertex color, while its
        /// opacity rises from startOpacity to fully opaque.
        /// </summary>
        /// <param name="info"> Snapshot of the glyph being animated. </param>
        public override void Apply( in RevealGlyphInfo info )
        {
            var progress = Progress( in info );
            // Tint weight falls from 1 at progress 0 to 0 at progress 1, so a fully revealed glyph
            // shows only its authored color.
            ApplyTint( in info, startTint, 1f - progress );
            // Unclamped, so an easing that leaves 0..1 pushes opacity outside startOpacity..1.
            // With startOpacity 0.15 and progress 0.5, opacity is 0.575.
            ApplyFade( in info, Mathf.LerpUnclamped( startOpacity, 1f, progress ) );
        }
    }
}

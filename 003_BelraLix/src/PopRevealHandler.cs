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
    /// Scales glyphs in with a configurable overshoot and pivot through an OutBack curve.
    /// </summary>
    [Serializable]
    [TypeGroup( TypeGroups.Physical )]
    [TypeDescription( "Pops glyphs in with a configurable overshoot." )]
    public sealed partial class PopRevealHandler : RevealHandler
    {
        [Tooltip( "How far the glyph springs past its final size before settling; 0 removes the overshoot." )]
        [SerializeField] [Min( 0f )] [StateProperty] private float overshoot = 1.7f;

        [Tooltip( "Point the glyph scales around, as a fraction of the glyph box: 0,0 bottom-left, 1,1 top-right." )]
        [SerializeField] [VectorDragField] [StateProperty] private Vector2 pivot = new Vector2( 0.5f, 0.5f );

        /// <summary>
        /// Applies the reveal animation. Scales the glyph around <see cref="pivot"/> through an OutBack curve and fades opacity
        /// linearly with the same progress.
        /// </summary>
        /// <param name="info"> Snapshot of the glyph being animated. </param>
        public override void Apply( in RevealGlyphInfo info )
        {
            var t = info.Progress;
            var tM1 = t - 1f;
            // OutBack curve: scale is 0 at t=0 and 1 at t=1. With overshoot 1.7 and t=0.5, scale
            // is 1 - 0.3375 + 0.425 = 1.0875. An overshoot of 0 gives a cubic ease-out that never
            // passes 1.
            var scale = 1f + ( overshoot + 1f ) * tM1 * tM1 * tM1 + overshoot * tM1 * tM1;
            ApplyScale( in info, scale, scale, pivot );
            // Fade uses raw progress, so opacity rises linearly while scale overshoots.
            ApplyFade( in info, t );
        }
    }
}

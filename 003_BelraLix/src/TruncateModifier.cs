using System;
using System.Runtime.CompilerServices;
using BelraLix;
using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// Truncates overflowing text without an ellipsis, optionally fading it into the cut.
    /// </summary>
    [Serializable]
    [TypeGroup( "Layout", 4 )]
    [TypeDescription( "Truncates overflowing text without an ellipsis, optionally fading it into the cut." )]
    public partial class TruncateModifier : EllipsisModifier
    {
        [Tooltip( "Length of the fade that dissolves the text into the cut, in pixels or em. 0 cuts without fading." )]
        [SerializeField]
        [Unit( "px|em" )]
        [StateProperty( nameof( MarkFadeDirty ) )]
        private UnitValue fadeLength = UnitValue.Em( 0 );

        [Tooltip( "Shifts the fade from the cut: positive values turn the text transparent before the cut, negative ones leave it partly visible at the cut." )]
        [SerializeField]
        [Unit( "px|em" )]
        [StateProperty( nameof( MarkFadeDirty ) )]
        private UnitValue fadeOffset = UnitValue.Em( 0 );

        private PooledBuffer<int> clusterCuts;

        // resolved per build
        private float fadeLengthPx;
        private float fadeOffsetPx;

        // tail glyph being alpha-faded, measured in MeasureFade and consumed by ApplyFade;
        // glyph X is kept relative to the cursor
        private bool fading;
        private int fadeCut;
        private int fadeQuad;
        private float fadeScale;
        private Vector4 fadeX;
        private Action measureFadeCallback;
        private Action applyFadeCallback;

        protected override bool ShowEllipsis => false;

        protected override void OnDisable()
        {
            // Clearing fading here lets the next MarkCuts subscribe again after re-enable.
            StopFading();
            base.OnDisable();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            clusterCuts.Return();
        }

        // fade is render-only — applied in OnGlyph when drawing, nothing to re-sequence
        private void MarkFadeDirty( StateMember member ) => MarkRenderDirty( Cuts.Length > 0, member );

        // fade is anchored on the cut's cluster, mapped at build time; OnGlyph then only looks up an integer
        private protected override void MarkCuts()
        {
            float fontSize = uniText.CurrentFontSize;
            fadeLengthPx = fadeLength.ResolvePx( fontSize );
            fadeOffsetPx = fadeOffset.ResolvePx( fontSize );

            var cuts = Cuts;
            // The negated comparison also stops fading when the resolved length is NaN, not only
            // when it is zero or negative.
            if( cuts.Length == 0 || !( fadeLengthPx > 0f ) )
            {
                StopFading();
                return;
            }

            MapClusters( cuts );
            StartFading();
        }

        private void StartFading()
        {
            // MarkCuts runs on every build, so this guard keeps the handlers from being subscribed
            // twice.
            if( fading )
                return;

            var onGlyph = uniText.MeshGenerator.onGlyph;

            // measure before the other glyph handlers run, apply after them
            onGlyph.Subscribe( measureFadeCallback ??= MeasureFade, int.MinValue + 1 );
            onGlyph.Subscribe( applyFadeCallback ??= ApplyFade, int.MaxValue - 1 );

            fading = true;
        }

        private void StopFading()
        {
            if( !fading )
                return;

            var onGlyph = uniText.MeshGenerator.onGlyph;
            onGlyph.Unsubscribe( measureFadeCallback );
            onGlyph.Unsubscribe( applyFadeCallback );

            fading = false;
        }

        private void MeasureFade()
        {
            var generator = uniText.MeshGenerator;
            int cluster = generator.currentCluster;

            // ctl chars and unmapped clusters carry no cut
            fadeCut = (uint) cluster < (uint) clusterCuts.count ? clusterCuts.data[ cluster ] : 0;
            if( fadeCut == 0 )
                return;

            fadeQuad = generator.faceBaseIdx;
            fadeScale = generator.currentGlyphScale;

            var vertices = generator.Vertices;
            for( int i = 0; i < 4; i++ )
                fadeX[ i ] = vertices[ fadeQuad + i ].x - generator.cursorX;
        }
    }
}

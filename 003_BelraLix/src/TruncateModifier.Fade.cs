using System;
using UnityEngine;

namespace BelraLix
{
    public partial class TruncateModifier
    {
        /// <summary>
        /// Marks the glyphs the fade reaches: a shown glyph of a cut line whose right edge passes the
        /// fade's start (fadeLength and fadeOffset before the cut) keeps the cut's index plus one.
        /// </summary>
        private void MapClusters(ReadOnlySpan<Cut> cuts)
        {
            int count = buffers.codepoints.count;
            PooledBuffer.EnsureCapacity(ref clusterCuts, count);
            clusterCuts.count = count;
            clusterCuts.data.AsSpan(0, count).Clear();
            PositionedGlyph[] glyphs = buffers.positionedGlyphs.data;
            for (int c = 0; c < cuts.Length; c++)
            {
                TextLine line = buffers.lines[cuts[c].line];
                float start = cuts[c].x - fadeOffsetPx - fadeLengthPx;
                for (int g = line.glyphStart; g < line.glyphStart + line.glyphCount; g++)
                {
                    ref PositionedGlyph glyph = ref glyphs[g];
                    if (!glyph.invisible && glyph.left + glyph.advance > start && (uint)glyph.cluster < (uint)count)
                        clusterCuts.data[glyph.cluster] = c + 1;
                }
            }
        }

        /// <summary>
        /// After the other glyph handlers: each vertex of the measured glyph fades by where it stood
        /// before them, fully shown up to the fade's start and gone at its end (the cut less
        /// fadeOffset).
        /// </summary>
        private void ApplyFade()
        {
            if (fadeCut == 0) return;
            var generator = uniText.MeshGenerator;
            var cuts = Cuts;
            if (fadeCut > cuts.Length) return;
            float end = generator.offsetX + cuts[fadeCut - 1].x - fadeOffsetPx;
            var colors = generator.ColorData;
            for (int i = 0; i < 4; i++)
            {
                float x = generator.cursorX + fadeX[i];
                float alpha = Mathf.Clamp01((end - x) / fadeLengthPx);
                colors[fadeQuad + i].a = (byte)Mathf.RoundToInt(colors[fadeQuad + i].a * alpha);
            }
            fadeCut = 0;
        }
    }
}

using System;
using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// The nine-slice resolution a sprite's own region gives a sliced paint. <c>frame</c> holds the fractions of the frame the borders resolve to, left,
    /// bottom, right, top; <c>source</c> holds the borders as fractions of the sprite; <c>repeat</c> is how often a tiled middle repeats per axis. Borders
    /// that do not fit the frame shrink by the same factor.
    /// </summary>
    public readonly struct PaintSlice
    {
        internal readonly Color frame;
        internal readonly Color source;
        internal readonly Vector2 repeat;

        PaintSlice(Color frame, Color source, Vector2 repeat)
        {
            this.frame = frame;
            this.source = source;
            this.repeat = repeat;
        }

        /// <summary>
        /// Resolves the region's border against the size a sliced frame wants, at <paramref name="unitsPerTexel"/> world units per texel.
        /// </summary>
        public static PaintSlice Of(in PaintRegion region, Vector2 frameSize, float unitsPerTexel, bool tiled)
        {
            // The negated compare also rejects NaN, which a plain <= 0 check would let through.
            if (!(frameSize.x > 0f) || !(frameSize.y > 0f))
            {
                throw new ArgumentOutOfRangeException(nameof(frameSize), frameSize, "A sliced frame needs a positive size.");
            }

            if (!(unitsPerTexel > 0f))
            {
                throw new ArgumentOutOfRangeException(nameof(unitsPerTexel), unitsPerTexel, "Border texels need a positive size.");
            }

            Vector4 border = region.Border;
            Axis(frameSize.x, region.Size.x, border.x, border.z, unitsPerTexel, tiled,
                out float leftFrame, out float rightFrame, out float repeatX);
            Axis(frameSize.y, region.Size.y, border.y, border.w, unitsPerTexel, tiled,
                out float bottomFrame, out float topFrame, out float repeatY);

            return new PaintSlice(
                new Color(leftFrame, bottomFrame, rightFrame, topFrame),
                new Color(border.x / region.Size.x, border.y / region.Size.y, border.z / region.Size.x, border.w / region.Size.y),
                new Vector2(repeatX, repeatY));
        }

        // One axis of a slice, per the CSS3 rule: a border keeps its texels' size unless they do not fit, where both shrink by the same factor, and a tiled
        // middle repeats at its natural size with the last cycle clipped.
        static void Axis(float frame, float size,
            float low, float high, float unitsPerTexel, bool tiled,
            out float frameLow, out float frameHigh, out float repeat)
        {
            float wantedLow = low * unitsPerTexel;
            float wantedHigh = high * unitsPerTexel;
            float wantedTotal = wantedLow + wantedHigh;
            // Example: frame 10 with borders of 4 and 8 at 1 unit per texel. Total 12 exceeds 10,
            // so both scale by 10/12 to 3.33 and 6.67, giving frame fractions 0.33 and 0.67.
            if (wantedTotal > frame)
            {
                wantedLow *= frame / wantedTotal;
                wantedHigh *= frame / wantedTotal;
            }

            frameLow = wantedLow / frame;
            frameHigh = wantedHigh / frame;

            // Example: size 32 with borders of 8 and 8 at 0.5 units gives a middle of 8. A frame
            // of 20 leaves 12 for it, so it repeats 1.5 times. Without a middle, or untiled,
            // repeat is 0.
            float middle = (size - low - high) * unitsPerTexel;
            repeat = tiled && middle > 0f
                ? (frame - wantedLow - wantedHigh) / middle
                : 0f;
        }
    }
}

/*
 * Builds the outline of a wave-shaped stroke once and places it in the SDF glyph atlas per font on
 * demand. The static constructor samples a cosine centerline, offsets it up and down by half the
 * stroke width, and closes the two edges with straight caps into one loop of quadratic segments.
 * Ensure sizes that shared outline to a font's line thickness and adds it to the atlas under a key
 * derived from the font hash, skipping fonts already present. Aspect and PeriodStart expose the
 * box width and horizontal shift that callers need to place the drawn wave.
 */
using System;
using System.Runtime.CompilerServices;
using BelraLix;

namespace BelraLix
{
    /// <summary>
    /// The wave decoration shape: the outline of a sinusoidal stroke spanning one period plus a
    /// flank on each side, built once from quadratic segments and baked into the SDF glyph atlas
    /// per font.
    /// </summary>
    internal static class WaveField
    {
        /// <summary>
        /// In the same units as Rim; Build divides by BandHeight, so the swing is 1/3 of the band
        /// each way.
        /// </summary>
        public const float Amplitude = 1f;
        public const float Period = 8f;
        /// <summary>Stroke band height as a multiple of the font's line thickness.</summary>
        public const float BandHeight = 3f;
        /// <summary>Nominal drawn width of one wave period, used as the layout step.</summary>
        public const float PeriodWidth = Period / 3f;
        /// <summary>The shape's index in the wave bucket.</summary>
        internal const uint ShapeIndex = 0;

        /// <summary>
        /// Half the stroke width before division by BandHeight, about 0.167 of the band; also
        /// passed to the atlas as the last EnsureGlyph argument.
        /// </summary>
        private const float Rim = 0.5f;
        private const int TileSize = 128;
        /// <summary>
        /// Number of intervals along the centerline: 15 samples, giving 14 arcs per edge and 30
        /// segments in all.
        /// </summary>
        private const int Stations = 14;
        /// <summary>
        /// Extra width sampled beyond one period on each side, in band units; with PeriodWidth 8/3
        /// the step is (2.667 + 0.84) / 14, about 0.25.
        /// </summary>
        private const float Flank = 0.42f;
        private const float BoxPad = 0.02f;

        private static readonly GlyphCurveCache.Segment[] outline;
        private static readonly float aspect;

        // Horizontal shift applied to the outline so its leftmost point sits at the box padding.
        private static readonly float periodStart;

        static WaveField()
        {
            outline = Build(out aspect, out periodStart);
        }

        /// <summary>Width of the compiled outline's box, in band heights.</summary>
        public static float Aspect => aspect;
        /// <summary>Horizontal shift of the outline within the compiled record.</summary>
        public static float PeriodStart => periodStart;

        internal static long Key(int fontDataHash)
        {
            return GlyphAtlas.MakeKey(GlyphAtlas.ShapeVarHash48(fontDataHash), ShapeIndex);
        }

        internal static void Ensure(int fontDataHash, float thicknessDesign, float unitsPerEm)
        {
            // Written as negated comparisons so NaN values are rejected as well as zero or
            // negatives.
            if (!(thicknessDesign > 0) || !(unitsPerEm > 0))
            {
                return;
            }

            GlyphAtlas atlas = GlyphAtlas.GetInstance(UniTextRenderMode.SDF);
            // A font already in the atlas costs only this lookup on later calls.
            if (atlas.TryGetEntry(Key(fontDataHash), out _))
            {
                return;
            }

            // Band height in font design units; a thickness of 50 gives a band of 150 and an
            // advance of aspect * 150.
            float band = BandHeight * thicknessDesign;
            float advance = aspect * band;
            var metrics = new GlyphMetrics(advance, band, 0f, 0f, advance);
            var data = new GlyphCurveCache.GlyphCurveData
            {
                bboxMinX = 0f,
                bboxMinY = 0f,
                bboxMaxX = aspect,
                bboxMaxY = 1f,
                advanceX = aspect,
                designWidth = (int)(aspect * band),
                designHeight = (int)band,
                isEmpty = false,
            };
            // band / unitsPerEm scales the unit-height outline to the em, for example 150 / 1000 =
            // 0.15.
            atlas.EnsureGlyph(GlyphAtlas.ShapeVarHash48(fontDataHash), ShapeIndex,
                fontDataHash, in data, outline, TileSize, band / unitsPerEm, aspect, in metrics,
                0, 0, Rim);
        }

        /// <summary>Stations sampled, offsets built, x shifted to start at BoxPad, bounds read.</summary>
        private static GlyphCurveCache.Segment[] Build(out float boxWidth, out float drawnStart)
        {
            // Works in a box one band tall, so the centerline oscillates around y = 0.5.
            float unit = 1f / BandHeight;
            float half = Rim * unit;
            float amplitude = Amplitude * unit;
            // One cosine cycle spans PeriodWidth.
            float frequency = 2f * MathF.PI / PeriodWidth;
            float start = -Flank;
            float step = (PeriodWidth + 2f * Flank) / Stations;

            Span<float> px = stackalloc float[Stations + 1];
            Span<float> py = stackalloc float[Stations + 1];
            Span<float> slope = stackalloc float[Stations + 1];
            Span<float> nx = stackalloc float[Stations + 1];
            Span<float> ny = stackalloc float[Stations + 1];

            // Each sample stores the centerline point, its derivative, and the unit normal
            // (-slope, 1) / sqrt(1 + slope²).
            for (int j = 0; j <= Stations; j++)
            {
                px[j] = start + j * step;
                py[j] = 0.5f + amplitude * MathF.Cos(px[j] * frequency);
                slope[j] = -amplitude * frequency * MathF.Sin(px[j] * frequency);
                float inv = 1f / MathF.Sqrt(1f + slope[j] * slope[j]);
                nx[j] = -slope[j] * inv;
                ny[j] = inv;
            }

            var segments = new GlyphCurveCache.Segment[2 * Stations + 2];
            int n = 0;
            for (int j = 0; j < Stations; j++)
            {
                // The edge point at the interval's middle is computed exactly, and Arc turns it
                // into a control point so the arc passes through it.
                Offset(px[j] + 0.5f * step, half, amplitude, frequency,
                    out float fx, out float fy);
                segments[n++] = Arc(
                    px[j] + half * nx[j], py[j] + half * ny[j],
                    fx, fy,
                    px[j + 1] + half * nx[j + 1], py[j + 1] + half * ny[j + 1]);
            }

            // End cap joins the upper edge to the lower edge at the last sample, so the loop runs
            // forward along the top and back along the bottom.
            segments[n++] = Line(
                px[Stations] + half * nx[Stations], py[Stations] + half * ny[Stations],
                px[Stations] - half * nx[Stations], py[Stations] - half * ny[Stations]);
            for (int j = Stations; j > 0; j--)
            {
                Offset(px[j] - 0.5f * step, -half, amplitude, frequency,
                    out float fx, out float fy);
                segments[n++] = Arc(
                    px[j] - half * nx[j], py[j] - half * ny[j],
                    fx, fy,
                    px[j - 1] - half * nx[j - 1], py[j - 1] - half * ny[j - 1]);
            }

            // Start cap closes the loop at the first sample.
            segments[n++] = Line(
                px[0] - half * nx[0], py[0] - half * ny[0],
                px[0] + half * nx[0], py[0] + half * ny[0]);

            // Bounds use control points too, and a quadratic curve lies inside its control points'
            // hull, so this box contains the whole outline.
            float minX = float.MaxValue;
            float maxX = float.MinValue;
            for (int i = 0; i < n; i++)
            {
                ref GlyphCurveCache.Segment s = ref segments[i];
                minX = MathF.Min(minX, MathF.Min(s.p0x, MathF.Min(s.p1x, s.p2x)));
                maxX = MathF.Max(maxX, MathF.Max(s.p0x, MathF.Max(s.p1x, s.p2x)));
            }

            // Moves the leftmost point to BoxPad; the centerline's phase origin, x = 0, ends up at
            // shift, which is returned as drawnStart.
            float shift = BoxPad - minX;
            for (int i = 0; i < n; i++)
            {
                ref GlyphCurveCache.Segment s = ref segments[i];
                s.p0x += shift;
                s.p1x += shift;
                s.p2x += shift;
            }

            boxWidth = maxX - minX + 2f * BoxPad;
            drawnStart = shift;
            return segments;
        }

        private static GlyphCurveCache.Segment Arc(
            float p0x, float p0y, float mx, float my, float p2x, float p2y)
        {
            // A quadratic curve at t = 0.5 is 0.25 p0 + 0.5 p1 + 0.25 p2, so solving for p1 makes
            // the curve pass through m; for p0 = 0, m = 1, p2 = 0 this gives p1 = 2.
            return Segment(p0x, p0y, 2f * mx - 0.5f * (p0x + p2x), 2f * my - 0.5f * (p0y + p2y),
                p2x, p2y);
        }

        private static void Offset(
            float at, float half, float amplitude, float frequency,
            out float px, out float py)
        {
            // Same evaluation as the sampling loop at one x; a negative half gives the lower edge.
            float slope = -amplitude * frequency * MathF.Sin(at * frequency);
            float inv = 1f / MathF.Sqrt(1f + slope * slope);
            px = at + half * -slope * inv;
            py = 0.5f + amplitude * MathF.Cos(at * frequency) + half * inv;
        }

        private static GlyphCurveCache.Segment Line(
            float p0x, float p0y, float p2x, float p2y)
        {
            // Placing the control point at the midpoint makes the quadratic segment a straight
            // line.
            return Segment(p0x, p0y, 0.5f * (p0x + p2x), 0.5f * (p0y + p2y), p2x, p2y);
        }

        private static GlyphCurveCache.Segment Segment(
            float p0x, float p0y, float p1x, float p1y, float p2x, float p2y)
        {
            return new GlyphCurveCache.Segment
            {
                p0x = p0x,
                p0y = p0y,
                p1x = p1x,
                p1y = p1y,
                p2x = p2x,
                p2y = p2y,
                rasterFlags = 2,
            };
        }
    }
}

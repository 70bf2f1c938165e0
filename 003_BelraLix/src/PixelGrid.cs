using System;
using System.Collections.Generic;

namespace BelraLix
{
    /// <summary>
    /// Fonts whose glyphs are drawn on an integer pixel grid at fixed strike sizes. For those the
    /// atlas caches the placed coverage bitmap instead of a distance field, in a tile sized to
    /// hold the glyph's pixel grid and a rim around it.
    /// </summary>
    internal static partial class PixelGrid
    {
        /// <summary>Largest strike size, in pixels per em, taken as a pixel grid.</summary>
        public const int MaxPixelsPerEm = 128;

        private const int MinPixelsPerEm = 4;
        private const int MinSampleCoordinates = 32;
        private const int MaxProbeGlyphs = 1024;
        private const int MaxCurves = 2048;
        private const int MaxContours = 256;

        /// <summary>How far a coordinate may sit off a whole grid step, as a fraction of the step.</summary>
        private const float GridTolerance = 0.15f;

        /// <summary>The fraction of coordinates allowed off the grid.</summary>
        private const float OutlierFraction = 0.02f;

        private const int CurveVerdictSegments = 256;

        /// <summary>
        /// FreeType is initialized on first use; a face that can't be created reports 0.
        /// </summary>
        public static int Detect(FontSource source, int faceIndex, int unitsPerEm)
        {
            if (!FT.IsInitialized)
            {
                FT.Initialize();
            }

            using FreeTypeFace face = FreeTypeFace.TryCreate(source, faceIndex);
            return face == null ? 0 : Detect(face.Pointer, unitsPerEm);
        }

        /// <summary>
        /// The index of the face's fixed strike at <paramref name="pixelsPerEm"/>, or -1 when it has none.
        /// </summary>
        public static int StrikeIndexFor(IntPtr face, int pixelsPerEm)
        {
            if (face == IntPtr.Zero || pixelsPerEm <= 0)
            {
                return -1;
            }

            int sizeCount = FT.GetFaceInfo(face).numFixedSizes;
            for (int i = 0; i < sizeCount; i++)
            {
                if (FT.GetFixedSizePpem(face, i) == pixelsPerEm)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// The glyph box in whole pixels, a rim of half an em around it, shrunk when box and rim
        /// would not fit the largest tile, and the tile size that holds both.
        /// </summary>
        public static void Place(float boxWidthUnits, float boxHeightUnits, float unitsPerPixel, int pixelsPerEm, out int gridWidth, out int gridHeight, out int gridRim, out int tileSize)
        {
            gridWidth = Math.Max(1, (int)MathF.Round(boxWidthUnits / unitsPerPixel));
            gridHeight = Math.Max(1, (int)MathF.Round(boxHeightUnits / unitsPerPixel));
            // Example: 12 ppem gives a rim of 6; a glyph 10 by 14 pixels then needs a tile of 26.
            // The shrunk rim is at least 1, so a span near the maximum can still overflow it.
            gridRim = (int)MathF.Ceiling(0.5f * pixelsPerEm);
            int span = Math.Max(gridWidth, gridHeight);
            int maximum = GlyphAtlas.LargestTileSize;
            if (span + 2 * gridRim > maximum)
            {
                gridRim = Math.Max(1, (maximum - span) / 2);
            }
            tileSize = GlyphAtlas.ClassifyPixelTileSize(span + 2 * gridRim);
        }

        private static unsafe bool IsStraight(float* q)
        {
            // The control point lies within half a unit of the chord midpoint on both axes.
            return Math.Abs(q[2] - (*q + q[4]) * 0.5f) <= 0.5f && Math.Abs(q[3] - (q[1] + q[5]) * 0.5f) <= 0.5f;
        }

        /// <summary>
        /// Whether the coordinates sit on multiples of <paramref name="step"/>, within a tolerance
        /// proportional to the step and allowing a small fraction of outliers.
        /// </summary>
        private static bool OnGrid(List<float> coordinates, float step)
        {
            float tolerance = GridTolerance * step;
            // Example: 100 coordinates allow 2 outliers; fewer than 50 allow none.
            int allowedOutliers = (int)(coordinates.Count * OutlierFraction);
            int outliers = 0;
            for (int i = 0; i < coordinates.Count; i++)
            {
                float v = coordinates[i];
                if (Math.Abs(v - MathF.Round(v / step) * step) > tolerance && ++outliers > allowedOutliers)
                {
                    return false;
                }
            }
            return true;
        }

        private static int SmallestStrikePpem(IntPtr face, int strikeCount)
        {
            int smallest = 0;
            for (int i = 0; i < strikeCount; i++)
            {
                int ppem = FT.GetFixedSizePpem(face, i);
                // Strikes at 0 or above MaxPixelsPerEm are ignored; 0 means none qualified.
                if (ppem > 0 && ppem <= MaxPixelsPerEm && (smallest == 0 || ppem < smallest))
                {
                    smallest = ppem;
                }
            }
            return smallest;
        }
    }
}

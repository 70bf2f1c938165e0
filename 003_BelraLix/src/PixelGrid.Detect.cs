using System;
using System.Collections.Generic;

namespace BelraLix
{
    internal static partial class PixelGrid
    {
        /// <summary>
        /// The pixels per em of the grid the face is drawn on, 0 when it is no pixel font. A
        /// bitmap-only face answers with its smallest strike. An outline face is probed: its first
        /// glyphs' segments must all be straight, and their end points must sit on a grid of
        /// unitsPerEm / ppem for some ppem in MinPixelsPerEm..MaxPixelsPerEm; the coarsest such
        /// grid wins.
        /// </summary>
        public static unsafe int Detect(IntPtr face, int unitsPerEm)
        {
            if (face == IntPtr.Zero)
            {
                return 0;
            }

            FT.FaceInfo info = FT.GetFaceInfo(face);
            if (!info.isScalable)
            {
                return SmallestStrikePpem(face, info.numFixedSizes);
            }
            if (unitsPerEm <= 0)
            {
                return 0;
            }

            var coordinates = new List<float>();
            var curves = new float[MaxCurves * 8];
            var types = new int[MaxCurves];
            var contours = new int[MaxContours];
            int judged = 0;
            int probes = Math.Min(info.numGlyphs, MaxProbeGlyphs);
            fixed (float* c = curves)
            fixed (int* t = types)
            fixed (int* k = contours)
            {
                // The verdict rests on the first CurveVerdictSegments segments found; glyphs
                // without outline, and those beyond the budgets, add none.
                for (int glyph = 0; glyph < probes && judged < CurveVerdictSegments; glyph++)
                {
                    if (!FT.LoadGlyphUnscaled(face, (uint)glyph))
                    {
                        continue;
                    }
                    int contourCount;
                    int count = FT.DecomposeOutline(face, c, t, MaxCurves, k, &contourCount, MaxContours);
                    for (int i = 0; i < count && judged < CurveVerdictSegments; i++, judged++)
                    {
                        float* q = c + i * 8;
                        // A cubic, or a conic that bends, is drawn off any pixel grid.
                        if (t[i] != 2 || !IsStraight(q))
                        {
                            return 0;
                        }
                        // Each segment's start; its end is the next one's start.
                        coordinates.Add(q[0]);
                        coordinates.Add(q[1]);
                    }
                }
            }

            if (coordinates.Count < MinSampleCoordinates)
            {
                return 0;
            }
            // A grid fits every multiple of its ppem too, so the smallest fitting ppem is the one.
            for (int ppem = MinPixelsPerEm; ppem <= MaxPixelsPerEm; ppem++)
            {
                if (OnGrid(coordinates, (float)unitsPerEm / ppem))
                {
                    return ppem;
                }
            }
            return 0;
        }
    }
}

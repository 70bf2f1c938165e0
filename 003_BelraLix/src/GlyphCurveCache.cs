using System;
using System.Collections.Generic;
using System.IO;

namespace BelraLix
{
    /// <summary>
    /// Glyph outlines as the distance-field jobs read them: closed contours of quadratic segments
    /// in glyph units, where the outline's box spans x 0..aspect and y 0..1 (aspect = box width
    /// over box height, both in design units).
    /// </summary>
    /// <remarks>
    /// One cache per font face, owning its FreeType face; each glyph is read once. A bitmap-only
    /// face's glyphs are traced from its smallest strike, so they too come out as outlines.
    /// </remarks>
    internal sealed partial class GlyphCurveCache : IDisposable
    {
        /// <summary>
        /// One quadratic segment p0 → p2 with control point p1; a straight edge has p1 at the
        /// midpoint. channelMask holds the MSDF channels the edge seeds (bits 1, 2, 4).
        /// cornerFlags: bit 0 = p0 is a corner, bit 1 = p2 is a corner, bits 2-4 = the channels of
        /// the edge before p0, bits 5-7 = the channels of the edge after p2. rasterFlags bit 2 on a
        /// glyph's first segment: its contours do not overlap, so no sample is judged internal.
        /// </summary>
        public struct Segment
        {
            public float p0x, p0y, p1x, p1y, p2x, p2y;
            public byte channelMask;
            public byte cornerFlags;
            public byte rasterFlags;
        }

        /// <summary>
        /// A glyph's outline box and advance in glyph units (box height 1), and the box's size in
        /// design units. isEmpty marks a glyph without outline, such as a space.
        /// </summary>
        public struct GlyphCurveData
        {
            public float bboxMinX, bboxMinY, bboxMaxX, bboxMaxY;
            public float advanceX;
            public int designWidth, designHeight;
            public bool isEmpty;
        }

        /// <summary>The curve and contour budgets of one glyph.</summary>
        private const int MaxCurves = 2048;
        private const int MaxContours = 256;

        /// <summary>cos 10°: where the tangent turns further, two edges meet at a corner.</summary>
        private const float CornerCosine = 0.985f;

        /// <summary>How far, in design units, a quadratic may stray from the cubic piece it replaces.</summary>
        private const float CubicTolerance = 0.5f;
        private const int MaxCubicPieces = 16;

        /// <summary>Cyan, magenta, yellow: any two share exactly one channel.</summary>
        private static readonly byte[] EdgeColours = { 6, 5, 3 };

        /// <summary>A contour with one corner: magenta, white, yellow, so both sides of it differ.</summary>
        private static readonly byte[] TeardropColours = { 5, 7, 3 };

        private readonly FreeTypeFace face;
        /// <summary>The strike a bitmap-only face's glyphs are traced from; -1 for an outline face.</summary>
        private readonly int strikeIndex = -1;
        private readonly float unitsPerPixel;
        private readonly Dictionary<uint, Entry> entries = new Dictionary<uint, Entry>();
        private readonly float[] curves = new float[MaxCurves * 8];
        private readonly int[] curveTypes = new int[MaxCurves];
        private readonly int[] contourEnds = new int[MaxContours];

        private struct Entry
        {
            public bool found;
            public GlyphCurveData data;
            public Segment[] segments;
            public GlyphMetrics metrics;
        }

        /// <summary>
        /// Throws InvalidDataException when the source has no face <paramref name="faceIndex"/>.
        /// unitsPerEm is the em of a face FreeType gives none (a bitmap-only one), as the shaper
        /// reads it; 0 keeps one unit per pixel of its strike.
        /// </summary>
        public GlyphCurveCache(FontSource source, int faceIndex, int unitsPerEm = 0)
        {
            face = FreeTypeFace.TryCreate(source, faceIndex)
                ?? throw new InvalidDataException("The font source has no face " + faceIndex + ".");
            FT.FaceInfo info = FT.GetFaceInfo(face.Pointer);
            UnitsPerEm = info.unitsPerEm > 0 ? info.unitsPerEm : unitsPerEm;
            if (info.isScalable)
            {
                return;
            }

            int smallest = 0;
            for (int i = 0; i < info.numFixedSizes; i++)
            {
                int ppem = FT.GetFixedSizePpem(face.Pointer, i);
                if (ppem > 0 && (smallest == 0 || ppem < smallest))
                {
                    smallest = ppem;
                    strikeIndex = i;
                }
            }
            if (smallest > 0)
            {
                // Without an em in units (BDF, PCF, or none given) one unit is a pixel.
                if (UnitsPerEm <= 0)
                {
                    UnitsPerEm = smallest;
                }
                unitsPerPixel = (float)UnitsPerEm / smallest;
            }
        }

        /// <summary>Design units per em; for a bitmap font without one given, its strike's pixels per em.</summary>
        public int UnitsPerEm { get; }

        /// <summary>The glyph the face maps a code point to, 0 for none.</summary>
        public uint GetGlyphIndex(int codepoint)
        {
            lock (entries)
            {
                return FT.GetCharIndex(face.Pointer, codepoint);
            }
        }

        /// <summary>
        /// The glyph's outline, box and metrics; false when FreeType can't load it or its outline
        /// exceeds the budgets. The segment array is shared and must not be changed.
        /// </summary>
        public bool TryGetGlyph(uint glyphIndex, out GlyphCurveData data, out Segment[] segments, out GlyphMetrics metrics)
        {
            lock (entries)
            {
                if (!entries.TryGetValue(glyphIndex, out Entry entry))
                {
                    entry = Load(glyphIndex);
                    entries.Add(glyphIndex, entry);
                }
                data = entry.data;
                segments = entry.segments;
                metrics = entry.metrics;
                return entry.found;
            }
        }

        public void Dispose()
        {
            lock (entries)
            {
                face.Dispose();
            }
        }

        private unsafe Entry Load(uint glyphIndex)
        {
            IntPtr pointer = face.Pointer;
            bool traced = strikeIndex >= 0;
            if (!(traced ? FT.LoadStrikeGlyph(pointer, strikeIndex, glyphIndex) : FT.LoadGlyphUnscaled(pointer, glyphIndex)))
            {
                return default;
            }

            FT.GlyphSlot* slot = FT.GetGlyphSlot(pointer);
            // An unscaled load gives the advance in design units, a strike's load in 26.6 pixels.
            float advance = traced ? slot->metrics.horiAdvance / 64f * unitsPerPixel : slot->metrics.horiAdvance;
            int count;
            int contourCount;
            fixed (float* c = curves)
            fixed (int* t = curveTypes)
            fixed (int* k = contourEnds)
            {
                if (traced)
                {
                    FT.Bitmap bitmap = slot->bitmap;
                    // Colour strikes hold four bytes a pixel, which the tracer does not read.
                    if (bitmap.buffer != null && bitmap.pixelMode != 1 && bitmap.pixelMode != 2)
                    {
                        return default;
                    }
                    // The lattice's first row is the bitmap's bottom edge, rows below its top.
                    count = PixelContourTracer.Trace(bitmap.buffer, (int)bitmap.width, (int)bitmap.rows, bitmap.pitch, bitmap.pixelMode,
                        unitsPerPixel, slot->bitmapLeft * unitsPerPixel, (slot->bitmapTop - (int)bitmap.rows) * unitsPerPixel,
                        c, t, MaxCurves, k, &contourCount, MaxContours);
                }
                else
                {
                    count = FT.DecomposeOutline(pointer, c, t, MaxCurves, k, &contourCount, MaxContours);
                }
            }
            if (count < 0)
            {
                return default;
            }

            var outline = new List<Segment>(count);
            var contour = new List<Segment>();
            int first = 0;
            for (int n = 0; n < contourCount; n++)
            {
                contour.Clear();
                for (int i = first; i <= contourEnds[n]; i++)
                {
                    AddCurve(contour, i);
                }
                first = contourEnds[n] + 1;
                if (contour.Count > 0)
                {
                    ColourEdges(contour);
                    outline.AddRange(contour);
                }
            }
            return Normalize(outline, advance, traced);
        }

        /// <summary>
        /// Moves the outline's box to the origin and scales it to height 1. An outline without
        /// area is an empty glyph.
        /// </summary>
        private static Entry Normalize(List<Segment> outline, float advance, bool traced)
        {
            float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
            foreach (Segment s in outline)
            {
                minX = MathF.Min(minX, MathF.Min(s.p0x, MathF.Min(s.p1x, s.p2x)));
                minY = MathF.Min(minY, MathF.Min(s.p0y, MathF.Min(s.p1y, s.p2y)));
                maxX = MathF.Max(maxX, MathF.Max(s.p0x, MathF.Max(s.p1x, s.p2x)));
                maxY = MathF.Max(maxY, MathF.Max(s.p0y, MathF.Max(s.p1y, s.p2y)));
            }
            float width = maxX - minX;
            float height = maxY - minY;
            if (outline.Count == 0 || !(width > 0f) || !(height > 0f))
            {
                return new Entry
                {
                    found = true,
                    data = new GlyphCurveData { isEmpty = true },
                    segments = Array.Empty<Segment>(),
                    metrics = new GlyphMetrics(0f, 0f, 0f, 0f, advance),
                };
            }

            float scale = 1f / height;
            Segment[] segments = outline.ToArray();
            for (int i = 0; i < segments.Length; i++)
            {
                ref Segment s = ref segments[i];
                s.p0x = (s.p0x - minX) * scale;
                s.p0y = (s.p0y - minY) * scale;
                s.p1x = (s.p1x - minX) * scale;
                s.p1y = (s.p1y - minY) * scale;
                s.p2x = (s.p2x - minX) * scale;
                s.p2y = (s.p2y - minY) * scale;
            }
            // Traced contours are the borders of filled pixels, which never cross one another.
            if (traced)
            {
                segments[0].rasterFlags = 2;
            }

            return new Entry
            {
                found = true,
                data = new GlyphCurveData
                {
                    bboxMaxX = width * scale,
                    bboxMaxY = 1f,
                    advanceX = advance * scale,
                    designWidth = (int)MathF.Round(width),
                    designHeight = (int)MathF.Round(height),
                },
                segments = segments,
                metrics = new GlyphMetrics(width, height, minX, maxY, advance),
            };
        }

        /// <summary>Appends curve <paramref name="index"/> of the buffers, a cubic as quadratic pieces.</summary>
        private unsafe void AddCurve(List<Segment> contour, int index)
        {
            fixed (float* q = &curves[index * 8])
            {
                if (curveTypes[index] != 3)
                {
                    // A conic shrunk to a point adds nothing.
                    if (q[0] != q[4] || q[1] != q[5] || q[0] != q[2] || q[1] != q[3])
                    {
                        contour.Add(Quad(q[0], q[1], q[2], q[3], q[4], q[5]));
                    }
                    return;
                }

                // The quadratic with control (3(c1 + c2) - (p0 + p3)) / 4 strays from the cubic by at
                // most √3/36 · |p3 - 3c2 + 3c1 - p0|; n equal pieces divide that by n³.
                float dx = q[6] - 3f * q[4] + 3f * q[2] - q[0];
                float dy = q[7] - 3f * q[5] + 3f * q[3] - q[1];
                float error = MathF.Sqrt(3f) / 36f * MathF.Sqrt(dx * dx + dy * dy);
                int pieces = Math.Clamp((int)MathF.Ceiling(MathF.Cbrt(error / CubicTolerance)), 1, MaxCubicPieces);
                float step = 1f / pieces;
                CubicPoint(q, 0f, out float ax, out float ay, out float adx, out float ady);
                for (int i = 1; i <= pieces; i++)
                {
                    CubicPoint(q, i * step, out float bx, out float by, out float bdx, out float bdy);
                    // The piece's own cubic controls lie a third of the parameter step along the
                    // tangents at its ends.
                    float third = step / 3f;
                    float c1x = ax + third * adx, c1y = ay + third * ady;
                    float c2x = bx - third * bdx, c2y = by - third * bdy;
                    contour.Add(Quad(ax, ay, (3f * (c1x + c2x) - ax - bx) * 0.25f, (3f * (c1y + c2y) - ay - by) * 0.25f, bx, by));
                    ax = bx;
                    ay = by;
                    adx = bdx;
                    ady = bdy;
                }
            }
        }

        /// <summary>The cubic's point and derivative at <paramref name="t"/>; exact at both ends.</summary>
        private static unsafe void CubicPoint(float* q, float t, out float x, out float y, out float dx, out float dy)
        {
            float mt = 1f - t;
            float a = mt * mt * mt, b = 3f * mt * mt * t, c = 3f * mt * t * t, d = t * t * t;
            x = a * q[0] + b * q[2] + c * q[4] + d * q[6];
            y = a * q[1] + b * q[3] + c * q[5] + d * q[7];
            dx = 3f * (mt * mt * (q[2] - q[0]) + 2f * mt * t * (q[4] - q[2]) + t * t * (q[6] - q[4]));
            dy = 3f * (mt * mt * (q[3] - q[1]) + 2f * mt * t * (q[5] - q[3]) + t * t * (q[7] - q[5]));
        }

        private static Segment Quad(float p0x, float p0y, float p1x, float p1y, float p2x, float p2y)
        {
            return new Segment { p0x = p0x, p0y = p0y, p1x = p1x, p1y = p1y, p2x = p2x, p2y = p2y };
        }

        /// <summary>
        /// MSDF edge colouring: the contour splits into edges at its corners, and edges meeting at
        /// a corner get channel masks that differ, sharing one channel. A contour without corners
        /// is one edge seeding all three channels; one with a single corner is cut into three.
        /// </summary>
        private static void ColourEdges(List<Segment> contour)
        {
            bool[] corner = FindCorners(contour, out int corners);
            if (corners == 1)
            {
                // Halving every segment keeps the corner and gives the three pieces a segment each.
                while (contour.Count < 3)
                {
                    for (int i = contour.Count - 1; i >= 0; i--)
                    {
                        Split(contour, i);
                    }
                }
                corner = FindCorners(contour, out corners);
            }

            int n = contour.Count;
            int start = Array.IndexOf(corner, true);
            int edge = -1;
            for (int j = 0; j < n; j++)
            {
                int i = (Math.Max(start, 0) + j) % n;
                byte mask = 7;
                if (corners == 1)
                {
                    mask = TeardropColours[j * 3 / n];
                }
                else if (corners > 1)
                {
                    edge += corner[i] ? 1 : 0;
                    // With a count of 3k + 1 edges the last would repeat the first one's colour.
                    mask = edge == corners - 1 && corners % 3 == 1 ? EdgeColours[1] : EdgeColours[edge % 3];
                }
                Segment s = contour[i];
                s.channelMask = mask;
                contour[i] = s;
            }

            for (int i = 0; i < n; i++)
            {
                int next = (i + 1) % n;
                Segment s = contour[i];
                s.cornerFlags = (byte)((corner[i] ? 1 : 0) | (corner[next] ? 2 : 0)
                    | contour[(i + n - 1) % n].channelMask << 2 | contour[next].channelMask << 5);
                contour[i] = s;
            }
        }

        /// <summary>Whether each segment's start is a corner, where the tangent turns sharply.</summary>
        private static bool[] FindCorners(List<Segment> contour, out int count)
        {
            int n = contour.Count;
            var corner = new bool[n];
            count = 0;
            for (int i = 0; i < n; i++)
            {
                Segment before = contour[(i + n - 1) % n];
                Segment after = contour[i];
                // A tangent falls back on the chord where the control point sits on the end.
                float ax = before.p2x - before.p1x, ay = before.p2y - before.p1y;
                if (ax == 0f && ay == 0f)
                {
                    ax = before.p2x - before.p0x;
                    ay = before.p2y - before.p0y;
                }
                float bx = after.p1x - after.p0x, by = after.p1y - after.p0y;
                if (bx == 0f && by == 0f)
                {
                    bx = after.p2x - after.p0x;
                    by = after.p2y - after.p0y;
                }
                float lengths = MathF.Sqrt((ax * ax + ay * ay) * (bx * bx + by * by));
                if (lengths > 0f && ax * bx + ay * by < CornerCosine * lengths)
                {
                    corner[i] = true;
                    count++;
                }
            }
            return corner;
        }

        /// <summary>Replaces segment <paramref name="index"/> by its two halves.</summary>
        private static void Split(List<Segment> contour, int index)
        {
            Segment s = contour[index];
            float ax = (s.p0x + s.p1x) * 0.5f, ay = (s.p0y + s.p1y) * 0.5f;
            float bx = (s.p1x + s.p2x) * 0.5f, by = (s.p1y + s.p2y) * 0.5f;
            float mx = (ax + bx) * 0.5f, my = (ay + by) * 0.5f;
            contour[index] = Quad(s.p0x, s.p0y, ax, ay, mx, my);
            contour.Insert(index + 1, Quad(mx, my, bx, by, s.p2x, s.p2y));
        }
    }
}

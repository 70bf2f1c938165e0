/*
 * Burst-compiled helpers for rasterising distance fields of glyphs made of quadratic curves into
 * square tiles. TileTransform maps glyph units to texels as (p + offset) * scale, and ComputeBand
 * bounds the texels a glyph and its padding can reach. YMonotoneSplit cuts segments into
 * MonoSegment pieces, which ComputeWinding crosses with each texel row to fill a byte grid of
 * outside flags by the nonzero rule. SeedQuadratic samples a curve, refines each sample with
 * NewtonStep and writes nearest vectors and tangents into a four-float-per-texel grid, optionally
 * skipping samples that IsInternalSample flags from a byte grid.
 */
using System.Runtime.CompilerServices;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Mathematics;

namespace BelraLix
{
    [BurstCompile]
    internal static class SdfCore
    {
        /// <summary>
        /// A bias of 0.05 texel; TieBiasEm converts it to glyph units in grid mode and gives 0
        /// otherwise.
        /// </summary>
        internal const float PixelTieBias = 0.05f;

        /// <summary>
        /// Per-glyph input. segmentOffset and segmentCount select a run of segments, and the
        /// placement fields feed TileTransform and ComputeBand, which treat the glyph box as aspect
        /// wide and 1 high.
        /// </summary>
        internal struct GlyphTask
        {
            public int segmentOffset;
            public int segmentCount;
            public int tileSize;
            public float aspect;
            public float glyphH;
            public int pageIndex;
            public int tileX;
            public int tileY;
            public float padNorm;
            /// <summary>
            /// When positive, TileTransform uses grid mode: gridHeight texels per glyph unit and a
            /// rim of gridRim texels; zero or less selects the fitted layout.
            /// </summary>
            public int gridHeight;
            public int gridRim;
            public int alphaOffset;
            public int alphaWidth;
            public int alphaHeight;
        }

        /// <summary>
        /// Counts the roots of a·t² + b·t + c in [0,1] and puts one in t0 (-1 if none). Near-zero a
        /// falls back to the linear root; otherwise q = -½(b ± √disc), with the sign of b, avoids
        /// cancellation, and the roots are q/a and c/q. Example a 1, b -1, c 0.1875: disc 0.25, q
        /// 0.75, roots 0.75 and 0.25, returns 2 with t0 0.75, so t0 need not be the smaller root.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static int SolveQuadratic(float a, float b, float c, out float t0)
        {
            t0 = -1f;
            if (math.abs(a) < 1e-8f)
            {
                if (math.abs(b) < 1e-8f)
                    return 0;

                t0 = -c / b;
                return t0 >= 0f && t0 <= 1f ? 1 : 0;
            }

            float disc = b * b - 4f * a * c;
            // A slightly negative discriminant from rounding is taken as a double root; only below
            // -1e-7 are there no real roots.
            if (disc < -1e-7f)
                return 0;
            if (disc < 0f)
                disc = 0f;

            float sqrtDisc = math.sqrt(disc);
            float q = -0.5f * (b + math.select(-sqrtDisc, sqrtDisc, b >= 0f));
            float t1;
            // q near zero means b and the discriminant are both near zero, where c/q would blow
            // up, so the roots are 0 and -b/a.
            if (math.abs(q) < 1e-12f)
            {
                t0 = 0f;
                t1 = -b / a;
            }
            else
            {
                t0 = q / a;
                t1 = c / q;
            }

            bool valid0 = t0 >= 0f && t0 <= 1f;
            bool valid1 = t1 >= 0f && t1 <= 1f;
            if (valid0 && valid1)
                return 2;
            if (valid0)
                return 1;
            if (valid1)
            {
                t0 = t1;
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Maps 0..1 to 0..255 rounding half up: 0.5 gives 127.5 + 0.5, so 128.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static uint EncodeUnorm8(float value)
        {
            return (uint)(value * 255f + 0.5f);
        }

        /// <summary>
        /// Fills tileSize²·channels cells with the top value: byte 0xff in 8-bit mode, otherwise
        /// the half-float bits of 1.0 copied into each 2-byte cell, so the buffer must hold that
        /// many cells of the chosen size.
        /// </summary>
        internal static unsafe void ClearTile(void* destination, int tileSize, int channels, bool use8Bit)
        {
            int cells = tileSize * tileSize * channels;
            if (use8Bit)
            {
                UnsafeUtility.MemSet(destination, 0xff, cells);
                return;
            }

            ushort oneHalf = (ushort)math.f32tof16(1f);
            UnsafeUtility.MemCpyReplicate(destination, &oneHalf, sizeof(ushort), cells);
        }

        /// <summary>
        /// Five floats per pixel plus one 4-byte word per four pixels of packed bytes, rounded up;
        /// tileSize 64 gives 4096·5 + 1024 = 21504. checked throws OverflowException for sizes that
        /// do not fit an int.
        /// </summary>
        internal static int SdfScratchFloatsPerWorker(int tileSize)
        {
            int pixelCount = checked(tileSize * tileSize);
            int packedInkWords = checked((pixelCount + 3) / 4);
            return checked(pixelCount * 5 + packedInkWords);
        }

        /// <summary>
        /// Same layout with eight floats per pixel: tileSize 64 gives 4096·8 + 1024 = 33792.
        /// </summary>
        internal static int MsdfScratchFloatsPerWorker(int tileSize)
        {
            int pixelCount = checked(tileSize * tileSize);
            int packedInkWords = checked((pixelCount + 3) / 4);
            return checked(pixelCount * 8 + packedInkWords);
        }

        /// <summary>
        /// Gives texel = (glyph + offset) · scale. In grid mode glyph 0 lands on texel gridRim.
        /// Otherwise the square span max(aspect,1) + 2·padNorm, plus a rim of about one texel per
        /// side (rimNorm = span / tileSize), is fitted to the tile and the narrower axis is
        /// centred. Example tileSize 32, aspect 0.5, padNorm 0.1: span 1.2, rimNorm 0.0375, scale
        /// 32 / 1.275 ≈ 25.1, offsetX 0.3875, offsetY 0.1375.
        /// </summary>
        internal static void TileTransform(
            int tileSize,
            float aspect,
            float padNorm,
            int gridHeight,
            int gridRim,
            out float scale,
            out float offsetX,
            out float offsetY)
        {
            if (gridHeight > 0)
            {
                scale = gridHeight;
                offsetX = offsetY = (float)gridRim / gridHeight;
                return;
            }

            float baseAspect = aspect > 1f ? aspect : 1f;
            float logicalSpan = baseAspect + 2f * padNorm;
            float rimNorm = logicalSpan / tileSize;
            float textureSpan = logicalSpan + 2f * rimNorm;
            scale = tileSize / textureSpan;
            offsetX = (baseAspect - aspect) * 0.5f + padNorm + rimNorm;
            offsetY = (baseAspect - 1f) * 0.5f + padNorm + rimNorm;
        }

        /// <summary>
        /// Scales PixelTieBias by glyphH / gridHeight, e.g. glyphH 0.7 and gridHeight 14 give
        /// 0.0025.
        /// </summary>
        internal static float TieBiasEm(in GlyphTask task)
        {
            return task.gridHeight > 0
                ? PixelTieBias * task.glyphH / task.gridHeight
                : 0f;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static void TileTransform(
            in GlyphTask task,
            out float scale,
            out float offsetX,
            out float offsetY)
        {
            TileTransform(
                task.tileSize,
                task.aspect,
                task.padNorm,
                task.gridHeight,
                task.gridRim,
                out scale,
                out offsetX,
                out offsetY);
        }

        /// <summary>
        /// Inclusive texel box of the glyph rectangle [0,aspect]×[0,1], grown by padNorm rounded up
        /// to whole texels and clamped by the tileSize argument, not task.tileSize. Example scale
        /// 20, offsets 0.25, aspect 0.5, padNorm 0.125, tileSize 32: x 5..15, y 5..25, rim 3,
        /// result x 2..18, y 2..28.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static void ComputeBand(
            in GlyphTask task,
            int tileSize,
            float scale,
            float offsetX,
            float offsetY,
            out int rxMin,
            out int ryMin,
            out int rxMax,
            out int ryMax)
        {
            int minX = (int)math.floor(offsetX * scale);
            int minY = (int)math.floor(offsetY * scale);
            int maxX = (int)math.ceil((offsetX + task.aspect) * scale);
            int maxY = (int)math.ceil((offsetY + 1f) * scale);
            int rim = (int)math.ceil(task.padNorm * scale);
            rxMin = math.max(0, minX - rim);
            ryMin = math.max(0, minY - rim);
            rxMax = math.min(tileSize - 1, maxX + rim);
            ryMax = math.min(tileSize - 1, maxY + rim);
        }

        /// <summary>
        /// A quadratic piece whose y moves one way only, with its y range cached and a straightness
        /// flag, so ComputeWinding can range-test a row and find a single crossing.
        /// </summary>
        internal struct MonoSegment
        {
            public float p0x, p0y, p1x, p1y, p2x, p2y;
            public float yMin, yMax;
            public int windingDir; // +1: upward (p0y<p2y); -1: downward
            public bool isLinear; // collinear with chord p0->p2
        }

        /// <summary>
        /// Writes the y-monotone pieces of segments[segOffset..segOffset+segCount) to output and
        /// returns their count. A segment whose y'(t) is zero at t = (p0y - p1y) / (p0y - 2·p1y +
        /// p2y) strictly inside the parameter range is cut there by de Casteljau into two
        /// quadratics; others pass whole. Up to 2·segCount pieces result; any past capacity are not
        /// written.
        /// </summary>
        internal static unsafe int YMonotoneSplit(
            NativeArray<GlyphCurveCache.Segment> segments,
            int segOffset,
            int segCount,
            MonoSegment* output,
            int capacity)
        {
            int count = 0;
            for (int i = 0; i < segCount; i++)
            {
                var s = segments[segOffset + i];
                float denom = s.p0y - 2f * s.p1y + s.p2y;
                float t = math.abs(denom) > 1e-10f ? (s.p0y - s.p1y) / denom : -1f;
                // Example p0y 0, p1y 1, p2y 0: denom -2, t 0.5, split at the top point y 0.5.
                if (t > 1e-6f && t < 1.0f - 1e-6f)
                {
                    float mt = 1f - t;
                    float mx1 = mt * s.p0x + t * s.p1x, my1 = mt * s.p0y + t * s.p1y;
                    float mx2 = mt * s.p1x + t * s.p2x, my2 = mt * s.p1y + t * s.p2y;
                    float mx = mt * mx1 + t * mx2, my = mt * my1 + t * my2;
                    if (count < capacity) AddMonoSegment(output, ref count, s.p0x, s.p0y, mx1, my1, mx, my);
                    if (count < capacity) AddMonoSegment(output, ref count, mx, my, mx2, my2, s.p2x, s.p2y);
                }
                else if (count < capacity)
                {
                    AddMonoSegment(output, ref count, s.p0x, s.p0y, s.p1x, s.p1y, s.p2x, s.p2y);
                }
            }
            return count;
        }

        /// <summary>
        /// Appends at output[count] without a capacity check of its own. The cross product of p1-p0
        /// and p2-p0 measures how far the control point leaves the chord; under 1e-5 in absolute
        /// glyph units the piece counts as straight.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static unsafe void AddMonoSegment(
            MonoSegment* output, ref int count,
            float p0x, float p0y, float p1x, float p1y, float p2x, float p2y)
        {
            MonoSegment* seg = output + count;
            seg->p0x = p0x; seg->p0y = p0y;
            seg->p1x = p1x; seg->p1y = p1y;
            seg->p2x = p2x; seg->p2y = p2y;
            seg->yMin = math.min(p0y, p2y);
            seg->yMax = math.max(p0y, p2y);
            seg->windingDir = (p2y > p0y) ? 1 : -1;
            float cross = (p1x - p0x) * (p2y - p0y) - (p1y - p0y) * (p2x - p0x);
            seg->isLinear = math.abs(cross) < 1e-5f;
            count++;
        }

        /// <summary>
        /// Sets the outside flags of rows yMin..yMax by the nonzero rule. Each row's line through
        /// the texel centres is crossed with every y-monotone segment; a crossing adds its
        /// windingDir to the first texel whose centre lies right of it, and a running sum along
        /// the row gives each texel's winding number. Texels in xMin..xMax with winding 0 get 1
        /// (outside), the others 0. signBalance is scratch, one int per texel, row-major with
        /// width bucket.
        /// </summary>
        internal static unsafe void ComputeWinding(
            MonoSegment* segs,
            int monoCount,
            int bucket,
            float scale,
            float offsetX,
            float offsetY,
            byte* sign,
            int* signBalance,
            int xMin,
            int yMin,
            int xMax,
            int yMax)
        {
            float invScale = 1f / scale;
            for (int y = yMin; y <= yMax; y++)
            {
                // Rows have stride bucket and only columns xMin..xMax are cleared and read, so
                // bucket must exceed xMax.
                int* balance = signBalance + y * bucket;
                UnsafeUtility.MemClear(balance + xMin, (long)(xMax - xMin + 1) * sizeof(int));

                // The row's texel-centre line in glyph units.
                float lineY = (y + 0.5f) * invScale - offsetY;
                for (int i = 0; i < monoCount; i++)
                {
                    MonoSegment* seg = segs + i;
                    // Half-open in y, so a contour point on the line is counted once where the
                    // contour passes through it and not at all where it only touches the line.
                    // Horizontal pieces never cross.
                    if (lineY < seg->yMin || lineY >= seg->yMax)
                        continue;

                    float crossX;
                    if (seg->isLinear)
                    {
                        // The range test above ensures p0y differs from p2y here, so the division
                        // is defined.
                        crossX = seg->p0x + (seg->p2x - seg->p0x) * (lineY - seg->p0y) / (seg->p2y - seg->p0y);
                    }
                    else
                    {
                        // y(t) = p0y + 2(p1y - p0y)·t + (p0y - 2·p1y + p2y)·t², solved for lineY.
                        float a = seg->p0y - 2f * seg->p1y + seg->p2y;
                        float b = 2f * (seg->p1y - seg->p0y);
                        float c = seg->p0y - lineY;
                        if (SolveQuadratic(a, b, c, out float t) == 0)
                        {
                            // The line lies within the piece's y range, so a root lost to rounding
                            // sits at the nearer end.
                            t = math.abs(lineY - seg->p0y) <= math.abs(lineY - seg->p2y) ? 0f : 1f;
                        }

                        float mt = 1f - t;
                        crossX = mt * mt * seg->p0x + 2f * mt * t * seg->p1x + t * t * seg->p2x;
                    }

                    // The first texel whose centre cx + 0.5 lies right of the crossing. Crossings
                    // left of the range count for all of it; those right of it for none.
                    int first = (int)math.floor((crossX + offsetX) * scale + 0.5f);
                    // Example: a crossing at texel x 3.2 gives floor(3.7) = 3, whose centre 3.5 is
                    // first to its right; a crossing at 3.6 gives 4.
                    if (first > xMax)
                        continue;
                    balance[first > xMin ? first : xMin] += seg->windingDir;
                }

                // The running sum of balances is each texel's winding number; balances +1 at 3 and
                // -1 at 7 leave texels 3..6 at 0 and the rest at 1.
                byte* signRow = sign + y * bucket;
                int winding = 0;
                for (int x = xMin; x <= xMax; x++)
                {
                    winding += balance[x];
                    signRow[x] = winding == 0 ? (byte)1 : (byte)0;
                }
            }
        }

        /// <summary>
        /// Takes a sample at texel coordinates px, py. The curve normal is snapped to a step of -1,
        /// 0 or 1 per axis, a component beyond ±0.4 counting, so normal (0.6, 0.8) steps (1,1).
        /// Returns true only when signGrid, tileSize wide, is nonzero one step to either side and
        /// also two steps to either side unless one of those leaves the tile. A zero tangent, or a
        /// one-step texel off the tile, gives false.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static unsafe bool IsInternalSample(
            float px, float py, float t, float mt,
            float ax, float ay, float bx, float by, float cx, float cy,
            int tileSize, byte* signGrid)
        {
            float dx = 2f * (mt * (bx - ax) + t * (cx - bx));
            float dy = 2f * (mt * (by - ay) + t * (cy - by));
            float dir = math.sqrt(dx * dx + dy * dy);
            if (dir < 1e-10f) return false;

            float perpX = -dy / dir;
            float perpY = dx / dir;
            int ndx = perpX > 0.4f ? 1 : (perpX < -0.4f ? -1 : 0);
            int ndy = perpY > 0.4f ? 1 : (perpY < -0.4f ? -1 : 0);
            if (ndx == 0 && ndy == 0) return false;

            int sx = (int)math.floor(px), sy = (int)math.floor(py);
            int inY = sy + ndy, inX = sx + ndx;
            int outY = sy - ndy, outX = sx - ndx;
            if ((uint)inX >= (uint)tileSize || (uint)inY >= (uint)tileSize ||
                (uint)outX >= (uint)tileSize || (uint)outY >= (uint)tileSize)
                return false;
            if (signGrid[inY * tileSize + inX] == 0 || signGrid[outY * tileSize + outX] == 0)
                return false;

            int outerInY = sy + 2 * ndy, outerInX = sx + 2 * ndx;
            int outerOutY = sy - 2 * ndy, outerOutX = sx - 2 * ndx;
            if ((uint)outerInX >= (uint)tileSize || (uint)outerInY >= (uint)tileSize ||
                (uint)outerOutX >= (uint)tileSize || (uint)outerOutY >= (uint)tileSize)
                return true;
            return signGrid[outerInY * tileSize + outerInX] != 0 &&
                   signGrid[outerOutY * tileSize + outerOutX] != 0;
        }

        /// <summary>
        /// Samples the quadratic about once per texel and offers each sample's four nearest texels
        /// the exact distance to the curve, refined by a Newton step, together with the unit
        /// tangent there. Samples judged internal are skipped unless the segment is resolved.
        /// </summary>
        internal static unsafe void SeedQuadratic(
            float ax, float ay, float bx, float by, float cx, float cy,
            int tileSize, float scale, float invScale, float offsetX, float offsetY,
            float* vecGrid, byte cornerFlags, int channelBit, byte* signGrid, bool resolved)
        {
            // mid is the curve point at t 0.5; the lengths a→mid→c in texels set the sample count.
            // Example a (0,0), b (0.5,0), c (1,0), scale 20: 0.5 + 0.5, so 20 steps and 21
            // samples.
            float midX = 0.25f * ax + 0.5f * bx + 0.25f * cx;
            float midY = 0.25f * ay + 0.5f * by + 0.25f * cy;
            float toMid0X = midX - ax;
            float toMid0Y = midY - ay;
            float toEnd1X = cx - midX;
            float toEnd1Y = cy - midY;
            int steps = (int)math.ceil((math.sqrt(toMid0X * toMid0X + toMid0Y * toMid0Y) + math.sqrt(toEnd1X * toEnd1X + toEnd1Y * toEnd1Y)) * scale);
            if (steps < 1)
            {
                steps = 1;
            }

            float stepT = 1f / steps;
            for (int step = 0; step <= steps; step++)
            {
                float t = step * stepT;
                float mt = 1f - t;
                float px = mt * mt * ax + 2f * mt * t * bx + t * t * cx;
                float py = mt * mt * ay + 2f * mt * t * by + t * t * cy;
                float gx = (px + offsetX) * scale;
                float gy = (py + offsetY) * scale;
                if (!resolved && IsInternalSample(gx, gy, t, mt, ax, ay, bx, by, cx, cy, tileSize, signGrid))
                {
                    continue;
                }

                // The 2×2 texels whose centres surround the sample: gx 3.2 gives baseX 2, texels 2
                // and 3 with centres 2.5 and 3.5.
                int baseX = (int)math.floor(gx - 0.5f);
                int baseY = (int)math.floor(gy - 0.5f);
                for (int oy = 0; oy <= 1; oy++)
                {
                    int cellY = baseY + oy;
                    if ((uint)cellY >= (uint)tileSize)
                    {
                        continue;
                    }
                    for (int ox = 0; ox <= 1; ox++)
                    {
                        int cellX = baseX + ox;
                        if ((uint)cellX >= (uint)tileSize)
                        {
                            continue;
                        }

                        // Four floats per texel: the vector from the texel centre to the nearest
                        // curve point so far, in texels, then a unit tangent.
                        int v = (cellY * tileSize + cellX) * 4;
                        float best = vecGrid[v] * vecGrid[v] + vecGrid[v + 1] * vecGrid[v + 1];
                        // A stored vector under 0.1 texel long is kept without recomputing.
                        if (best < 0.01f)
                        {
                            continue;
                        }

                        float texelX = (cellX + 0.5f) * invScale - offsetX;
                        float texelY = (cellY + 0.5f) * invScale - offsetY;
                        float nearestT = NewtonStep(texelX, texelY, ax, ay, bx, by, cx, cy, t);
                        float nearestMt = 1f - nearestT;
                        float deltaX = (nearestMt * nearestMt * ax + 2f * nearestMt * nearestT * bx + nearestT * nearestT * cx - texelX) * scale;
                        float deltaY = (nearestMt * nearestMt * ay + 2f * nearestMt * nearestT * by + nearestT * nearestT * cy - texelY) * scale;
                        // Only a closer point replaces the stored one, so texels reached by
                        // several samples or segments keep the nearest.
                        if (deltaX * deltaX + deltaY * deltaY < best)
                        {
                            vecGrid[v] = deltaX;
                            vecGrid[v + 1] = deltaY;
                            float tanX = 2f * (nearestMt * (bx - ax) + nearestT * (cx - bx));
                            float tanY = 2f * (nearestMt * (by - ay) + nearestT * (cy - by));
                            float tanLength = math.sqrt(tanX * tanX + tanY * tanY);
                            if (tanLength > 1e-10f)
                            {
                                float invLength = 1f / tanLength;
                                vecGrid[v + 2] = tanX * invLength;
                                vecGrid[v + 3] = tanY * invLength;
                            }
                            else
                            {
                                vecGrid[v + 2] = 0f;
                                vecGrid[v + 3] = 0f;
                            }

                            // Near a corner this channel does not share, the tangent is dropped so
                            // the unsigned distance decides.
                            if (nearestT < 0.5f && (cornerFlags & 1) != 0 && (cornerFlags >> 2 & channelBit) == 0
                                || nearestT > 0.5f && (cornerFlags & 2) != 0 && (cornerFlags >> 5 & channelBit) == 0)
                            {
                                vecGrid[v + 2] = 0f;
                                vecGrid[v + 3] = 0f;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// One Newton step on g(t) = (B(t) - p)·B'(t), zero where the squared distance is
        /// stationary: t - g/g' with g' = |B'|² + (B - p)·B'', clamped to [0,1]; near-zero g'
        /// returns t unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static float NewtonStep(
            float px, float py,
            float ax, float ay, float bx, float by, float cx, float cy, float t)
        {
            float mt = 1f - t;
            float dx = 2f * (bx - ax + (ax - 2f * bx + cx) * t);
            float dy = 2f * (by - ay + (ay - 2f * by + cy) * t);
            float ddx = 2f * (ax - 2f * bx + cx);
            float ddy = 2f * (ay - 2f * by + cy);
            float Bx = mt * mt * ax + 2f * mt * t * bx + t * t * cx;
            float By = mt * mt * ay + 2f * mt * t * by + t * t * cy;
            float ex = Bx - px, ey = By - py;
            float f = dx * dx + dy * dy;

            float newT;
            // Where |B'|² is tiny, the model |e + ½B''δ²|² is minimised instead: δ² =
            // -2(e·B'')/|B''|², and whichever of t ± δ lies closer to p wins. If e·B'' ≥ 0 no move
            // shortens that model and t is kept.
            if (f < 1e-6f)
            {
                float d = ddx * ddx + ddy * ddy;
                if (d < 1e-12f) return t;
                float num = ex * ddx + ey * ddy;
                if (num >= 0f) return t;
                float delta = math.sqrt(-2f * num / d);
                float tPlus = math.clamp(t + delta, 0f, 1f);
                float tMinus = math.clamp(t - delta, 0f, 1f);
                float mtP = 1f - tPlus;
                float pxP = mtP * mtP * ax + 2f * mtP * tPlus * bx + tPlus * tPlus * cx - px;
                float pyP = mtP * mtP * ay + 2f * mtP * tPlus * by + tPlus * tPlus * cy - py;
                float mtM = 1f - tMinus;
                float pxM = mtM * mtM * ax + 2f * mtM * tMinus * bx + tMinus * tMinus * cx - px;
                float pyM = mtM * mtM * ay + 2f * mtM * tMinus * by + tMinus * tMinus * cy - py;
                return pxP * pxP + pyP * pyP <= pxM * pxM + pyM * pyM ? tPlus : tMinus;
            }
            float num2 = ex * dx + ey * dy;
            float denom = f + ex * ddx + ey * ddy;
            if (math.abs(denom) < 1e-12f) return t;

            newT = t - num2 / denom;
            if (newT < 0f) newT = 0f;
            else if (newT > 1f) newT = 1f;
            return newT;
        }
    }
}

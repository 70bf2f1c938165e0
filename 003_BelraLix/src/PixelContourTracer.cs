using System;

namespace BelraLix
{
    /// <summary>
    /// Turns a raster bitmap back into an outline: the contours are the boundary of the filled
    /// pixels, traced corner to corner on a lattice of (width + 1) by (rows + 1) vertices.
    /// Every segment comes out a straight line, written as a quadratic whose control point is
    /// the chord's midpoint, typed 2.
    ///
    /// Returns the curve count, or a negative value: -2 when the curve budget is spent, -3 when
    /// the contour budget is. Every output buffer is the caller's.
    /// </summary>
    internal static class PixelContourTracer
    {
        /// <param name="pixelMode">1 reads one bit per pixel; any other mode reads a byte per pixel.</param>
        /// <param name="unitsPerPixel">Outline units per lattice step.</param>
        /// <param name="originX">Outline x of the lattice's first column.</param>
        /// <param name="originY">Outline y of the lattice's first row.</param>
        /// <param name="curves">Output, 8 floats per segment: x0, y0, ctrlX, ctrlY, x1, y1, 0, 0. Its capacity is maxCurves * 8.</param>
        /// <param name="types">Output, one curve type per segment.</param>
        /// <param name="maxCurves">Both curve output arrays' capacity, in segments.</param>
        /// <param name="contours">Output, the index of each contour's last segment.</param>
        /// <param name="contourCount">Output, the number of contours written.</param>
        /// <param name="maxContours">The capacity of <paramref name="contours"/>.</param>
        public static unsafe int Trace(byte* bits, int width, int rows, int pitch, int pixelMode,
            float unitsPerPixel, float originX, float originY,
            float* curves, int* types, int maxCurves, int* contours, int* contourCount, int maxContours)
        {
            *contourCount = 0;
            // An empty or missing bitmap yields 0 curves and 0 contours.
            if (bits == null || width <= 0 || rows <= 0)
            {
                return 0;
            }

            // Vertex (x, y) is index y * stride + x. Example: width 3 and 2 rows give stride 4 and
            // 12 vertices.
            int stride = width + 1;
            int vertexCount = stride * (rows + 1);

            // Each boundary edge between a filled cell and an empty one is stored at its start
            // vertex. A vertex where two cells touch only at a corner starts two edges, so each
            // vertex carries a first and a second edge, -1 for none.
            int[] first = new int[vertexCount];
            int[] second = new int[vertexCount];
            Array.Fill(first, -1);
            Array.Fill(second, -1);
            // Each cell contributes at most four edges.
            int[] edgeEnd = new int[width * rows * 4];
            bool[] used = new bool[edgeEnd.Length];
            int edgeCount = 0;

            for (int y = 0; y < rows; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    if (Inside(bits, width, rows, pitch, pixelMode, x, y))
                    {
                        // With y up, a cell's edges run right, up, left, down, so the filled side
                        // is always on the left. Edges are only made against empty neighbours, so
                        // shared sides never appear.
                        if (!Inside(bits, width, rows, pitch, pixelMode, x, y - 1))
                        {
                            AddEdge(first, second, edgeEnd, ref edgeCount, y * stride + x, y * stride + x + 1);
                        }
                        if (!Inside(bits, width, rows, pitch, pixelMode, x + 1, y))
                        {
                            AddEdge(first, second, edgeEnd, ref edgeCount, y * stride + x + 1, (y + 1) * stride + x + 1);
                        }
                        if (!Inside(bits, width, rows, pitch, pixelMode, x, y + 1))
                        {
                            AddEdge(first, second, edgeEnd, ref edgeCount, (y + 1) * stride + x + 1, (y + 1) * stride + x);
                        }
                        if (!Inside(bits, width, rows, pitch, pixelMode, x - 1, y))
                        {
                            AddEdge(first, second, edgeEnd, ref edgeCount, (y + 1) * stride + x, y * stride + x);
                        }
                    }
                }
            }

            int curveCount = 0;

            // Every unused edge leaving a vertex starts a contour, followed until it returns to
            // that vertex; a line is emitted wherever the walk changes direction.
            int startVertex = 0;
            int current;
            // Scanning vertices in index order starts each contour at its lowest, leftmost vertex.
            // That vertex is always a corner, so the closing line never continues the first one.
            while (startVertex < vertexCount)
            {
                while ((current = TakeEdge(first, second, edgeEnd, used, startVertex, 0, 0, stride)) >= 0)
                {
                    int start = startVertex;
                    int end = startVertex;
                    int inDx = 0;
                    int inDy = 0;
                    while (true)
                    {
                        int to = edgeEnd[current];
                        int dx = to % stride - end % stride;
                        int dy = to / stride - end / stride;
                        // Collinear lattice edges merge into one line; end != start skips the
                        // contour's first edge.
                        if (end != start && (dx != inDx || dy != inDy))
                        {
                            if (curveCount >= maxCurves)
                            {
                                return -2;
                            }
                            EmitLine(curves, types, curveCount++, start, end, stride, unitsPerPixel, originX, originY);
                            start = end;
                        }
                        inDx = dx;
                        inDy = dy;
                        end = to;
                        if (end == startVertex)
                        {
                            break;
                        }
                        current = TakeEdge(first, second, edgeEnd, used, end, dx, dy, stride);
                    }
                    if (curveCount >= maxCurves)
                    {
                        return -2;
                    }
                    EmitLine(curves, types, curveCount++, start, end, stride, unitsPerPixel, originX, originY);

                    // On -2 or -3 the outputs keep what was written so far.
                    if (*contourCount >= maxContours)
                    {
                        return -3;
                    }
                    // The contour records the index of its last segment.
                    contours[(*contourCount)++] = curveCount - 1;
                }
                startVertex++;
            }
            return curveCount;
        }

        private static unsafe bool Inside(byte* bits, int width, int rows, int pitch, int pixelMode, int x, int y)
        {
            if ((uint)x >= (uint)width || (uint)y >= (uint)rows)
            {
                return false;
            }
            // Bitmap rows run top-down while y here runs bottom-up.
            byte* row = bits + (rows - 1 - y) * pitch;
            return pixelMode == 1 ? (row[x >> 3] & (0x80 >> (x & 7))) != 0 : row[x] >= 128;
        }

        /// <summary>
        /// At most two edges leave a vertex, which happens where two filled cells touch only at a
        /// corner.
        /// </summary>
        private static void AddEdge(int[] first, int[] second, int[] edgeEnd, ref int edgeCount, int from, int to)
        {
            int index = edgeCount++;
            edgeEnd[index] = to;
            if (first[from] < 0)
            {
                first[from] = index;
            }
            else
            {
                second[from] = index;
            }
        }

        // Where both exits of a vertex are still free, takes the first one only if it turns from
        // the arrival direction (inDx, inDy) to (-inDy, inDx), otherwise the second.
        private static int TakeEdge(int[] first, int[] second, int[] edgeEnd, bool[] used, int vertex, int inDx, int inDy, int stride)
        {
            int a = first[vertex];
            int b = second[vertex];
            bool freeA = a >= 0 && !used[a];
            bool freeB = b >= 0 && !used[b];
            if (!freeA && !freeB)
            {
                return -1;
            }

            int choice;
            if (freeA && freeB)
            {
                int dxA = edgeEnd[a] % stride - vertex % stride;
                int dyA = edgeEnd[a] / stride - vertex / stride;
                // (-inDy, inDx) is a left turn: arriving along (1, 0) prefers (0, 1). With the (0,
                // 0) used at a contour's start, the second edge is always taken.
                choice = dxA == -inDy && dyA == inDx ? a : b;
            }
            else
            {
                choice = freeA ? a : b;
            }
            used[choice] = true;
            return choice;
        }

        private static unsafe void EmitLine(float* curves, int* types, int index, int from, int to, int stride,
            float unitsPerPixel, float originX, float originY)
        {
            // Example: stride 4, vertex 9 is column 1, row 2, so x0 = originX + unitsPerPixel.
            float x0 = originX + (from % stride) * unitsPerPixel;
            float y0 = originY + (from / stride) * unitsPerPixel;
            float x1 = originX + (to % stride) * unitsPerPixel;
            float y1 = originY + (to / stride) * unitsPerPixel;
            float* curve = curves + index * 8;
            curve[0] = x0;
            curve[1] = y0;
            curve[2] = (x0 + x1) * 0.5f;
            curve[3] = (y0 + y1) * 0.5f;
            curve[4] = x1;
            curve[5] = y1;
            curve[6] = 0f;
            curve[7] = 0f;
            types[index] = 2;
        }
    }
}

/*
 * Clips a four-vertex quad between a left and a right line, each written as x = at + slope * y.
 * QuadClip holds the lines in position space. InUvOf maps each line into the quad's UV space by
 * finding where it crosses the edges from vertex 0 to 3 and from vertex 1 to 2. FieldClip.ApplyTo
 * then slides vertices along those same edges onto the UV lines, moving position and UV together.
 * An infinite at marks a side that is left open.
 */
using System;
using UnityEngine;

namespace BelraLix
{
    internal readonly struct ClipLine
    {
        public readonly float at;
        public readonly float slope;

        public ClipLine(float at, float slope)
        {
            this.at = at;
            this.slope = slope;
        }

        public bool Bounds => !float.IsInfinity(at);

        public float At(float across) => at + slope * across;

        public static ClipLine Upright(float x) => new(x, 0f);

        public static ClipLine OpenLeft => new(float.NegativeInfinity, 0f);

        public static ClipLine OpenRight => new(float.PositiveInfinity, 0f);

        /// <summary>
        /// The line passes through (x, y). With normalX 2, normalY 4, x 10 and y 4, the slope is
        /// -2 and at is 18. A zero normalY gives an upright line at x.
        /// </summary>
        public static ClipLine Across(float x, float y, float normalX, float normalY)
        {
            float slope = normalX == 0f ? 0f : -normalY / normalX;
            return new ClipLine(x - slope * y, slope);
        }
    }

    internal readonly struct QuadClip
    {
        /// <summary>
        /// This flag is false only in default, so None is unbounded even though a default ClipLine
        /// has a finite at of 0.
        /// </summary>
        private readonly bool bounds;
        public readonly ClipLine left;
        public readonly ClipLine right;

        public QuadClip(ClipLine left, ClipLine right)
        {
            this.left = left;
            this.right = right;
            bounds = true;
        }

        public bool Bounds => bounds;

        public static QuadClip None => default;

        public static QuadClip Until(ClipLine value) => new(ClipLine.OpenLeft, value);

        public static QuadClip From(ClipLine value) => new(value, ClipLine.OpenRight);

        /// <summary>
        /// If a side's line is open, or no crossing is found for it, that side becomes open in the
        /// result; the other side is still clipped.
        /// </summary>
        public FieldClip InUvOf(Span<Vector3> verts, Span<Vector4> uvs, int baseIdx)
        {
            if (!bounds)
                return FieldClip.None;
            return new FieldClip(
                left.Bounds && TryInUv(verts, uvs, baseIdx, in left, out ClipLine lineLeft) ? lineLeft : ClipLine.OpenLeft,
                right.Bounds && TryInUv(verts, uvs, baseIdx, in right, out ClipLine lineRight) ? lineRight : ClipLine.OpenRight);
        }

        /// <summary>
        /// Builds the UV line through the two UV crossings, with slope as change in u per change in
        /// v. If both crossings share a v, the slope is 0 through the first crossing.
        /// </summary>
        private static bool TryInUv(Span<Vector3> verts, Span<Vector4> uvs, int baseIdx, in ClipLine line, out ClipLine result)
        {
            result = default;
            if (!TryCross(verts, uvs, baseIdx, baseIdx + 3, in line, out Vector2 left) ||
                !TryCross(verts, uvs, baseIdx + 1, baseIdx + 2, in line, out Vector2 right))
                return false;
            float rise = right.y - left.y;
            float slope = rise == 0f ? 0f : (right.x - left.x) / rise;
            result = new ClipLine(left.x - slope * left.y, slope);
            return true;
        }

        /// <summary>
        /// Solves from + t * (to - from) against the line, giving t = (At(from.y) - from.x) / (dx -
        /// slope * dy), and rejects edges nearly parallel to the line. t is not limited to 0..1, so
        /// a crossing beyond the edge is extrapolated. For an edge (0,0) to (10,0) and Upright(4),
        /// t is 0.4, so UVs (0,0) to (1,0) give u = 0.4.
        /// </summary>
        private static bool TryCross(Span<Vector3> verts, Span<Vector4> uvs, int from, int to, in ClipLine line, out Vector2 crossing)
        {
            crossing = default;
            float dx = verts[to].x - verts[from].x;
            float dy = verts[to].y - verts[from].y;
            float run = dx - line.slope * dy;
            if (MathF.Abs(run) <= 1e-6f * (MathF.Abs(dx) + MathF.Abs(dy)))
                return false;
            float t = (line.At(verts[from].y) - verts[from].x) / run;
            crossing = new Vector2(
                uvs[from].x + (uvs[to].x - uvs[from].x) * t,
                uvs[from].y + (uvs[to].y - uvs[from].y) * t);
            return true;
        }
    }

    internal readonly struct FieldClip
    {
        private readonly bool bounds;
        public readonly ClipLine left;
        public readonly ClipLine right;

        public FieldClip(ClipLine left, ClipLine right)
        {
            this.left = left;
            this.right = right;
            bounds = left.Bounds || right.Bounds;
        }

        public bool Bounds => bounds;

        public static FieldClip None => default;

        public void ApplyTo(Span<Vector3> verts, Span<Vector4> uvs, int baseIdx)
        {
            if (!bounds)
                return;
            // Each edge keeps its position delta in x,y and its UV delta in z,w, taken before any
            // vertex moves.
            var row0 = new Vector4(
                verts[baseIdx + 3].x - verts[baseIdx].x,
                verts[baseIdx + 3].y - verts[baseIdx].y,
                uvs[baseIdx + 3].x - uvs[baseIdx].x,
                uvs[baseIdx + 3].y - uvs[baseIdx].y);
            var row1 = new Vector4(
                verts[baseIdx + 2].x - verts[baseIdx + 1].x,
                verts[baseIdx + 2].y - verts[baseIdx + 1].y,
                uvs[baseIdx + 2].x - uvs[baseIdx + 1].x,
                uvs[baseIdx + 2].y - uvs[baseIdx + 1].y);
            // The left line moves vertices 0 and 1, and the right line moves 2 and 3.
            Trim(verts, uvs, baseIdx, in left, in row0);
            Trim(verts, uvs, baseIdx + 1, in left, in row1);
            Trim(verts, uvs, baseIdx + 2, in right, in row1);
            Trim(verts, uvs, baseIdx + 3, in right, in row0);
        }

        /// <summary>
        /// This is the TryCross solve in UV space, with position and UV both moved by t * edge. For
        /// UV (0,0), an edge with UV delta (1,0) and position delta (10,0), and the line u = 0.4, t
        /// is 0.4 and x moves by 4. A t of 0 means the vertex is already on the line.
        /// </summary>
        private static void Trim(Span<Vector3> verts, Span<Vector4> uvs, int idx, in ClipLine line, in Vector4 edge)
        {
            if (!line.Bounds)
                return;
            float run = edge.z - line.slope * edge.w;
            if (MathF.Abs(run) <= 1e-6f * (MathF.Abs(edge.z) + MathF.Abs(edge.w)))
                return;
            float t = (line.At(uvs[idx].y) - uvs[idx].x) / run;
            if (t == 0f)
                return;
            verts[idx].x += edge.x * t;
            verts[idx].y += edge.y * t;
            uvs[idx].x += edge.z * t;
            uvs[idx].y += edge.w * t;
        }
    }
}

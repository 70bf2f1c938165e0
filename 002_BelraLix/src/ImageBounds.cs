using UnityEngine;

namespace BelraLix {
    /// <summary>
    /// Rectangle algebra for image bounds. Union and Expand treat a zero-area
    /// rectangle as empty, whatever its position.
    /// </summary>
    public static class ImageBounds {
        public static Rect Union(Rect a, Rect b) {
            // An empty operand yields the other one, so a union seeded with Rect.zero does not
            // stretch to the origin.
            if (a.width <= 0.0f || a.height <= 0.0f) return b;
            if (b.width <= 0.0f || b.height <= 0.0f) return a;
            Vector2 min = Vector2.Min(a.min, b.min);
            return new Rect(min, Vector2.Max(a.max, b.max) - min);
        }

        public static Rect Intersect(Rect a, Rect b) {
            Vector2 min = Vector2.Max(a.min, b.min);
            // Disjoint inputs clamp to zero size rather than a negative one. (0,0,2,2) with
            // (3,0,2,2) gives (3,0,0,2), which Union and Expand treat as empty.
            return new Rect(min, Vector2.Max(Vector2.zero, Vector2.Min(a.max, b.max) - min));
        }

        /// <summary>
        /// Outset by a per-axis extent on every side. Callers keep the extent
        /// non-negative; an empty rectangle stays empty rather than growing.
        /// </summary>
        public static Rect Expand(Rect rect, Vector2 extent) {
            if (rect.width <= 0.0f || rect.height <= 0.0f) return Rect.zero;
            return new Rect(rect.min - extent, rect.size + extent * 2.0f);
        }

        public static Rect Translate(Rect rect, Vector2 offset) => new Rect(rect.position + offset, rect.size);

        /// <summary>
        /// The bounding box of a rectangle's corners under an affine transform.
        /// </summary>
        public static Rect Transform(in Matrix4x4 matrix, Rect rect) {
            // All four corners are needed, because under rotation any corner can set the minimum
            // or maximum.
            Vector2 a = matrix.MultiplyPoint3x4(new Vector3(rect.xMin, rect.yMin));
            Vector2 b = matrix.MultiplyPoint3x4(new Vector3(rect.xMin, rect.yMax));
            Vector2 c = matrix.MultiplyPoint3x4(new Vector3(rect.xMax, rect.yMin));
            Vector2 d = matrix.MultiplyPoint3x4(new Vector3(rect.xMax, rect.yMax));
            Vector2 min = Vector2.Min(Vector2.Min(a, b), Vector2.Min(c, d));
            Vector2 max = Vector2.Max(Vector2.Max(a, b), Vector2.Max(c, d));
            return new Rect(min, max - min);
        }

        /// <summary>
        /// The planar part of an affine matrix: the rotation, scale and
        /// translation of the x/y plane, with the z row and column reset to
        /// identity.
        /// </summary>
        internal static Matrix4x4 PlaneTransform(in Matrix4x4 matrix) {
            Matrix4x4 planar = Matrix4x4.identity;
            // m02 and m12 stay zero, so the input's z never moves x/y. The identity z row keeps
            // the matrix invertible whenever its 2x2 part is, even if the source flattens z.
            planar.m00 = matrix.m00;
            planar.m01 = matrix.m01;
            planar.m03 = matrix.m03;
            planar.m10 = matrix.m10;
            planar.m11 = matrix.m11;
            planar.m13 = matrix.m13;
            return planar;
        }
    }
}

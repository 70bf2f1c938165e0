using UnityEngine;

namespace BelraLix
{
    // Closed-form point mappings for the shape modifiers: Noise, Warp, FreeDistort, Twist, Skew,
    // Pucker & Bloat and Repeat, plus the scalar Ridge profile. All of them are allocation-free and work
    // on plain values.
    internal static class ShapeModifierField
    {
        // Maps q through the modifier of the given kind. `box` is the region's centre (xy) and
        // half-extents (zw); `anchor` is the origin used by Repeat.
        public static Vector2 ModifyPoint(ShapeModifierKind kind, Vector2 q, in ShapeModifierParams parameters, Vector4 box, Vector2 anchor)
        {
            var a = parameters.a;
            var b = parameters.b;
            var center = new Vector2(box.x, box.y);
            // Flooring the half-extents keeps every divide-by-halfSize finite for a degenerate
            // box.
            var halfSize = new Vector2(Mathf.Max(box.z, 1e-4f), Mathf.Max(box.w, 1e-4f));

            switch (kind)
            {
                case ShapeModifierKind.Noise:
                    {
                        // Hashed value noise at frequency a.y and offset a.zw, displacing q by up to a.x.
                        var noise = Noise(q * a.y + new Vector2(a.z, a.w), b.x);
                        // Maps each noise component from [0, 1) to [-1, 1), so each axis moves by
                        // less than |a.x|.
                        return q + (noise * 2f - Vector2.one) * a.x;
                    }

                case ShapeModifierKind.Warp:
                    {
                        // b.x > 0.5 swaps the axes, so the profile bends along the other direction.
                        var flipWarp = b.x > 0.5f;
                        var nWarp = (q - center) / halfSize;
                        // Tapers the two axes against each other, with the divisor floored at 0.05
                        // so it never reaches zero or flips sign. y is divided using the
                        // already-tapered x, so these two lines cannot be swapped without changing
                        // the result. Example: a.w = 1 at n.y = 1 divides x by 1.5.
                        nWarp.x /= Mathf.Max(1f + 0.5f * a.w * nWarp.y, 0.05f);
                        nWarp.y /= Mathf.Max(1f + 0.5f * a.z * nWarp.x, 0.05f);
                        // Swapping both the point and the half-extents before the style, then
                        // swapping the result back, exchanges the roles of x and y inside
                        // WarpStyle.
                        nWarp = flipWarp ? Swap(WarpStyle(a.x, a.y, Swap(nWarp), Swap(halfSize))) : WarpStyle(a.x, a.y, nWarp, halfSize);
                        return center + Vector2.Scale(nWarp, halfSize);
                    }

                case ShapeModifierKind.Twist:
                    {
                        // Rotates about the region centre by an angle that decays with normalised distance
                        // (the region corner is radius 1); the centre is a fixed point.
                        var offsetWorld = q - center;
                        // Clamping to 1 gives theta = 0 for points at or beyond the corner radius,
                        // so they are not moved. Example: a.x = π rotates the centre by -π and a
                        // point halfway out by -π / 4.
                        var cNorm = Mathf.Clamp01(offsetWorld.magnitude / halfSize.magnitude);
                        var theta = -a.x * (1f - cNorm) * (1f - cNorm);
                        return center + Turn(offsetWorld, Mathf.Cos(theta), Mathf.Sin(theta));
                    }

                case ShapeModifierKind.PuckerBloat:
                    {
                        // A power of the local magnitude about the region centre (the magnitude is floored
                        // at 1e-5), applied in the region's normalised frame.
                        var localPb = (q - center) / halfSize;
                        // The unit circle is fixed, and a.x = 1 is the identity. Example: with a.x
                        // = 2, magnitude 0.5 becomes 0.25. The floor keeps Pow finite for negative
                        // exponents at the centre.
                        var scaledPb = localPb * Mathf.Pow(Mathf.Max(localPb.magnitude, 1e-5f), a.x - 1f);
                        return center + Vector2.Scale(scaledPb, halfSize);
                    }

                case ShapeModifierKind.FreeDistort:
                    {
                        // a and b perturb the four corners of the region; the point is mapped through the
                        // inverse bilinear map of the distorted quad.
                        var localFd = (q - center) / halfSize;
                        var uv = InverseBilinear(localFd,
                            new Vector2(-1f + a.x, -1f + a.y), new Vector2(1f + a.z, -1f + a.w),
                            new Vector2(1f + b.x, 1f + b.y), new Vector2(-1f + b.z, 1f + b.w));
                        return center + Vector2.Scale(uv * 2f - Vector2.one, halfSize);
                    }

                case ShapeModifierKind.Skew:
                    {
                        // Shear through the region centre, divided by 1 - a.x * a.y (kept away from zero).
                        var offsetSk = q - center;
                        var denom = 1f - a.x * a.y;
                        // The expression is the inverse of the matrix [[1, a.x], [a.y, 1]]. Any
                        // |denom| below 1e-3 is replaced by 1e-3.
                        if (Mathf.Abs(denom) < 1e-3f) denom = 1e-3f;
                        return center + new Vector2(
                            offsetSk.x - a.x * offsetSk.y,
                            offsetSk.y - a.y * offsetSk.x) / denom;
                    }

                case ShapeModifierKind.Repeat:
                    {
                        return Repeat(q, a, b, anchor);
                    }

                default:
                    // Unrecognised kinds pass q through unchanged.
                    return q;
            }
        }

        // Scalar Ridge: a wave along the shape. `a.x` amplitude, `a.y` periods along the shape,
        // `a.z` 0 = triangle / 1 = cosine, `a.w` phase offset. Returns 0 for a negative `along` or a
        // non-positive `total`.
        public static float Ridge(in ShapeModifierParams parameters, float along, float total)
        {
            if (along < 0f || total <= 0f) return 0f;
            var a = parameters.a;
            // Example: a.y = 3 at the midpoint with a.w = 0 gives u = 1.5.
            var u = along / Mathf.Max(total, 1e-4f) * a.y + a.w;
            var wave = a.z > 0.5f
                ? Mathf.Cos(6.2831853f * u)
                : 1f - 4f * Mathf.Abs(Frac(u + 0.5f) - 0.5f);
            return a.x * wave;
        }

        public static Vector2 Turn(Vector2 v, float cos, float sin) => new Vector2(cos * v.x - sin * v.y, sin * v.x + cos * v.y);

        static Vector2 Repeat(Vector2 q, Vector4 a, Vector4 b, Vector2 anchor)
        {
            var repeatDirection = new Vector2(b.x, b.y);

            if (a.x < 0.5f)
            {
                // Linear repeat along b.xy, up to a.y copies counted from the anchor.
                var index = Vector2.Dot(q - anchor, repeatDirection) / Mathf.Max(Vector2.Dot(repeatDirection, repeatDirection), 1e-6f);
                // Points before the anchor use copy 0. With a.y ≤ 1, q is never moved.
                var clampedIndex = Mathf.Clamp(Mathf.Round(index), 0f, Mathf.Max(a.y - 1f, 0f));
                return q - clampedIndex * repeatDirection;
            }
            if (a.x < 1.5f)
            {
                // Grid repeat with cell size b.xy, a.y by a.z copies counted from the anchor.
                var fraction = new Vector2(
                    Mathf.Abs(repeatDirection.x) > 1e-4f ? Mathf.Round((q.x - anchor.x) / repeatDirection.x) : 0f,
                    Mathf.Abs(repeatDirection.y) > 1e-4f ? Mathf.Round((q.y - anchor.y) / repeatDirection.y) : 0f);
                fraction.x = Mathf.Clamp(fraction.x, 0f, Mathf.Max(a.y - 1f, 0f));
                fraction.y = Mathf.Clamp(fraction.y, 0f, Mathf.Max(a.z - 1f, 0f));
                return q - Vector2.Scale(fraction, repeatDirection);
            }

            // Radial repeat with a.y sectors.
            var sectorSize = 2f * Mathf.PI / Mathf.Max(a.y, 1f);
            // Angles are measured about the origin, with the anchor's angle as the reference.
            // Example: a.y = 4 gives sectors of π / 2, so a 100° difference rotates q by -90°.
            var theta = -Mathf.Round((Mathf.Atan2(q.y, q.x + 1e-6f) - Mathf.Atan2(anchor.y, anchor.x + 1e-6f)) / sectorSize) * sectorSize;
            return Turn(q, Mathf.Cos(theta), Mathf.Sin(theta));
        }

        // Warp profiles selected by style; n is normalised to the region and `box` holds its half-extents.
        static Vector2 WarpStyle(float style, float bend, Vector2 n, Vector2 box)
        {
            // narrowEdge is bend at n.x = 0 and zero for |n.x| ≥ 1. nudge is 0 at the centre and
            // 0.5 * bend at n.x = ±1. After squaring, cPoly and tPoly are 1 at 0 and 0.25 at ±1.
            var narrowEdge = bend * Mathf.Clamp01(1f - n.x * n.x);
            var nudge = 0.5f * bend * n.x * n.x;
            var cPoly = Mathf.Clamp01(1f - 0.5f * n.x * n.x);
            var tPoly = Mathf.Clamp01(1f - 0.5f * n.y * n.y);
            cPoly *= cPoly;
            tPoly *= tPoly;
            var p = n;

            if (style < 0.5f)
            {
                // Example: bend = 1 gives theta = π / 2 and radius 2 / π ≈ 0.64.
                var theta = bend * (0.5f * Mathf.PI);
                // Arc: bends the region around a circle of radius 1 / |theta|, with the edge spacing
                // box.y / box.x.
                if (Mathf.Abs(theta) > 1e-4f)
                {
                    var sign = theta > 0f ? 1f : -1f;
                    var radius = 1f / Mathf.Abs(theta);
                    var edgeSpacing = box.y / Mathf.Max(box.x, 1e-4f);
                    var offset = new Vector2(n.x + 1e-6f, n.y * edgeSpacing * sign + radius);
                    var angle = Mathf.Atan2(offset.x, offset.y);
                    p = new Vector2(angle * radius, (offset.magnitude - radius) * sign / Mathf.Max(edgeSpacing, 1e-4f));
                }
            }
            else if (style < 1.5f) p.y = (n.y + 0.5f * narrowEdge) / Mathf.Max(1f + 0.5f * narrowEdge, 0.05f);
            else if (style < 2.5f) p.y = (n.y - 0.5f * narrowEdge) / Mathf.Max(1f + 0.5f * narrowEdge, 0.05f);
            else if (style < 3.5f) p.y = n.y - narrowEdge;
            else if (style < 4.5f) p.y = n.y / Mathf.Max(1f + narrowEdge, 0.05f);
            else if (style < 5.5f) p.y = (n.y - nudge) / Mathf.Max(1f - nudge, 0.05f);
            else if (style < 6.5f) p.y = (n.y + nudge) / Mathf.Max(1f - nudge, 0.05f);
            else if (style < 7.5f) p.y = n.y - bend * 0.5f * (n.x + 1f) * Mathf.Sin(Mathf.PI * (n.x + 1f)) * 0.75f;
            else if (style < 8.5f) p.y = n.y - 0.35f * bend * Mathf.Sin(1.5f * Mathf.PI * n.x);
            else if (style < 9.5f) p.y = n.y / Mathf.Max(1f + 0.5f * bend * Mathf.Cos(0.75f * Mathf.PI * (n.x + 1f)), 0.05f);
            else if (style < 10.5f) p.y = n.y - 0.5f * bend * Mathf.Sin(0.5f * Mathf.PI * n.x);
            else if (style < 11.5f)
            {
                // 0.70710678 is 1 / √2, so a region corner (|n| = √2) has distanceN = 1 and only
                // points inside that circle move.
                var distanceN = n.magnitude * 0.70710678f;
                if (distanceN < 1f) p = n * Mathf.Pow(Mathf.Max(distanceN, 1e-5f), Mathf.Clamp(bend, -0.95f, 4f));
            }
            else if (style < 12.5f)
            {
                p.x = n.x / Mathf.Max(1f + 0.5f * bend * tPoly, 0.05f);
                p.y = n.y / Mathf.Max(1f + 0.5f * bend * cPoly, 0.05f);
            }
            else if (style < 13.5f)
            {
                p.x = n.x / Mathf.Max(1f + 0.25f * bend * tPoly, 0.05f);
                p.y = n.y / Mathf.Max(1f - 0.5f * bend * cPoly, 0.05f);
            }
            else
            {
                // Twist about the centre in the region's own units; the angle grows as the distance shrinks.
                var twistScale = Mathf.Max(box.magnitude, 1e-4f);
                // The corner of the region is at radius 1 here, as in the Twist case.
                var tw = Vector2.Scale(n, box) / twistScale;
                var radius = Mathf.Clamp01(tw.magnitude);
                var angle = -bend * Mathf.PI * (1f - radius) * (1f - radius);
                tw = Turn(tw, Mathf.Cos(angle), Mathf.Sin(angle));
                // Converts back to the per-axis normalised frame.
                p = new Vector2(tw.x * twistScale / Mathf.Max(box.x, 1e-4f), tw.y * twistScale / Mathf.Max(box.y, 1e-4f));
            }

            return p;
        }

        // Inverts the bilinear map of the quad (c00, c10, c11, c01) over [0,1]^2: v is the root of a
        // quadratic (linear when its leading term vanishes), u follows from it. Of two roots the one closer
        // to the unit square wins; with no real root a far-away point is returned.
        static Vector2 InverseBilinear(Vector2 q, Vector2 c00, Vector2 c10, Vector2 c11, Vector2 c01)
        {
            var edgeU = c10 - c00;
            var edgeV = c01 - c00;
            var qm = c00 - c10 + c11 - c01;
            var off = q - c00;
            var aa = qm.x * edgeV.y - qm.y * edgeV.x;
            var bb = edgeU.x * edgeV.y - edgeU.y * edgeV.x + off.x * qm.y - off.y * qm.x;
            var cc = off.x * edgeU.y - off.y * edgeU.x;
            if (Mathf.Abs(aa) < 1e-5f)
            {
                var v = -cc / (Mathf.Abs(bb) < 1e-6f ? 1e-6f : bb);
                return new Vector2(SolveU(off, edgeU, edgeV, qm, v), v);
            }
            var disc = bb * bb - 4f * cc * aa;
            // The value 1000 lies far outside the unit square, so after the caller's uv * 2 - 1
            // step the point lands at center + 1999 * halfSize on each axis.
            if (disc < 0f) return new Vector2(1000f, 1000f);
            var s = Mathf.Sqrt(disc);
            var v1 = (-bb - s) * 0.5f / aa;
            var v2 = (-bb + s) * 0.5f / aa;
            var uv1 = new Vector2(SolveU(off, edgeU, edgeV, qm, v1), v1);
            var uv2 = new Vector2(SolveU(off, edgeU, edgeV, qm, v2), v2);
            // On a tie, v1 wins.
            var pick = Outside(uv1) <= Outside(uv2) ? uv1 : uv2;
            return pick;
        }

        // Linear solve for u from off = edgeU * u + edgeV * v + qm * u * v, using the row whose coefficient
        // uBig = edgeU + qm * v is larger in magnitude.
        static float SolveU(Vector2 off, Vector2 edgeU, Vector2 edgeV, Vector2 qm, float v)
        {
            var uBig = edgeU + qm * v;
            // The row with the larger coefficient is used to keep the divisor away from zero.
            var solveU = Mathf.Abs(uBig.x) > Mathf.Abs(uBig.y) ? (off.x - edgeV.x * v) / uBig.x : (off.y - edgeV.y * v) / uBig.y;
            return solveU;
        }

        static float Outside(Vector2 uv)
        {
            // Zero anywhere inside [0,1]^2, otherwise the squared distance to the square. Example:
            // (1.5, 0.5) gives 0.25.
            var excess = new Vector2(Mathf.Max(Mathf.Abs(uv.x - 0.5f) - 0.5f, 0f), Mathf.Max(Mathf.Abs(uv.y - 0.5f) - 0.5f, 0f));
            return excess.sqrMagnitude;
        }

        // Value noise from hashed lattice corners, blended with a smoothstep curve (jagged = 0) or
        // linearly (jagged = 1).
        static Vector2 Noise(Vector2 p, float jagged)
        {
            var cell = new Vector2(Mathf.Floor(p.x), Mathf.Floor(p.y));
            var f = p - cell;
            // Smoothstep has zero slope at the cell edges. LerpUnclamped extrapolates for jagged
            // values outside [0, 1].
            var smooth = new Vector2(f.x * f.x * (3f - 2f * f.x), f.y * f.y * (3f - 2f * f.y));
            f = Vector2.LerpUnclamped(smooth, f, jagged);
            // Each lattice corner's value depends only on its coordinates, so neighbouring cells
            // share values and the noise stays continuous.
            var v00 = Hash(cell);
            var v10 = Hash(cell + new Vector2(1, 0));
            var v01 = Hash(cell + new Vector2(0, 1));
            var v11 = Hash(cell + new Vector2(1, 1));
            return Vector2.LerpUnclamped(Vector2.LerpUnclamped(v00, v10, f.x), Vector2.LerpUnclamped(v01, v11, f.x), f.y);
        }

        // Two pseudo-random values in [0,1) per lattice cell, without any sine function.
        static Vector2 Hash(Vector2 p)
        {
            var hp = new Vector3(Frac(p.x * 0.1031f), Frac(p.y * 0.103f), Frac(p.x * 0.0973f));
            var d = Vector3.Dot(hp, new Vector3(hp.y + 33.33f, hp.z + 33.33f, hp.x + 33.33f));
            hp += new Vector3(d, d, d);
            return new Vector2(Frac((hp.x + hp.y) * hp.z), Frac((hp.x + hp.z) * hp.y));
        }

        /// <summary>
        /// The result is always in [0, 1), including for negative input: -0.25 gives 0.75.
        /// </summary>
        static float Frac(float x) => x - Mathf.Floor(x);
        static Vector2 Swap(Vector2 v) => new Vector2(v.y, v.x);
    }
}

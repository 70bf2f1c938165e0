using System;
using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// The analytic SDF catalogue: pure 2D distance fields for every shape kind.
    /// Conventions: p is centred in shape space, units are pixels, negative inside,
    /// 0 on the edge. b is the element's half size, r.x..w are per-corner radii
    /// (top-left, top-right, bottom-right, bottom-left).
    /// </summary>
    public static partial class ShapeField
    {
        // The largest number of members in a composite shape.
        internal const int MaxCompositeElements = 128;

        const float Sqrt3 = 1.7320508f;
        const float Pi = 3.1415925f;
        const float TwoPi = 6.2831855f;

        // Returned for an empty shape (a pie or arc without angle). Any value
        // comfortably beyond every effect's reach does.
        public const float Unreachable = 1e6f;

        // ----- Boundary travel: the position along the outline of the nearest
        // edge point, with the outline's total length in `total`.

        internal static float Along(ShapeKind kind, Vector2 p, Vector2 half, Vector4 prm, float aux, float style, out float total)
        {
            float r = Mathf.Min(half.x, half.y);
            // Carved corners take no inset. Rounded ones shrink the shape by aux, the amount the
            // rounding adds back.
            float edge = style > 0.5f ? 0f : aux;
            // Clamped so that an inset larger than the half size cannot go negative.
            Vector2 b2 = Max(half - new Vector2(edge, edge), 0f);
            // The angle from +y toward +x: 0 at the top, growing clockwise. Most travels start
            // there.
            float theta = Mathf.Atan2(p.x, p.y);

            switch (kind)
            {
                case ShapeKind.RoundedRect: return AlongRoundedRect(p, half, prm, out total);
                case ShapeKind.Circle:
                    total = TwoPi * r;
                    // With radius 10, the point (10, 0) sits at 10 × π/2 ≈ 15.71 of 62.83.
                    return r * Mod(theta, TwoPi);
                case ShapeKind.Ellipse: return AlongEllipse(p, half, out total);
                case ShapeKind.Capsule: return AlongCapsule(p, half, out total);
                case ShapeKind.Triangle:
                {
                    float s = Fit(b2, new Vector2(prm.x, prm.y));
                    Vector2 q = new Vector2(p.x, p.y + prm.z * s);
                    // Phase 0 puts a corner at theta 0, so travel starts at the apex.
                    return AlongNgon(q, Mathf.Atan2(q.x, q.y), 1.1547005f * s, 3f, 0f, 0f, edge, out total);
                }
                case ShapeKind.Pentagon:
                {
                    float w1 = Fit(b2, new Vector2(prm.x, prm.y)), s = w1 / 0.809017f;
                    Vector2 q = new Vector2(p.x, p.y + prm.z * w1);
                    return AlongNgon(q, Mathf.Atan2(q.x, q.y), s, 5f, 0f, 0f, edge, out total);
                }
                case ShapeKind.Hexagon:
                {
                    float s = Fit(b2, new Vector2(prm.x, prm.y)) / 0.8660254f;
                    // Phase and shift put the zero at the middle of the top side. shift takes back
                    // half a side and half a corner arc; half the step for six sides is 0.5235988.
                    return AlongNgon(p, theta, s, 6f, -0.5235988f, -(s * 0.5f + edge * 0.5235988f), edge, out total);
                }
                case ShapeKind.Octagon:
                {
                    float s = Mathf.Max(r - edge, 0f) / 0.9238795f;
                    // The same for eight sides: s × 0.38268343 is half a side, by the chord rule
                    // in AlongNgon.
                    return AlongNgon(p, theta, s, 8f, -0.3926991f, -(s * 0.38268343f + edge * 0.3926991f), edge, out total);
                }
                case ShapeKind.Star:
                {
                    float s = Fit(b2, new Vector2(prm.z, prm.w));
                    float a = Mathf.PI / prm.x, innerAngle = Mathf.PI / prm.y;
                    // Keeps the divisor at or above 1e-5.
                    float inner = s * Mathf.Sin(a) / Mathf.Max(Mathf.Sin(innerAngle), 1e-5f);
                    Vector2 q = new Vector2(p.x, p.y + (1f - prm.w) * s);
                    return AlongStar(q, Mathf.Atan2(q.x, q.y), s, s * Mathf.Cos(a) - inner * Mathf.Cos(innerAngle), prm.x, edge, out total);
                }
                case ShapeKind.Pie: return AlongPie(p, theta, r, prm.x, out total);
                case ShapeKind.Arc:
                {
                    float ra = r * (1f - prm.y * 0.5f), rb = r * prm.y * 0.5f;
                    return AlongArc(p, theta, ra, rb, prm.x, style, out total);
                }
                case ShapeKind.Ring:
                {
                    // Points beyond the band's middle radius follow the outer circle; the rest
                    // follow the inner one.
                    float rc = p.magnitude >= r * (1f - prm.x * 0.5f) ? r : r * (1f - prm.x);
                    total = TwoPi * rc;
                    return rc * Mod(theta, TwoPi);
                }
                case ShapeKind.CutDisk:
                {
                    // prm.x 0 cuts at -r, 0.5 at the centre and 1 at r.
                    float off = Mathf.Clamp((prm.x * 2f - 1f) * r, -r, r);
                    return AlongCutDisk(p, theta, r, off, out total);
                }
                case ShapeKind.Parallelogram:
                {
                    float hh = half.y;
                    float sw = Mathf.Clamp(hh * prm.x, -half.x, half.x);
                    float wi = Mathf.Max(half.x - Mathf.Abs(sw), 0f);
                    float raw = AlongQuad(p, new Vector2(sw - wi, hh), new Vector2(sw + wi, hh),
                        new Vector2(wi - sw, -hh), new Vector2(-sw - wi, -hh), out total);
                    // The quad starts at the top-left corner. Taking back wi, half the top side,
                    // puts the zero at its middle.
                    return Wrap(raw - wi, total);
                }
                case ShapeKind.Trapezoid:
                {
                    float hh = half.y;
                    float sk = Mathf.Min(2f * hh * Mathf.Abs(prm.x), half.x);
                    float rt = half.x - (prm.x < 0f ? sk : 0f), rb = half.x - (prm.x > 0f ? sk : 0f);
                    float raw = AlongQuad(p, new Vector2(-rb, hh), new Vector2(rb, hh),
                        new Vector2(rt, -hh), new Vector2(-rt, -hh), out total);
                    // This top side runs from -rb to rb, so taking back rb puts the zero at its
                    // middle.
                    return Wrap(raw - rb, total);
                }
                case ShapeKind.Rhombus:
                    return AlongQuad(p, new Vector2(0f, half.y), new Vector2(half.x, 0f),
                        new Vector2(0f, -half.y), new Vector2(-half.x, 0f), out total);
                case ShapeKind.Cross: return AlongCross(p, theta, new Vector2(r, r * prm.x), out total);
                default: // Heart
                {
                    float s = Fit(half, new Vector2(prm.x, prm.y));
                    float raw = AlongHeart(new Vector2(p.x, p.y + prm.z * s) / Mathf.Max(s, 1e-5f), out total);
                    // The unit heart's lengths scale linearly with s.
                    total *= s;
                    return raw * s;
                }
            }
        }

        // Combines a composite's running field d with the next member's di: op 0
        // union, 1 subtraction, 2 intersection, 3 exclusive or, above that a morph
        // between the two. `blend` is the smoothing width, `seam` picks a chamfer.
        internal static float Fold(float d, float di, float op, float blend, float morph, float seam)
        {
            // Seam divides by |k|. A blend under 1e-4 in size becomes 1e-4, which acts as a hard
            // edge.
            float k = Mathf.Abs(blend) < 1e-4f ? 1e-4f : blend;
            // The op thresholds sit halfway between whole numbers, so an op read back as a float
            // still selects its operation.
            if (op < 0.5f) return Seam(d, di, k, seam);
            // Op 1 is a smooth max(d, -di), which cuts the member out. Op 2 negates di as well and
            // gives max(d, di), the overlap.
            if (op < 2.5f) return -Seam(-d, op < 1.5f ? di : -di, k, seam);
            if (op < 3.5f)
            {
                // Exclusive or: the union, with the intersection cut out of it.
                float outset = Seam(d, di, k, seam), inset = -Seam(-d, -di, k, seam);
                return -Seam(-outset, inset, k, seam);
            }
            // morph 0 keeps d and 1 gives di; values in between blend linearly.
            return d + (di - d) * morph;
        }

        // Smooth minimum of a and b over the width k; a straight chamfer when
        // `chamfer` is set.
        static float Seam(float a, float b, float k, float chamfer)
        {
            // The chamfer needs a positive width; otherwise the polynomial blend runs.
            if (chamfer > 0.5f && k > 0f)
            {
                float t = Mathf.Min(a, b);
                return Mathf.Min(t, (a - k + b) * 0.70710677f);
            }
            // Once |b - a| reaches |k|, h is 0 or 1 and the result is the plain minimum. With a =
            // b = 0 and k = 2, h = 0.5 and the result is -0.5.
            float h = Mathf.Clamp01(0.5f + 0.5f * (b - a) / Mathf.Abs(k));
            return b + (a - b) * h - k * h * (1f - h);
        }

        // Into [0, total) for a positive total, 0 for a collapsed ring.
        static float Wrap(float a, float b) => b > 0f ? Mod(a, b) : 0f;

        // The four quad edges, walked a->b->c->d, with one cumulative distance.
        static float AlongQuad(Vector2 p, Vector2 a, Vector2 b, Vector2 c, Vector2 d, out float total)
        {
            float bestD2 = 1e30f, dAt = 0f, acc = 0f;
            Vector2 prev = a, cur;
            for (int i = 0; i < 4; i++)
            {
                cur = i == 0 ? b : i == 1 ? c : i == 2 ? d : a;
                Vector2 e = cur - prev;
                // The floor avoids dividing by zero on repeated corners.
                float len = Mathf.Max(e.magnitude, 1e-6f);
                float h = Mathf.Clamp01(Vector2.Dot(p - prev, e) / (len * len));
                Vector2 r = p - prev - e * h;
                float d2 = Vector2.Dot(r, r);
                // The strict less-than keeps the earlier edge on ties.
                if (d2 < bestD2) { bestD2 = d2; dAt = acc + h * len; }
                acc += len;
                prev = cur;
            }
            total = acc;
            return dAt;
        }

        // A regular polygon: nearest side's parameter, corners rounded by `round`
        // (the SDF's own corner radius).
        static float AlongNgon(Vector2 p, float theta, float radius, float count,
            float phase, float shift, float round, out float total)
        {
            float step = TwoPi / count;
            // The chord between neighbouring corners: radius 10 with six sides gives 2 · 10 ·
            // sin(30°) = 10.
            float side = 2f * radius * Mathf.Sin(step * 0.5f);
            // Each side's share of the outline is the straight side plus a corner arc of radius
            // round turning by one step.
            float span = side + round * step;
            // The side whose angular sector, counted from phase, holds theta.
            float index = Mathf.Floor(Mod(theta - phase, TwoPi) / step);
            float raw = phase + index * step;
            Vector2 a = radius * new Vector2(Mathf.Sin(raw), Mathf.Cos(raw));
            Vector2 b = radius * new Vector2(Mathf.Sin(raw + step), Mathf.Cos(raw + step)) - a;
            float len = Mathf.Max(b.magnitude, 1e-6f);
            Vector2 dir = b / len;
            float t = Mathf.Clamp01(Vector2.Dot(p - a, dir) / len);
            Vector2 r = p - (a + b * t);
            // The angle of p around the side's nearer end: negative before the start, positive
            // past the end, 0 beside the run. Only rounded corners use it.
            float corner = round > 0f
                ? Mathf.Atan2(Vector2.Dot(r, dir), Mathf.Abs(Vector2.Dot(r, new Vector2(dir.y, -dir.x))))
                : 0f;
            total = count * span;
            // Half a corner arc comes before each side. shift moves the zero, and Wrap brings the
            // sum into [0, total).
            return Wrap(index * span + round * (step * 0.5f + corner) + t * side + shift, total);
        }

        static float AlongStar(Vector2 p, float theta, float radius, float inner, float n,
            float round, out float total)
        {
            // Each step is half a point, from a tip to a notch or back, so n points take 2n steps.
            float step = Mathf.PI / n;
            float rot = Mathf.Floor(Mod(theta, TwoPi) / step);
            float raw = rot * step, raw2 = raw + step;
            // Even steps run outward-in, odd ones inward-out.
            bool fwd = Mod(rot, 2f) < 0.5f;
            Vector2 a = (fwd ? radius : inner) * new Vector2(Mathf.Sin(raw), Mathf.Cos(raw));
            Vector2 b = (fwd ? inner : radius) * new Vector2(Mathf.Sin(raw2), Mathf.Cos(raw2)) - a;
            float len = Mathf.Max(b.magnitude, 1e-6f);
            Vector2 dir = b / len;

            // The turning angles at the outer and at the inner points; a negative
            // one is a concave corner.
            float outerTurn = Mathf.PI - 2f * Mathf.Asin(Mathf.Clamp(inner * Mathf.Sin(step) / len, -1f, 1f));
            // The turns at one point's tip and notch add up to two steps.
            float innerTurn = 2f * step - outerTurn;
            float convex = Mathf.Min(Mathf.Min(outerTurn, innerTurn), 0f);
            float outerArc = Mathf.Max(outerTurn, 0f), innerArc = Mathf.Max(innerTurn, 0f);
            // rc is the stretch a side gives up beside the concave corner: round times the tangent
            // of half its turn. It is 0 when neither turn is negative.
            float rc = round * Mathf.Tan(-convex * 0.5f);
            // A convex corner adds an arc of round times its turn; a concave one adds none.
            float ri = round * outerArc;
            float ii = round * innerArc;
            float side = Mathf.Max(len - rc, 1e-6f);
            // The outline length of one whole point: both straight runs and one arc at each
            // corner.
            float pointLength = 2f * side + ri + ii;
            total = n * pointLength;

            // Positions along the outline: the start corner, the straight run and
            // the end corner of this step.
            float prev = Mathf.Floor(rot * 0.5f) * pointLength;
            float rise = fwd ? prev : prev + ri * 0.5f + side + ii * 0.5f;
            float flat = rise + (fwd ? ri : ii) * 0.5f;
            float fall = flat + side + (fwd ? ii : ri) * 0.5f;

            float h = Vector2.Dot(p - a, dir);
            Vector2 rel = p - (a + dir * Mathf.Clamp(h, 0f, len));
            // The angle of p around the nearer end, 0 beside the straight run.
            float corner = Mathf.Atan2(Vector2.Dot(rel, dir), Mathf.Max(Mathf.Abs(Vector2.Dot(rel, new Vector2(dir.y, -dir.x))), 1e-6f));
            float startTurn = fwd ? outerTurn : innerTurn;

            float s2;
            // Before the run, p travels the start corner's arc; a concave start corner adds
            // nothing.
            if (h < 0f) s2 = rise + (startTurn > 0f ? round : 0f) * corner;
            else if (h > len) s2 = fall + ((fwd ? innerTurn : outerTurn) > 0f ? round : 0f) * corner;
            else s2 = flat + Mathf.Clamp(h - (startTurn < 0f ? rc : 0f), 0f, side);
            return Wrap(s2, total);
        }

        // Travel over the rounded rectangle from the top centre, clockwise; corner
        // radii in top-left, top-right, bottom-right, bottom-left order.
        static float AlongRoundedRect(Vector2 p, Vector2 b, Vector4 r, out float total)
        {
            float half = Mathf.Min(b.x, b.y);
            // Each radius is capped by the shorter half side.
            r = new Vector4(Mathf.Min(r.x, half), Mathf.Min(r.y, half), Mathf.Min(r.z, half), Mathf.Min(r.w, half));
            float l0 = b.x - r.y;          // top flank, rightward
            float l1 = 2f * b.y - r.y - r.z; // right flank, downward
            float l2 = 2f * b.x - r.z - r.w; // bottom flank, leftward
            float l3 = 2f * b.y - r.w - r.x; // left flank, upward
            float l4 = b.x - r.x;          // top flank, rightward
            float t0 = l0;
            float t1 = t0 + HalfPi * r.y;
            float t2 = t1 + l1;
            float t3 = t2 + HalfPi * r.z;
            float t4 = t3 + l2;
            float t5 = t4 + HalfPi * r.w;
            float t6 = t5 + l3;
            float t7 = t6 + HalfPi * r.x;
            // Radii 10 on b = (50, 20): l0 = l4 = 40, each arc 15.708, l1 = l3 = 20, l2 = 80. The
            // total is 262.832: straight sides of 200 plus 2π × 10.
            total = t7 + l4;

            bool qx = p.x >= 0f, qy = p.y >= 0f;
            float radius = qx ? (qy ? r.y : r.z) : (qy ? r.x : r.w);
            Vector2 c = Abs(p) - (b - new Vector2(radius, radius));
            // Beyond both of the corner's centre lines, the nearest point lies on that corner's
            // arc.
            if (c.x > 0f && c.y > 0f)
            {
                // Inside a corner arc, measured from that corner's axis.
                float th = Mathf.Atan2(c.y, c.x);
                if (qx) return qy ? t0 + radius * (HalfPi - th) : t2 + radius * th;
                return qy ? t6 + radius * th : t4 + radius * (HalfPi - th);
            }
            // Nearer a vertical side than a horizontal one.
            if (c.x > c.y)
                return qx ? t1 + Mathf.Clamp(b.y - r.y - p.y, 0f, l1) : t5 + Mathf.Clamp(p.y + b.y - r.w, 0f, l3);
            return qy ? (qx ? Mathf.Clamp(p.x, 0f, l0) : t7 + Mathf.Clamp(p.x + b.x - r.x, 0f, l4))
                : t3 + Mathf.Clamp(b.x - r.z - p.x, 0f, l2);
        }

        const float HalfPi = 1.5707964f;

        /// <summary>
        /// Arc length of the ellipse (a sin t, b cos t) for t in [0, f], by
        /// Simpson's rule over four intervals.
        /// </summary>
        static float AlongEllipseQuarter(Vector2 ab, float f)
        {
            // Four Simpson intervals, weighted 1, 4, 2, 4, 1. f = 0 gives 0.
            float dt = f * 0.25f;
            float sum = 0f;
            for (int i = 0; i <= 4; i++)
            {
                float t = dt * i;
                float c = Mathf.Cos(t), s = Mathf.Sin(t);
                float w = i == 0 || i == 4 ? 1f : (i & 1) == 1 ? 4f : 2f;
                sum += w * Mathf.Sqrt((ab.x * ab.x) * (c * c) + (ab.y * ab.y) * (s * s));
            }
            return sum * dt / 3f;
        }

        static float AlongEllipse(Vector2 p, Vector2 ab, out float total)
        {
            float a = ab.x, b = ab.y;
            // Ramanujan's perimeter approximation.
            total = Mathf.PI * (3f * (a + b) - Mathf.Sqrt((3f * a + b) * (a + 3f * b)));
            float quarter = total * 0.25f;
            // Dividing by the axes turns the ellipse into a unit circle, so theta is the t of (a
            // sin t, b cos t). The 1e-5 floor guards zero axes.
            float theta = Mod(Mathf.Atan2(p.x / Mathf.Max(ab.x, 1e-5f), p.y / Mathf.Max(ab.y, 1e-5f)), TwoPi);
            float rot = Mathf.Floor(theta / HalfPi);
            float w = theta - rot * HalfPi;
            // AlongEllipseQuarter always integrates from t = 0. Odd quarters are mirror images, so
            // their length is a whole quarter less the mirrored remainder.
            return Mod(rot, 2f) > 0.5f
                ? (rot + 1f) * quarter - AlongEllipseQuarter(ab, HalfPi - w)
                : rot * quarter + AlongEllipseQuarter(ab, w);
        }

        static float AlongCapsule(Vector2 p, Vector2 b, out float total)
        {
            // Horizontal when b.x >= b.y, vertical otherwise.
            if (b.x >= b.y)
            {
                float r = b.y, h = b.x - b.y;
                // Two straight sides of 2h each plus two half circles. Travel starts at the top
                // centre and runs clockwise.
                total = 4f * h + TwoPi * r;
                if (Mathf.Abs(p.x) <= h)
                    return p.y >= 0f ? (p.x >= 0f ? p.x : total + p.x) : h + Mathf.PI * r + (h - p.x);
                float th = Mathf.Atan2(p.x - Sign(p.x) * h, p.y);
                // On the left end, th runs from 0 at the top to -π at the bottom, so π + th counts
                // up from the bottom.
                return p.x > 0f ? h + r * th : 3f * h + Mathf.PI * r + r * (Mathf.PI + th);
            }
            else
            {
                float r = b.x, h = b.y - b.x;
                total = 4f * h + TwoPi * r;
                if (Mathf.Abs(p.y) <= h)
                    return p.x >= 0f ? Mathf.PI * r * 0.5f + (h - p.y) : Mathf.PI * r * 1.5f + 3f * h + p.y;
                if (p.y > 0f) { float th = Mathf.Atan2(p.x, p.y - h); return th >= 0f ? r * th : total + r * th; }
                float th2 = Mathf.Atan2(p.x, p.y + h); if (th2 < 0f) th2 += TwoPi;
                return Mathf.PI * r * 0.5f + 2f * h + r * (th2 - HalfPi);
            }
        }

        static float AlongPie(Vector2 p, float theta, float radius, float ap, out float total)
        {
            // The arc 2r·ap plus two radii: radius 10 with ap = π/2 gives 10π + 20.
            total = 2f * radius * (ap + 1f);
            Vector2 sc = new Vector2(Mathf.Sin(ap), Mathf.Cos(ap));
            Vector2 q = new Vector2(Mathf.Abs(p.x), p.y);
            float side = Mathf.Clamp(Vector2.Dot(q, sc), 0f, radius);
            // p is on the arc when no farther from the circle than from the nearer side. The right
            // side then runs inward after the arc, and the left side outward.
            return Mathf.Abs(theta) <= ap && Mathf.Abs(p.magnitude - radius) <= (q - sc * side).magnitude
                ? (theta >= 0f ? radius * theta : total + radius * theta)
                : (theta > 0f ? radius * ap + (radius - side) : radius * ap + radius + side);
        }

        static float AlongArc(Vector2 p, float theta, float ra, float rb, float ap, float cap, out float total)
        {
            // Matches the field's extension past the angle for style 2.
            if (cap > 1.5f) ap = Mathf.Min(ap + rb / Mathf.Max(ra, 1e-5f), Mathf.PI);
            float o = ra + rb, i = Mathf.Max(ra - rb, 0f);
            // Flat ends cross the band straight (2 rb); round ends take a half circle (π rb).
            float end = cap > 0.5f ? 2f * rb : Mathf.PI * rb;
            total = 2f * ap * (o + i) + 2f * end;
            if (Mathf.Abs(theta) <= ap)
                return p.magnitude >= ra ? (theta >= 0f ? o * theta : total + o * theta) : o * ap + end + i * (ap - theta);
            Vector2 q = new Vector2(Mathf.Abs(p.x), p.y);
            Vector2 sc = new Vector2(Mathf.Sin(ap), Mathf.Cos(ap));
            float side;
            if (cap > 0.5f) side = Mathf.Clamp(o - Vector2.Dot(q, sc), 0f, 2f * rb);
            else { Vector2 e = q - sc * ra; side = rb * Mathf.Clamp(Mathf.Atan2(Vector2.Dot(e, new Vector2(sc.y, -sc.x)), Vector2.Dot(e, sc)), 0f, Mathf.PI); }
            return theta > 0f ? o * ap + side : total - o * ap - side;
        }

        static float AlongCutDisk(Vector2 p, float theta, float r, float h, out float total)
        {
            // Max keeps the root real when |h| reaches r.
            float chord = Mathf.Sqrt(Mathf.Max(r * r - h * h, 0f));
            float ap = Mathf.Atan2(chord, h);
            total = 2f * r * ap + 2f * chord;
            float d = Mathf.Abs(p.x) <= chord ? Mathf.Abs(p.y - h)
                : new Vector2(Mathf.Abs(p.x) - chord, p.y - h).magnitude;
            // Otherwise on the chord, travelled right to left after the arc's right end.
            return Mathf.Abs(theta) <= ap && Mathf.Abs(p.magnitude - r) <= d
                ? (theta >= 0f ? r * theta : total + r * theta)
                : r * ap + (chord - Mathf.Clamp(p.x, -chord, chord));
        }

        static float AlongCross(Vector2 p, float theta, Vector2 b, out float total)
        {
            total = 8f * b.x;
            // One of eight sectors, one per arm side; within it, the nearer of the
            // flank and the arm's end.
            float quad = Mathf.Floor(Mod(theta, TwoPi) / (Mathf.PI * 0.25f));
            Vector2 q = Abs(p);
            if (q.y > q.x) q = new Vector2(q.y, q.x);
            float dBot = Segment(q, new Vector2(b.y, b.y), new Vector2(b.x, b.y));
            float dCap = Segment(q, new Vector2(b.x, b.y), new Vector2(b.x, 0f));
            // l runs from the inner corner along the flank (b.x - b.y), then down the end to its
            // middle (b.y).
            float l = dBot <= dCap ? Mathf.Clamp(q.x - b.y, 0f, b.x - b.y)
                : b.x - b.y + Mathf.Clamp(b.y - q.y, 0f, b.y);
            // Even sectors run the mirrored way, so their l counts back.
            return quad * b.x + (Mod(quad, 2f) < 0.5f ? b.x - l : l);
        }

        static float AlongHeart(Vector2 p, out float total)
        {
            // The unit heart; total is its outline's length.
            total = 3.635655f;
            Vector2 q = new Vector2(Mathf.Abs(p.x), p.y);
            float arc;
            // The lobe is Heart's: centre (0.25, 0.75), radius 0.35355338, so arc length is radius
            // times angle.
            if (q.x + q.y > 1f)
                arc = 0.35355338f * Mathf.Clamp(2.3561945f - Mathf.Atan2(q.y - 0.75f, q.x - 0.25f), 0f, Mathf.PI);
            else
            {
                float l = Mathf.Clamp(Vector2.Dot(new Vector2(q.x - 0.5f, q.y - 0.5f), new Vector2(-0.70710677f, -0.70710677f)), 0f, 0.70710677f);
                Vector2 c = new Vector2(0.5f, 0.5f) - new Vector2(0.70710677f, 0.70710677f) * l;
                float tip = (q - new Vector2(0f, 1f)).magnitude, lobe = (q - c).magnitude;
                arc = tip < lobe ? 0f : 1.1107208f + l;
            }
            // The right half counts forward from the notch at (0, 1); the left half counts back
            // from total.
            return p.x < 0f ? total - arc : arc;
        }

        static float Segment(Vector2 p, Vector2 a, Vector2 b)
        {
            Vector2 e = p - a, g = b - a;
            float d2 = Vector2.Dot(g, g);
            // A zero-length segment gives the distance to a.
            float h = d2 > 0f ? Mathf.Clamp01(Vector2.Dot(e, g) / d2) : 0f;
            return (e - g * h).magnitude;
        }

        // Kinds whose field lives in an atlas rather than in this file.
        internal static bool IsStored(ShapeKind kind)
            => kind == ShapeKind.Polygon || kind == ShapeKind.Polyline
                || kind == ShapeKind.Composite || kind == ShapeKind.Field;

        // The atlas-backed kinds. prm.x is the vertex-atlas row, prm.y the chunk
        // count (for a composite, its member count); a polyline reads its
        // per-vertex width from a profile row in prm.w, and its `style` is its cap.
        // A composite keeps its reference box in prm.z, w and its members in the
        // vertex atlas, four texels each.
        static float EvaluateStored(ShapeKind kind, Vector2 p, Vector2 half, Vector4 prm, float aux, float style)
        {
            if (kind == ShapeKind.Field)
                return ShapeFieldAtlas.Instance.Distance(p, prm, aux);

            ReadOnlySpan<Color> row = ShapeVertexAtlas.Instance.ReadRow(Mathf.RoundToInt(prm.x));
            int count = Mathf.RoundToInt(prm.y);
            if (kind == ShapeKind.Composite) return Composite(p, half, prm, row, count);
            if (kind == ShapeKind.Polygon)
            {
                // Shrunk by the inset and grown back by it: rounded corners
                // within the same bounds.
                float e = style > 0.5f ? 0f : aux;
                return Polygon(p, Max(half - Vector2.one * e, 0f), row, count, prm.z > 0.5f) - e;
            }

            // A negative prm.w means no profile row.
            var prof = prm.w >= 0f ? ShapeVertexAtlas.Instance.ReadRow(Mathf.RoundToInt(prm.w)) : ReadOnlySpan<Color>.Empty;
            return Polyline(p, Max(half - Vector2.one * aux, 0f), row, count, prm.z, style, prof);
        }

        // The number of boundary segments, summed over a polygon's chunks.
        internal static int Edges(Vector4 prm)
        {
            ReadOnlySpan<Color> row = ShapeVertexAtlas.Instance.ReadRow(Mathf.RoundToInt(prm.x));
            int vertexCount = Mathf.RoundToInt(prm.y), edges = 0;
            for (int chunk = 0; chunk < vertexCount; chunk++)
                edges += Mathf.RoundToInt(row[1 + vertexCount + chunk].g);
            return edges;
        }

        static Vector2 Vertex(ReadOnlySpan<Color> row, int slot, Vector2 half)
        {
            // Two vertices per texel: even slots in r, g and odd ones in b, a, both scaled by the
            // half size. Slot 5 reads texel 2's b and a.
            Color c = row[slot >> 1];
            return (slot & 1) == 0 ? new Vector2(c.r * half.x, c.g * half.y) : new Vector2(c.b * half.x, c.a * half.y);
        }

        static float Polygon(Vector2 p, Vector2 half, ReadOnlySpan<Color> row, int chunks, bool evenOdd)
        {
            // With no chunks, d stays float.MaxValue and the result is a large positive value.
            float d = float.MaxValue;
            int winding = 0;
            for (int h = 0; h < chunks; h++)
            {
                Color head = row[1 + chunks + h];
                // head.r counts texels of two vertices each, so the first vertex slot is twice it.
                int start = 2 * Mathf.RoundToInt(head.r), count = Mathf.RoundToInt(head.g);
                Vector2 a = Vertex(row, start, half);
                // Segment k joins slots start + k - 1 and start + k. Nothing here joins the last
                // vertex back to the first.
                for (int k = 1; k <= count; k++)
                {
                    Vector2 b = Vertex(row, start + k, half);
                    Vector2 e = a - b, v = p - b;
                    float along = Mathf.Clamp01(Vector2.Dot(v, e) / Mathf.Max(e.sqrMagnitude, 1e-12f));
                    // Squared distances are compared here, with one square root at the end.
                    d = Mathf.Min(d, (v - e * along).sqrMagnitude);
                    // An edge crossing p's row counts -1 or +1 by its direction, but only when p
                    // lies on the matching side. The sum is the winding number.
                    bool up = p.y >= b.y, down = p.y < a.y, left = e.x * v.y > e.y * v.x;
                    if (up && down && left) winding--;
                    else if (!up && !down && !left) winding++;
                    a = b;
                }
            }
            // Even-odd treats odd counts as inside; otherwise any non-zero count is inside.
            bool inside = evenOdd ? (winding & 1) != 0 : winding != 0;
            return (inside ? -1f : 1f) * Mathf.Sqrt(d);
        }

        static float Polyline(Vector2 p, Vector2 half, ReadOnlySpan<Color> row, int chunks,
            float width, float cap, ReadOnlySpan<Color> profile)
        {
            // With no chunks, the field stays Unreachable.
            float d = Unreachable;
            for (int chunk = 0; chunk < chunks; chunk++)
            {
                Color head = row[1 + chunks + chunk];
                int start = 2 * Mathf.RoundToInt(head.r), count = Mathf.RoundToInt(head.g);
                int startCapSegment = Mathf.RoundToInt(head.b), endCapSegment = Mathf.RoundToInt(head.a);

                Vector2 a = Vertex(row, start, half);
                // raFull becomes the next segment's start width, so segments meeting at a vertex
                // share one width.
                float raFull = width * Width(profile, start); // the effective half width of this segment
                for (int k = 1; k <= count; k++)
                {
                    Vector2 b = Vertex(row, start + k, half);
                    float rbFull = width * Width(profile, start + k);
                    // Local frame: x across, y along, the segment running from 0 to len.
                    Vector2 d3 = b - a;
                    float len = Mathf.Max(d3.magnitude, 1e-6f);
                    Vector2 dir = d3 / len;
                    Vector2 rel = p - a;
                    Vector2 l = new Vector2(Vector2.Dot(rel, new Vector2(-dir.y, dir.x)), Vector2.Dot(rel, dir));

                    // A start cap goes only on the segment whose k equals head.b, an end cap only
                    // where k equals head.a. All others keep the uneven capsule's round ends.
                    bool first = k == startCapSegment, last = k == endCapSegment;
                    float segMin = UnevenCapsule(l, raFull, rbFull, len);
                    if (cap > 1.5f) // square: the full half width past the end
                    {
                        // Each cap is measured in its end's frame, with y pointing away from the
                        // segment.
                        if (first) segMin = Mathf.Min(segMin, SquareCap(new Vector2(l.x, -l.y), raFull));
                        if (last) segMin = Mathf.Min(segMin, SquareCap(new Vector2(l.x, l.y - len), rbFull));
                    }
                    if (cap > 0.5f && cap < 1.5f) // flat: cut off at the end point
                    {
                        // The max with the half-plane past the end trims the round end flat at the
                        // end point.
                        if (first) segMin = Mathf.Max(segMin, -l.y);
                        if (last) segMin = Mathf.Max(segMin, l.y - len);
                    }
                    d = Mathf.Min(d, segMin);
                    a = b;
                    raFull = rbFull;
                }
            }
            return d;
        }

        // A vertex's width factor from the profile row, four slots to a texel as ShapeOutline.Pack
        // lays widths out: slot 6 reads texel 1's b. Without a profile row every factor is 1.
        static float Width(ReadOnlySpan<Color> profile, int slot)
            => profile.IsEmpty ? 1f : profile[slot >> 2][slot & 3];

        // A square cap reaching `width` beyond a segment end (e.y > 0) and across
        // it; behind the end, the end's disk.
        static float SquareCap(Vector2 e, float width)
        {
            e.x = Mathf.Abs(e.x);
            // Behind the end, the cap coincides with the end's disk.
            if (e.y <= 0f) return e.magnitude - width;
            Vector2 c = e - new Vector2(width, width);
            // Past the end, a box field reaching width across and width beyond.
            return Vector2.Max(c, Vector2.zero).magnitude + Mathf.Min(Mathf.Max(c.x, c.y), 0f);
        }

        // A capsule along +y from radius r0 at 0 to radius r1 at `length`.
        static float UnevenCapsule(Vector2 p, float r0, float r1, float length)
        {
            p.x = Mathf.Abs(p.x);
            // r is the sine of the flank's slope. Clamping to ±0.999 keeps den positive when the
            // radii differ by the length or more.
            float r = Mathf.Clamp((r0 - r1) / Mathf.Max(length, 1e-6f), -0.999f, 0.999f);
            float den = Mathf.Sqrt(1f - r * r);
            float c = Vector2.Dot(p, new Vector2(-r, den));
            // c splits the plane by the flank's normals through the two centres: the start disk
            // before, the end disk past, the flank between.
            if (c < 0f) return p.magnitude - r0;
            if (c > den * length) return (p - new Vector2(0f, length)).magnitude - r1;
            return Vector2.Dot(p, new Vector2(den, r)) - r0;
        }

        static float Composite(Vector2 p, Vector2 half, Vector4 prm, ReadOnlySpan<Color> row, int count)
        {
            // Per axis, from the composite's reference box to the element's size.
            Vector2 scale = new Vector2(
                Mathf.Max(half.x, 1e-4f) / Mathf.Max(prm.z, 1e-4f),
                Mathf.Max(half.y, 1e-4f) / Mathf.Max(prm.w, 1e-4f));
            Vector2 q = new Vector2(p.x / scale.x, p.y / scale.y);

            float d = Unreachable;
            for (int i = 0; i < count; i++)
            {
                // Four texels per member: kind and fold settings; pose; half size with morph and
                // style; the kind's parameters.
                Color sh = row[i * 4], pose = row[i * 4 + 1], box = row[i * 4 + 2], prm2 = row[i * 4 + 3];
                // box.a packs the seam as multiples of 4 and the style as the remainder: 6 gives
                // seam 1 and style 2.
                float seam = Mathf.Floor(box.a * 0.25f);
                // pose: b and a are the rotation's entries applied to q, then r and g are added as
                // an offset.
                Vector2 le = new Vector2(pose.b * q.x + pose.a * q.y + pose.r, -pose.a * q.x + pose.b * q.y + pose.g);
                float e = Evaluate((ShapeKind)Mathf.RoundToInt(sh.r), le,
                    new Vector2(box.r, box.g), new Vector4(prm2.r, prm2.g, prm2.b, prm2.a), sh.a, box.a - seam * 4f, true);
                // The first member starts the field. Each later one is folded in with its op
                // (sh.g), blend (sh.b), morph (box.b) and seam.
                d = i == 0 ? e : Fold(d, e, sh.g, sh.b, box.b, seam);
            }
            // Scaling back by the smaller axis scale never gives more than the true distance under
            // unequal scales.
            return d * Mathf.Min(scale.x, scale.y);
        }

        /// <summary>
        /// The signed distance to a shape, in its own space: 0 on the edge, negative
        /// inside. `half` is the element's half size, `prm` the kind's parameters,
        /// `aux` the kind's extra value (mostly a corner rounding or inset), and
        /// `style` the corner style: 0 rounded, above 0.5 carved.
        /// </summary>
        public static float Evaluate(ShapeKind kind, Vector2 p, Vector2 half, Vector4 prm, float aux, float style)
            => Evaluate(kind, p, half, prm, aux, style, false);

        // element: evaluated as a member of a composite, where a rounded rect
        // skips the shared corner reach.
        internal static float Evaluate(ShapeKind kind, Vector2 p, Vector2 half, Vector4 prm, float aux, float style, bool element)
        {
            if (IsStored(kind)) return EvaluateStored(kind, p, half, prm, aux, style);

            float r = Mathf.Min(half.x, half.y);
            float edge = style > 0.5f ? 0f : aux;
            Vector2 b2 = Max(half - new Vector2(edge, edge), 0f);
            float r2 = Mathf.Max(r - edge, 0f); // the radius less the inset

            switch (kind)
            {
                // Members of a composite skip the shared corner reach.
                case ShapeKind.RoundedRect: return RoundedRect(p, half, prm, aux, style, !element);
                case ShapeKind.Circle: return p.magnitude - r;
                case ShapeKind.Ellipse: return Ellipse(p, half);
                case ShapeKind.Capsule: return Capsule(p, half, Mathf.Clamp01(aux));
                case ShapeKind.Triangle:
                {
                    float scale = Fit(b2, new Vector2(prm.x, prm.y));
                    Vector2 q = new Vector2(p.x, p.y + prm.z * scale);
                    float d = EquilateralTriangle(q, scale) - edge;
                    return style > 0.5f ? NgonCarved(d, q, 1.1547005f * scale, 3f, HalfPi, aux, style) : d;
                }
                case ShapeKind.Pentagon:
                {
                    float scale = Fit(b2, new Vector2(prm.x, prm.y));
                    Vector2 q = new Vector2(p.x, p.y + prm.z * scale);
                    float d = Pentagon(new Vector2(q.x, -q.y), scale) - edge;
                    return style > 0.5f ? NgonCarved(d, q, 1.236068f * scale, 5f, HalfPi, aux, style) : d;
                }
                case ShapeKind.Hexagon:
                {
                    float scale = Fit(b2, new Vector2(prm.x, prm.y));
                    float d = Hexagon(p, scale) - edge;
                    return style > 0.5f ? NgonCarved(d, p, 1.1547005f * scale, 6f, 0f, aux, style) : d;
                }
                case ShapeKind.Octagon:
                {
                    float d = Octagon(p, r2) - edge;
                    return style > 0.5f ? NgonCarved(d, p, 1.0823922f * r, 8f, HalfPi * 0.25f, aux, style) : d;
                }
                case ShapeKind.Star:
                {
                    float scale = Fit(b2, new Vector2(prm.z, prm.w));
                    Vector2 q = new Vector2(p.x, p.y + (1f - prm.w) * scale);
                    return Star(q, scale, prm.x, prm.y) - aux;
                }
                // A pie without angle is empty.
                case ShapeKind.Pie:
                    return prm.x <= 0f ? Unreachable
                        : Pie(p, new Vector2(Mathf.Sin(prm.x), Mathf.Cos(prm.x)), r2) - aux;
                case ShapeKind.Arc:
                {
                    if (prm.x <= 0f) return Unreachable;
                    // The band's centre radius and half thickness. Flat ends cut at
                    // the angle, extended past it by the half thickness for style 2.
                    float ra = r * (1f - prm.y * 0.5f), rb = r * prm.y * 0.5f;
                    // Style 2 extends the angle by rb/ra, the angle whose arc on the centre radius
                    // is rb, capped at π.
                    float ap = Mathf.Min(prm.x + (style > 1.5f ? rb / Mathf.Max(ra, 1e-5f) : 0f), Mathf.PI);
                    Vector2 sc = new Vector2(Mathf.Sin(ap), Mathf.Cos(ap));
                    return style > 0.5f
                        ? ArcFlat(p, sc, ra, rb)
                        : Arc(p, new Vector2(Mathf.Sin(prm.x), Mathf.Cos(prm.x)), ra, rb);
                }
                case ShapeKind.Ring:
                {
                    // prm.x is the band's thickness as a fraction of r: 0.5 on r = 20 gives centre
                    // 15 and half width 5.
                    float rr = r * (1f - prm.x * 0.5f), rw = r * prm.x * 0.5f;
                    return Ring(p, rr, rw);
                }
                case ShapeKind.CutDisk:
                {
                    // The chord's height, from prm.x in [0, 1] across the diameter,
                    // plus the inset that the rounding adds back below it.
                    float h = Mathf.Clamp((prm.x * 2f - 1f) * r + aux, -r2, r2);
                    return CutDisk(p, r2, h) - aux;
                }
                case ShapeKind.Parallelogram:
                    return Parallelogram(p, half, prm.x, aux, style);
                case ShapeKind.Trapezoid:
                    return Trapezoid(p, half, prm.x, aux, style);
                case ShapeKind.Rhombus:
                    return Rhombus(p, half, aux, style);
                case ShapeKind.Cross:
                    return Cross(p, new Vector2(r, r * prm.x), aux, style);
                default: // Heart
                {
                    float scale = Fit(half, new Vector2(prm.x, prm.y));
                    return Heart(new Vector2(p.x, p.y + prm.z * scale) / Mathf.Max(scale, 1e-5f)) * scale;
                }
            }
        }

        /// <summary>
        /// The scale at which a box of size `box` fits within b.
        /// </summary>
        static float Fit(Vector2 b, Vector2 box) => Mathf.Min(b.x / box.x, b.y / box.y);
        /// <summary>
        /// Floor-based, so the result lies in [0, b) for positive b: Mod(-1, 10) = 9.
        /// </summary>
        static float Mod(float a, float b) => a - b * Mathf.Floor(a / b);
        static float Sign(float v) => v > 0f ? 1f : v < 0f ? -1f : 0f;
        static Vector2 Abs(Vector2 v) => new Vector2(Mathf.Abs(v.x), Mathf.Abs(v.y));
        static Vector2 Max(Vector2 v, float m) => new Vector2(Mathf.Max(v.x, m), Mathf.Max(v.y, m));

        /// <summary>
        /// Per-corner reach of the rounding: each radius scaled down where it and
        /// its neighbours would overlap along a side, then grown by the smoothing.
        /// </summary>
        internal static Vector4 CornerReach(Vector4 radii, Vector2 half, float smoothing)
        {
            // Smoothing is clamped to [0, 1], so a reach grows to at most twice its radius.
            float k = 1f + Mathf.Clamp01(smoothing);
            float width = 2f * half.x, height = 2f * half.y;
            return new Vector4(
                Reach(radii.x, radii.y, radii.w, width, height, k),
                Reach(radii.y, radii.x, radii.z, width, height, k),
                Reach(radii.z, radii.w, radii.y, width, height, k),
                Reach(radii.w, radii.z, radii.x, width, height, k));
        }

        /// <summary>
        /// Whether no side is crowded by its corners: every reach equals its
        /// requested radius grown by the smoothing, and no radius was cut back.
        /// </summary>
        internal static bool QuadrantHolds(Vector4 radii, Vector2 half, float smoothing, Vector4 reach)
        {
            float max = Mathf.Min(half.x, half.y);
            float k = 1f + Mathf.Clamp01(smoothing);
            for (int i = 0; i < 4; i++)
            {
                float requested = Mathf.Min(radii[i], max);
                // Both tests together mean the reach neither cut the radius nor fell short of its
                // smoothed size.
                if (!Mathf.Approximately(Mathf.Min(radii[i], reach[i]), requested)
                    || !Mathf.Approximately(reach[i], Mathf.Min(k * requested, max))) return false;
            }
            return true;
        }

        static float Reach(float radius, float across, float along, float width, float height, float s)
        {
            // Shrinks the radius in proportion so that it and its neighbour fit the side. Radius
            // 30 beside 30 on a side of 40 gives 30 × 40 / 60 = 20. The 1e-20 floor keeps two zero
            // radii from dividing by zero.
            float a = Mathf.Min(
                radius * width / Mathf.Max(radius + across, 1e-20f),
                radius * height / Mathf.Max(radius + along, 1e-20f));
            // Smoothing grows the kept radius by s, but never past the fitted limit a.
            return Mathf.Min(s * Mathf.Min(radius, a), a);
        }

        // Rounded rectangle with per-corner radii (x top-left, y top-right,
        // z bottom-right, w bottom-left); `smoothing` eases the rounded corners,
        // a style above 0.5 carves them instead.
        static float RoundedRect(Vector2 p, Vector2 b, Vector4 radii, float smoothing, float style, bool shared)
        {
            // From top-left, top-right, bottom-right, bottom-left into RoundedBox's top-right,
            // bottom-right, top-left, bottom-left.
            Vector4 r = new Vector4(radii.y, radii.z, radii.x, radii.w);
            if (style < 0.5f) return RoundedBox(p, b, r, smoothing, shared);

            float side = p.x > 0f ? r.x : r.z;
            float corner = p.x > 0f ? r.y : r.w;
            // The carve uses the quadrant's own radius, capped by the shorter half side.
            float radius = Mathf.Min(p.y > 0f ? side : corner, Mathf.Min(b.x, b.y));
            // The sharp box, its corner carved.
            Vector2 d = Abs(p) - b;
            float quadrant = Mathf.Max(Mathf.Min(Mathf.Max(d.x, d.y), 0f) + Max(d, 0f).magnitude,
                CornerCarve(Abs(p), b, new Vector2(-1f, 0f), new Vector2(0f, -1f), radius, style));
            return quadrant;
        }

        // A corner whose rounding reaches `radius * (1 + smoothing)` along each
        // side, eased into the sides by a cubic; `inset` is the point's distance
        // inward from the two sides.
        static float SmoothedCorner(Vector2 inset, float radius, float smoothing)
        {
            float r = radius * (1f + smoothing);
            float lo = Mathf.Min(inset.x, inset.y), hi = Mathf.Max(inset.x, inset.y);
            // Past the eased reach along either side, the nearest edge is the straight side at the
            // smaller inset.
            if (hi >= r) return -lo;

            float sin = Mathf.Sin(0.7853982f * smoothing), cos = Mathf.Cos(0.7853982f * smoothing);
            float da = radius * (1f - cos), db = radius * sin * cos / (1f + cos);
            float h = r - radius * (cos - sin) - db - da;
            float y = r - h - db;

            // Points on one side of the line through (da, y) take the cubic ramp, the rest the
            // plain circular corner of `radius`.
            if (cos * (hi - y) > sin * (lo - da)) return CornerRamp(lo, hi - r, new Vector3(-2f * h, h, -db), da);
            Vector2 e = new Vector2(radius - lo, radius - hi);
            return Mathf.Min(Mathf.Max(e.x, e.y), 0f) + Max(e, 0f).magnitude - radius;
        }

        static float CornerRamp(float off, float along, Vector3 a, float x3)
        {
            // A first guess for t from the along coordinate alone, refined by two Newton steps on
            // that coordinate.
            float t = Mathf.Clamp01(along / Mathf.Min(a.x + a.y + a.z, -1e-20f));
            for (int i = 0; i < 2; i++)
            {
                float x = t * (a.x + t * (a.y + t * a.z));
                // The divisor is held at or below -1e-20, so it is never zero and never changes
                // sign.
                t = Mathf.Clamp01(t - (x - along) / Mathf.Min(a.x + t * (2f * a.y + 3f * a.z * t), -1e-20f));
            }
            // Two Newton steps on half the squared distance to the curve: den is its second
            // derivative. A non-positive den leaves t unchanged.
            for (int i = 0; i < 2; i++)
            {
                float t2 = t * t;
                Vector2 f = new Vector2(x3 * t2 * t - off, t * (a.x + t * (a.y + t * a.z)) - along);
                Vector2 fp = new Vector2(3f * x3 * t2, a.x + t * (2f * a.y + 3f * a.z * t));
                Vector2 fpp = new Vector2(6f * x3 * t, 2f * a.y + 6f * a.z * t);
                float den = Vector2.Dot(fp, fp) + Vector2.Dot(f, fpp);
                if (den > 0f) t = Mathf.Clamp01(t - Vector2.Dot(f, fp) / den);
            }
            float t3 = t * t;
            Vector2 q = new Vector2(x3 * t3 * t - off, t * (a.x + t * (a.y + t * a.z)) - along);
            Vector2 qp = new Vector2(3f * x3 * t3, a.x + t * (2f * a.y + 3f * a.z * t));
            // The cross product of the offset and the curve's tangent picks the side, and so the
            // sign.
            return q.y * qp.x - q.x * qp.y > 0f ? q.magnitude : -q.magnitude;
        }

        // Rounded box with radii x top-right, y bottom-right, z top-left,
        // w bottom-left. Shared: every corner's reach is fitted against its
        // neighbours and the nearest corner picked; otherwise the quadrant's own
        // radius. A reach beyond the radius smooths the corner.
        static float RoundedBox(Vector2 p, Vector2 b, Vector4 r, float smoothing, bool shared)
        {
            float k = Mathf.Clamp01(smoothing);
            Vector2 m, f0;
            float d0, rs, dr = 1e30f;
            Vector2 d;
            if (shared)
            {
                // CornerReach and rr take top-left, top-right, bottom-right, bottom-left, indices
                // 0 to 3.
                Vector4 rr = CornerReach(new Vector4(r.z, r.x, r.y, r.w), b, k);
                int i = 0;
                // Each score is a corner's reach less the larger inset from that corner's two
                // sides. The highest score picks the corner that holds p deepest in its reach.
                float best = rr.x - Mathf.Max(b.x + p.x, b.y - p.y);
                float s = rr.y - Mathf.Max(b.x - p.x, b.y - p.y);
                if (s > best) { best = s; i = 1; }
                s = rr.z - Mathf.Max(b.x - p.x, b.y + p.y);
                if (s > best) { best = s; i = 2; }
                if (rr.w - Mathf.Max(b.x + p.x, b.y + p.y) > best) i = 3;
                rs = rr[i];
                d0 = Mathf.Min(i == 2 ? r.y : i == 1 ? r.x : i == 0 ? r.z : r.w, rs);
                // f0 mirrors p so that m is its inset from the chosen corner's two sides.
                f0 = new Vector2(i == 1 || i == 2 ? -1f : 1f, i < 2 ? -1f : 1f);
                m = b + Vector2.Scale(f0, p);
                // dr: the distance to the two sides opposite the chosen corner.
                dr = Mathf.Min(b.x - f0.x * p.x, b.y - f0.y * p.y);
            }
            else
            {
                // The quadrant's own corner, capped by the shorter half side.
                float cap = Mathf.Min(b.x, b.y);
                float r0 = p.x > 0f ? r.x : r.z;
                float r1 = p.x > 0f ? r.y : r.w;
                d0 = Mathf.Min(p.y > 0f ? r0 : r1, cap);
                m = b - Abs(p);
                // Smoothing lengthens the reach by up to the radius again, capped by the shorter
                // half side.
                rs = Mathf.Min((1f + k) * d0, cap);
            }
            // The corner's plain rounded-box field.
            d = new Vector2(d0, d0) - m;
            float field = Mathf.Min(Mathf.Max(d.x, d.y), 0f) + Max(d, 0f).magnitude - d0;

            if (k > 0f)
            {
                // over is the reach's excess as a fraction of the radius. Radius 10 with reach 15
                // gives 0.5, and SmoothedCorner then reaches 10 × 1.5 = 15.
                float over = rs / Mathf.Max(d0, 1e-6f) - 1f;
                if (over > 0f)
                {
                    field = SmoothedCorner(m, d0, over);
                }
            }
            // Inside, the field is never deeper than the distance to the opposite sides. Without
            // sharing, dr stays 1e30 and this has no effect.
            return Mathf.Max(field, -dr);
        }

        // Rotates q by whole corner steps into the sector of the corner at angle
        // `phase`, with that corner turned onto +x.
        static Vector2 FoldCorner(Vector2 q, float n, float phase)
        {
            // With n = 6 and phase 0, a point at 40° maps to -20°, its offset from the corner at
            // 60°.
            float a = TwoPi / n, t = Mod(Mathf.Atan2(q.y, q.x) - phase + a * 0.5f, a) - a * 0.5f;
            return q.magnitude * new Vector2(Mathf.Cos(t), Mathf.Sin(t));
        }

        // An n-gon with carved corners. `phase` is the angle of a corner, which is
        // turned onto (radius, 0); `d` is the plain field.
        static float NgonCarved(float d, Vector2 q, float radius, float n, float phase,
            float aux, float style)
        {
            Vector2 f = FoldCorner(q, n, phase);
            float step = TwoPi / n;
            // e1 runs from the corner toward the next one. The nudge keeps it off zero when radius
            // is 0.
            Vector2 e1 = (radius * new Vector2(Mathf.Cos(step), Mathf.Sin(step))
                - new Vector2(radius, 0f) + new Vector2(-1e-5f, 1e-5f)).normalized;
            Vector2 e2 = new Vector2(e1.x, -e1.y);
            return Mathf.Max(d, CornerCarve(f, new Vector2(radius, 0f), e1, e2, aux, style));
        }

        static float Capsule(Vector2 p, Vector2 b, float smoothing)
        {
            float r = Mathf.Min(b.x, b.y);
            if (smoothing <= 0f)
            {
                // The plain capsule.
                Vector2 e = Max(Abs(p) - b + new Vector2(r, r), 0f);
                return e.magnitude - r;
            }
            // Smoothed: in units of the radius, the straight flank eases into the
            // round end through a cubic.
            float slim = Mathf.Max(r, 1e-6f), k = smoothing * 1.6666666f;
            Vector2 q = Abs(p);
            // In radius units, swapped so that the long axis is x.
            Vector2 c = (b.x >= b.y ? b - q : new Vector2(b.y - q.y, b.x - q.x)) / slim;
            float fade = 0.5286648f * Mathf.Max(k, 1f);
            float over = (Mathf.Min(Mathf.Max(b.x, b.y) / slim, 1f + fade) - 1f) / fade;
            // Far enough along the flank, the long side is nearest.
            if (c.x >= 1f + 0.5286648f * over * k)
                return -c.y * slim;
            float s = Mathf.Sin(0.34906584f * k), co = Mathf.Cos(0.34906584f * k);
            float rr = 1f - 0.05f * k, ko = 1f - 0.06875f * k;
            Vector2 di = c - new Vector2(rr, rr), o = new Vector2(rr - ko * s, rr - ko * co);
            bool lune = co * di.x - s * di.y > 0f;
            if (!lune && s * di.x - co * di.y >= 0f) return (di.magnitude - ko) * slim;
            if (!lune) over = 0f;
            float r2 = 1f + 0.5286648f * over * k;
            float beta = 1f - k * (0.04f - 0.12849323f * over);
            float bh = 1f - Mathf.Min(k, 1f) * (0.18f - 0.04840689f * over) - 0.2025f * Mathf.Max(k - 1f, 0f);
            Vector2 f = lune ? new Vector2(c.y, c.x) : c;
            return CornerRamp(f.x, f.y - r2, new Vector3(3f * (beta - r2), 3f * (r2 - 2f * beta + bh), o.x - 3f * bh + 3f * beta - r2), o.y) * slim;
        }

        // Exact signed distance to an axis-aligned ellipse.
        static float Ellipse(Vector2 p, Vector2 ab)
        {
            // Equal axes would make l zero below, so a circle is used instead.
            if (Mathf.Abs(ab.x - ab.y) < 1e-4f) return p.magnitude - Mathf.Min(ab.x, ab.y);
            p = Abs(p);
            // Swapped so that p.x <= p.y, with the axes to match.
            if (p.x > p.y) { p = new Vector2(p.y, p.x); ab = new Vector2(ab.y, ab.x); }
            float l = ab.y * ab.y - ab.x * ab.x;
            float m = ab.x * p.x / l, m2 = m * m;
            float n = ab.y * p.y / l, n2 = n * n;
            float c = (m2 + n2 - 1f) / 3f, c3 = c * c * c;
            float q = c3 + m2 * n2 * 2f, d = c3 + m2 * n2, g = m + m * n2;
            float cx;
            // With d < 0 there are three real roots, found through the trigonometric form;
            // otherwise one, found through cube roots.
            if (d < 0f)
            {
                float h = Mathf.Acos(q / c3) / 3f;
                float s = Mathf.Cos(h), t = Mathf.Sin(h) * Sqrt3;
                float rx = Mathf.Sqrt(-c * (s + t + 2f) + m2), ry = Mathf.Sqrt(-c * (s - t + 2f) + m2);
                cx = (ry + Sign(l) * rx + Mathf.Abs(g) / (rx * ry) - m) / 2f;
            }
            else
            {
                float h = 2f * m * n * Mathf.Sqrt(d);
                // Pow of a negative base gives NaN, so the cube roots handle the sign separately.
                float s = Sign(q + h) * Mathf.Pow(Mathf.Abs(q + h), 1f / 3f);
                float t = Sign(q - h) * Mathf.Pow(Mathf.Abs(q - h), 1f / 3f);
                float rx = -s - t - c * 4f + 2f * m2, ry = (s - t) * Sqrt3;
                float rm = Mathf.Sqrt(rx * rx + ry * ry);
                cx = (ry / Mathf.Sqrt(rm - rx) + 2f * g / rm - m) / 2f;
            }
            Vector2 v = new Vector2(ab.x * cx, ab.y * Mathf.Sqrt(1f - cx * cx));
            // The sign comes from which side of the nearest point p lies in y.
            return (v - p).magnitude * Sign(p.y - v.y);
        }

        // Exact distance to an equilateral triangle of half side r, apex up.
        static float EquilateralTriangle(Vector2 p, float r)
        {
            p.x = Mathf.Abs(p.x) - r;
            p.y += r / Sqrt3;
            if (p.x + Sqrt3 * p.y > 0f) p = new Vector2(p.x - Sqrt3 * p.y, -Sqrt3 * p.x - p.y) * 0.5f;
            p.x -= Mathf.Clamp(p.x, -2f * r, 0f);
            return -p.magnitude * Sign(p.y);
        }

        // The regular-polygon primitives, r the inradius: the plane is folded
        // into one side, then measured against it.
        static float Pentagon(Vector2 p, float r)
        {
            Vector3 k = new Vector3(0.809017f, 0.58778524f, 0.72654253f);
            p.x = Mathf.Abs(p.x);
            Vector2 nA = new Vector2(-k.x, k.y);
            p -= 2f * Mathf.Min(Vector2.Dot(nA, p), 0f) * nA;
            Vector2 nB = new Vector2(k.x, k.y);
            p -= 2f * Mathf.Min(Vector2.Dot(nB, p), 0f) * nB;
            p -= new Vector2(Mathf.Clamp(p.x, -r * k.z, r * k.z), r);
            return p.magnitude * Sign(p.y);
        }

        static float Hexagon(Vector2 p, float r)
        {
            Vector3 k = new Vector3(-Sqrt3 * 0.5f, 0.5f, 1f / Sqrt3);
            p = Abs(p);
            Vector2 nA = new Vector2(k.x, k.y);
            p -= 2f * Mathf.Min(Vector2.Dot(nA, p), 0f) * nA;
            p -= new Vector2(Mathf.Clamp(p.x, -k.z * r, k.z * r), r);
            return p.magnitude * Sign(p.y);
        }

        static float Octagon(Vector2 p, float r)
        {
            Vector3 k = new Vector3(-0.9238795f, 0.38268343f, 0.41421357f);
            p = Abs(p);
            Vector2 nA = new Vector2(k.x, k.y);
            p -= 2f * Mathf.Min(Vector2.Dot(nA, p), 0f) * nA;
            Vector2 nB = new Vector2(-k.x, k.y);
            p -= 2f * Mathf.Min(Vector2.Dot(nB, p), 0f) * nB;
            p -= new Vector2(Mathf.Clamp(p.x, -k.z * r, k.z * r), r);
            return p.magnitude * Sign(p.y);
        }

        // A star with n points and outer radius r; m sets how deep its inner
        // corners reach.
        static float Star(Vector2 p, float r, float n, float m)
        {
            float an = Pi / n;
            float en = Pi / m;
            Vector2 k = new Vector2(Mathf.Cos(an), Mathf.Sin(an));
            Vector2 e = new Vector2(Mathf.Cos(en), Mathf.Sin(en));

            float bn = Mod(Mathf.Atan2(p.x, p.y), 2f * an) - an;
            p = p.magnitude * new Vector2(Mathf.Cos(bn), Mathf.Abs(Mathf.Sin(bn)));

            p -= r * k;
            p += e * Mathf.Clamp(-Vector2.Dot(p, e), 0f, r * k.y / e.y);
            return p.magnitude * Sign(p.x);
        }

        // Pie (circular sector) of radius r, opening by the angle whose sine and
        // cosine are `c`.
        static float Pie(Vector2 p, Vector2 c, float r)
        {
            p.x = Mathf.Abs(p.x);
            float l = p.magnitude - r;
            float m = (p - c * Mathf.Clamp(Vector2.Dot(p, c), 0f, r)).magnitude;
            // The cross product is positive outside the opening, so the max trims the disk to the
            // sector.
            return Mathf.Max(l, m * Sign(c.y * p.x - c.x * p.y));
        }

        // An arc band of centre radius ra and half thickness rb, with round ends
        // at the angle given by `sc`.
        static float Arc(Vector2 p, Vector2 sc, float ra, float rb)
        {
            p.x = Mathf.Abs(p.x);
            // Past the end angle, the nearest point is the end's point on the centre radius, which
            // gives the round end.
            float s = sc.y * p.x > sc.x * p.y ? (p - sc * ra).magnitude : Mathf.Abs(p.magnitude - ra);
            return s - rb;
        }

        // The arc band with flat ends, cut along the angle given by `sc`.
        static float ArcFlat(Vector2 p, Vector2 sc, float ra, float rb)
        {
            p.x = Mathf.Abs(p.x);
            float d1 = Mathf.Abs(p.magnitude - ra) - rb;
            float d2 = (p - sc * Mathf.Max(Vector2.Dot(p, sc), 0f)).magnitude;
            // Past the cut, the distance to the cut line trims the band flat.
            return Mathf.Max(d1, d2 * Sign(sc.y * p.x - sc.x * p.y));
        }

        static float Ring(Vector2 p, float r, float w) => Mathf.Abs(p.magnitude - r) - w;

        // A disk with a flat cut at height h.
        static float CutDisk(Vector2 p, float r, float h)
        {
            float chord = Mathf.Sqrt(Mathf.Max(r * r - h * h, 0f));
            p.x = Mathf.Abs(p.x);

            float s = Mathf.Max((h - r) * p.x * p.x + chord * chord * (h + r - 2f * p.y),
                                h * p.x - chord * p.y);
            return s < 0f ? p.magnitude - r
                : p.x < chord ? h - p.y
                : (p - new Vector2(chord, h)).magnitude;
        }

        // Parallelogram of half width wi and half height he, its top edge's centre
        // shifted by sk.
        static float ParallelogramCore(Vector2 p, float wi, float he, float sk)
        {
            Vector2 n2 = new Vector2(sk, he);
            // The shape is symmetric under p → -p, so only the upper half is measured.
            if (p.y < 0f) p = -p;
            Vector2 e0 = p - n2;
            e0.x -= Mathf.Clamp(e0.x, -wi, wi);
            Vector2 rd1 = new Vector2(Vector2.Dot(e0, e0), -e0.y);
            float s = p.x * n2.y - p.y * n2.x;
            if (s < 0f) p = -p;
            Vector2 e2 = p - new Vector2(wi, 0f);
            e2 -= n2 * Mathf.Clamp(Vector2.Dot(e2, n2) / Mathf.Max(Vector2.Dot(n2, n2), 1e-8f), -1f, 1f);
            Vector2 rd2 = new Vector2(Vector2.Dot(e2, e2), wi * he - Mathf.Abs(s));
            rd1 = new Vector2(Mathf.Min(rd1.x, rd2.x), Mathf.Min(rd1.y, rd2.y));
            // rd.x keeps the nearest squared distance and rd.y the sign test.
            return Mathf.Sqrt(rd1.x) * Sign(-rd1.y);
        }

        static float Parallelogram(Vector2 p, Vector2 b, float t, float r, float style)
        {
            float half = b.y;
            float sw = Mathf.Clamp(half * t, -b.x, b.x);
            float shear = sw / Mathf.Max(half, 1e-5f);

            if (style < 0.5f)
            {
                float rc = Mathf.Max(half - r, 0f);
                // Moving a slanted side in by r shifts it sideways by r√(1 + shear²): shear 0.75
                // gives 1.25 r. The final - r grows it back with round corners.
                float wi = Mathf.Max(b.x - Mathf.Abs(sw) - r * Mathf.Sqrt(1f + shear * shear), 0f);
                return ParallelogramCore(p, wi, rc, shear * rc) - r;
            }

            float wo = Mathf.Max(b.x - Mathf.Abs(sw), 0f);
            float core = ParallelogramCore(p, wo, half, sw);
            Vector2 q = p.y < 0f ? -p : p;
            Vector2 topCorner = new Vector2(sw + wo, half);
            return Mathf.Max(core, CornerCarve(q, topCorner, new Vector2(-1f, 0f),
                (new Vector2(-sw, -half) + new Vector2(0f, -1e-5f)).normalized, r, style));
        }

        // Trapezoid with half width r1 at the bottom (y < 0), r2 at the top and
        // half height he.
        static float TrapezoidCore(Vector2 p, float r1, float r2, float he)
        {
            Vector2 k1 = new Vector2(r2, he);
            Vector2 k2 = new Vector2(r2 - r1, 2f * he);
            p.x = Mathf.Abs(p.x);
            Vector2 ca = new Vector2(p.x - Mathf.Min(p.x, p.y < 0f ? r1 : r2), Mathf.Abs(p.y) - he);
            Vector2 cb = p - k1 + k2 * Mathf.Clamp01(Vector2.Dot(k1 - p, k2) / Mathf.Max(Vector2.Dot(k2, k2), 1e-8f));
            return (cb.x < 0f && ca.y < 0f ? -1f : 1f) * Mathf.Sqrt(Mathf.Min(Vector2.Dot(ca, ca), Vector2.Dot(cb, cb)));
        }

        // Trapezoid from the box, one side narrowed by |t| times the height; a
        // style above 0.5 carves the corners, otherwise they round by r.
        static float Trapezoid(Vector2 p, Vector2 b, float t, float r, float style)
        {
            float half = b.y;
            float shift = Mathf.Min(2f * half * Mathf.Abs(t), b.x);
            float rt = b.x - (t < 0f ? shift : 0f), rb = b.x - (t > 0f ? shift : 0f);

            if (style > 0.5f)
            {
                Vector2 q = new Vector2(Mathf.Abs(p.x), p.y);
                Vector2 dw = (new Vector2(rt - rb, -2f * half) + new Vector2(0f, -1e-5f)).normalized;
                return Mathf.Max(TrapezoidCore(p, rt, rb, half),
                    Mathf.Max(CornerCarve(q, new Vector2(rb, half), rb > 1e-4f ? new Vector2(-1f, 0f) : new Vector2(-dw.x, dw.y), dw, r, style),
                              CornerCarve(q, new Vector2(rt, -half), rt > 1e-4f ? new Vector2(-1f, 0f) : new Vector2(dw.x, -dw.y), -dw, r, style)));
            }

            float slopeX = (rb - rt) / Mathf.Max(2f * half, 1e-5f);
            // The sideways shift of a slanted side moved in by r, as for the parallelogram.
            float widen = r * Mathf.Sqrt(1f + slopeX * slopeX);
            float lo = -half + r, hi = half - r;
            float cLo = rt + r * slopeX - widen, cHi = rt + (2f * half - r) * slopeX - widen;
            // The height at which the shrunk side's width reaches zero. The ±1e-6 keeps the
            // slope's sign and keeps the divisor off zero.
            float pClip = -half + (widen - rt) / (slopeX + (slopeX < 0f ? -1e-6f : 1e-6f));
            // When a shrunk end would have negative width, the core stops at pClip with zero width
            // there.
            if (cHi < 0f) { hi = pClip; cHi = 0f; }
            if (cLo < 0f) { lo = pClip; cLo = 0f; }
            float centre = Mathf.Max(hi - lo, 0f) * 0.5f;
            return TrapezoidCore(p - new Vector2(0f, (lo + hi) * 0.5f), cLo, cHi, centre) - r;
        }

        // Rhombus with half diagonals b.
        static float RhombusCore(Vector2 p, Vector2 b)
        {
            b.y = -b.y;
            p = Abs(p);
            float h = Mathf.Clamp01((Vector2.Dot(b, p) + b.y * b.y) / Mathf.Max(Vector2.Dot(b, b), 1e-8f));
            p -= new Vector2(b.x * h, b.y * (h - 1f));
            return p.magnitude * Sign(p.x);
        }

        static float Rhombus(Vector2 p, Vector2 b, float r, float style)
        {
            if (style > 0.5f)
            {
                Vector2 q = Abs(p);
                // The 1e-5 nudge keeps the vector off zero for a collapsed rhombus.
                Vector2 e1 = (new Vector2(-b.x, b.y) + new Vector2(-1e-5f, 1e-5f)).normalized;
                Vector2 e2 = new Vector2(e1.x, -e1.y);
                return Mathf.Max(RhombusCore(p, b),
                    Mathf.Max(CornerCarve(q, new Vector2(b.x, 0f), e1, e2, r, style),
                              CornerCarve(q, new Vector2(0f, b.y), -e1, e2, r, style)));
            }

            float length = b.magnitude;
            // Moving each side in by r shortens the half diagonals by r·|b|/b.y and r·|b|/b.x: b =
            // (4, 3) with r = 1 gives (2.33, 1.75).
            Vector2 fit = Max(b - r * new Vector2(length / Mathf.Max(b.y, 1e-5f), length / Mathf.Max(b.x, 1e-5f)), 0f);
            return RhombusCore(p, fit) - r;
        }

        // Cross with arm half length b.x and arm half width b.y; a style above
        // 0.5 carves the outer corners, otherwise they round by r.
        static float Cross(Vector2 p, Vector2 b, float r, float style)
        {
            // Rounding never exceeds the arm's half width.
            r = Mathf.Min(r, b.y);
            // CrossCore adds its last argument, so -r grows the shrunk cross back out by r.
            if (style < 0.5f)
                return CrossCore(p, Max(b - new Vector2(r, r), 0f), -r);

            Vector2 q = Abs(p);
            if (q.y > q.x) q = new Vector2(q.y, q.x);
            return Mathf.Max(CrossCore(p, b, 0f),
                CornerCarve(q, b, new Vector2(0f, -1f), new Vector2(-1f, 0f), r, style));
        }

        static float CrossCore(Vector2 p, Vector2 b, float r)
        {
            p = Abs(p);
            if (p.y > p.x) p = new Vector2(p.y, p.x);
            Vector2 q = p - b;
            float k = Mathf.Max(q.y, q.x);
            Vector2 w = k > 0f ? q : new Vector2(b.y - p.x, -k);
            return Sign(k) * Max(w, 0f).magnitude + r;
        }

        // The unit heart: its point at the origin, the lobes above.
        static float Heart(Vector2 p)
        {
            p.x = Mathf.Abs(p.x);
            if (p.y + p.x > 1f) return (p - new Vector2(0.25f, 0.75f)).magnitude - 0.35355338f;
            Vector2 q = p - new Vector2(0.5f, 0.5f) * Mathf.Max(p.x + p.y, 0f);
            Vector2 u = p - new Vector2(0f, 1f);
            return Mathf.Sqrt(Mathf.Min(Vector2.Dot(u, u), Vector2.Dot(q, q))) * Sign(p.x - p.y);
        }

        // A carve at corner c between the edges leaving it along e1 and e2: for
        // style 2 a round notch of radius r, otherwise a straight cut across the
        // corner's bisector, its depth set by r.
        static float CornerCarve(Vector2 p, Vector2 c, Vector2 e1, Vector2 e2, float r, float style)
        {
            // A round notch: taking the max with this removes the disk of radius r around the
            // corner.
            if (style > 1.5f) return r - (p - c).magnitude;
            Vector2 sum = e1 + e2;
            // e1 + e2 points into the shape along the bisector, so n points outward and points
            // inside the corner get a negative dot product.
            Vector2 n = -sum / Mathf.Max(sum.magnitude, 1e-5f);
            float cos = -Vector2.Dot(e1, n);
            float sin = Mathf.Sqrt(Mathf.Max(1f - cos * cos, 1e-6f));
            // r cos²/sin puts the cut where a round corner of radius r would meet both edges, at
            // r·cos/sin from the corner along each edge. For a right angle cos = sin ≈ 0.707, so
            // the line sits about 0.707 r in along the bisector and meets each edge r from the
            // corner.
            return Vector2.Dot(p - c, n) + r * cos * cos / sin;
        }

    }
}

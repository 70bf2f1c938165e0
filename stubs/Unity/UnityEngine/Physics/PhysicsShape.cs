// Part of the stand-in for the Unity engine (not Unity's code): a collider's shape in world space for the plain
// physics of the stand-in. Spheres and capsules are both a core segment swept by a radius (a sphere's segment
// has zero length), so one set of tests serves every pair: closest points between two cores, the overlap of a
// shape with a point, and a ray cast against a shape grown by a radius (a sphere cast is a ray cast against the
// shape grown by the sphere's radius).
using System;

namespace UnityEngine
{
    internal readonly struct PhysicsShape
    {
        internal readonly Vector3 a, b;
        internal readonly float radius;

        internal PhysicsShape(Vector3 a, Vector3 b, float radius)
        {
            this.a = a;
            this.b = b;
            this.radius = radius;
        }

        internal Vector3 center => (a + b) * 0.5f;

        /// <summary>Radius of a sphere about the center that holds the whole shape.</summary>
        internal float extent => radius + (b - a).magnitude * 0.5f;

        internal float halfLength => (b - a).magnitude * 0.5f;

        internal float volume => Mathf.PI * radius * radius * ((b - a).magnitude + radius * 4f / 3f);

        internal Vector3 ClosestOnCore(Vector3 point)
        {
            Vector3 d = b - a;
            float length = Vector3.Dot(d, d);
            if (length < 1e-12f) return a;
            return a + d * Mathf.Clamp01(Vector3.Dot(point - a, d) / length);
        }

        /// <summary>Distance from the point to the surface: negative inside.</summary>
        internal float Distance(Vector3 point) => (point - ClosestOnCore(point)).magnitude - radius;

        /// <summary>The closest points of the two cores (segment to segment). Parallel overlapping segments
        /// take the middle of their overlap.</summary>
        internal static void ClosestCores(in PhysicsShape s, in PhysicsShape t, out Vector3 onS, out Vector3 onT)
        {
            Vector3 d1 = s.b - s.a, d2 = t.b - t.a, r = s.a - t.a;
            float a = Vector3.Dot(d1, d1), e = Vector3.Dot(d2, d2), f = Vector3.Dot(d2, r);
            const float eps = 1e-12f;
            float u, v;
            if (a <= eps && e <= eps) { u = 0f; v = 0f; }
            else if (a <= eps) { u = 0f; v = Mathf.Clamp01(f / e); }
            else
            {
                float c = Vector3.Dot(d1, r);
                if (e <= eps) { v = 0f; u = Mathf.Clamp01(-c / a); }
                else
                {
                    float bb = Vector3.Dot(d1, d2);
                    float denom = a * e - bb * bb;
                    if (denom > 1e-6f * a * e) u = Mathf.Clamp01((bb * f - c * e) / denom);
                    else
                    {
                        // Parallel: the middle of the part of s that lies alongside t.
                        float u0 = Vector3.Dot(t.a - s.a, d1) / a, u1 = Vector3.Dot(t.b - s.a, d1) / a;
                        float lo = Mathf.Max(0f, Mathf.Min(u0, u1)), hi = Mathf.Min(1f, Mathf.Max(u0, u1));
                        u = lo <= hi ? (lo + hi) * 0.5f : Mathf.Clamp01(lo > 1f ? 1f : 0f);
                    }
                    v = (bb * u + f) / e;
                    if (v < 0f) { v = 0f; u = Mathf.Clamp01(-c / a); }
                    else if (v > 1f) { v = 1f; u = Mathf.Clamp01((bb - c) / a); }
                }
            }
            onS = s.a + d1 * u;
            onT = t.a + d2 * v;
        }

        /// <summary>Signed distance between the surfaces (negative when they overlap), the unit normal pointing from t
        /// toward s, and the contact point halfway between the two surfaces.</summary>
        internal static float Separation(in PhysicsShape s, in PhysicsShape t, out Vector3 normal, out Vector3 point)
        {
            ClosestCores(s, t, out Vector3 onS, out Vector3 onT);
            Vector3 d = onS - onT;
            float distance = d.magnitude;
            if (distance > 1e-6f) normal = d / distance;
            else
            {
                // The cores touch: separate along the line between the centres, or upward when they coincide.
                Vector3 between = s.center - t.center;
                normal = between.sqrMagnitude > 1e-12f ? between.normalized : Vector3.up;
            }
            point = ((onS - normal * s.radius) + (onT + normal * t.radius)) * 0.5f;
            return distance - s.radius - t.radius;
        }

        /// <summary>Casts a ray (direction of unit length) against this shape grown by extra. A ray that starts inside
        /// (or on) the grown shape reports nothing, as Unity's raycasts and sphere casts do. The normal is the grown surface's
        /// at the hit.</summary>
        internal bool Cast(Vector3 origin, Vector3 direction, float extra, float maxDistance, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            float r = radius + extra;
            // A cast that starts on the surface counts as starting inside (within a skin for rounding), so a cast
            // continued from an earlier hit does not hit the same collider again at distance 0.
            float skin = r + 1e-4f * Mathf.Max(1f, r);
            if ((origin - ClosestOnCore(origin)).sqrMagnitude <= skin * skin) return false;
            float best = float.PositiveInfinity;
            RaySphere(origin, direction, a, r, ref best);
            if ((b - a).sqrMagnitude > 1e-12f)
            {
                RaySphere(origin, direction, b, r, ref best);
                RayCylinder(origin, direction, a, b, r, ref best);
            }
            if (float.IsInfinity(best) || !(best <= maxDistance)) return false;
            Vector3 at = origin + direction * best;
            Vector3 outward = at - ClosestOnCore(at);
            normal = outward.sqrMagnitude > 1e-12f ? outward.normalized : -direction;
            distance = best;
            return true;
        }

        static void RaySphere(Vector3 origin, Vector3 direction, Vector3 c, float r, ref float best)
        {
            Vector3 m = origin - c;
            float bq = Vector3.Dot(m, direction);
            float cq = Vector3.Dot(m, m) - r * r;
            if (cq > 0f && bq > 0f) return;
            float disc = bq * bq - cq;
            if (disc < 0f) return;
            float t = Mathf.Max(0f, -bq - MathF.Sqrt(disc));
            if (t < best) best = t;
        }

        static void RayCylinder(Vector3 origin, Vector3 direction, Vector3 a, Vector3 b, float r, ref float best)
        {
            Vector3 axis = b - a;
            float length = axis.magnitude;
            axis /= length;
            Vector3 m = origin - a;
            Vector3 dPerp = direction - axis * Vector3.Dot(direction, axis);
            Vector3 mPerp = m - axis * Vector3.Dot(m, axis);
            float qa = Vector3.Dot(dPerp, dPerp);
            if (qa < 1e-12f) return;
            float qb = Vector3.Dot(mPerp, dPerp);
            float qc = Vector3.Dot(mPerp, mPerp) - r * r;
            float disc = qb * qb - qa * qc;
            if (disc < 0f) return;
            float t = (-qb - MathF.Sqrt(disc)) / qa;
            if (t < 0f) return;
            float along = Vector3.Dot(m + direction * t, axis);
            if (along < 0f || along > length) return;
            if (t < best) best = t;
        }
    }
}

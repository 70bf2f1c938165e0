using System;
using UnityEngine;

namespace BelraLix
{
    /// <summary>Projects plane pixels exactly enough for device-integer image sizing.</summary>
    internal static class RasterProjection
    {
        /// <summary>
        /// These are shared scratch buffers: every call overwrites polygon. A quad clipped by six
        /// planes gains at most one vertex per plane, so 10 vertices fit in 16.
        /// </summary>
        static readonly Plane[] planes = new Plane[6];
        static readonly Vector2[] polygon = new Vector2[16];
        static readonly Vector2[] clipped = new Vector2[16];

        /// <summary>Clips each eye's plane quad against that eye's 3D frustum, not
        /// its viewport: an image must cover every pixel the eye rasterizes.
        ///
        /// <paramref name="origin"/> is the plane point at the lower-left clip corner:
        /// set when the plane's projection has no rotation or perspective along X,Y,
        /// else zero; stereo cameras leave it zero.</summary>
        internal static bool CameraRect(Camera camera, Transform plane, Rect output, out Rect visible,
            out Vector2 density, out Vector2 origin)
        {
            visible = Rect.zero;
            density = Vector2.zero;
            origin = Vector2.zero;
            // In stereo, both eyes union into visible and take the larger density; origin stays
            // zero.
            if (camera.stereoEnabled)
            {
                Accumulate(camera.GetStereoProjectionMatrix(Camera.StereoscopicEye.Left) *
                    camera.GetStereoViewMatrix(Camera.StereoscopicEye.Left),
                    camera.pixelRect, plane, output, ref visible, ref density, out _);
                Accumulate(camera.GetStereoProjectionMatrix(Camera.StereoscopicEye.Right) *
                    camera.GetStereoViewMatrix(Camera.StereoscopicEye.Right),
                    camera.pixelRect, plane, output, ref visible, ref density, out _);
                // A false result means neither eye sees any area of the plane.
                return visible.width > 0f && visible.height > 0f && density.x > 0f && density.y > 0f;

            }

            Accumulate(camera.projectionMatrix * camera.worldToCameraMatrix,
                camera.pixelRect, plane, output, ref visible, ref density, out origin);
            return visible.width > 0f && visible.height > 0f && density.x > 0f && density.y > 0f;
        }

        /// <summary>
        /// The worst-case device-pixel density of the plane's whole projected quad,
        /// with w held no lower than its value at the near clip plane. Unlike
        /// CameraRect this ignores the frustum clip.
        /// </summary>
        internal static Vector2 UnclippedDensity(Camera camera, Transform plane, Rect output)
        {
            // Density reads the first four polygon entries as the unclipped quad.
            polygon[0] = new Vector2(output.xMin, output.yMin);
            polygon[1] = new Vector2(output.xMax, output.yMin);
            polygon[2] = new Vector2(output.xMax, output.yMax);
            polygon[3] = new Vector2(output.xMin, output.yMax);
            if (camera.stereoEnabled)
            {
                // Each eye's density is taken separately; the image keeps their
                // componentwise maximum.
                return Vector2.Max(
                    EyeDensity(camera.GetStereoProjectionMatrix(Camera.StereoscopicEye.Left),
                        camera.GetStereoViewMatrix(Camera.StereoscopicEye.Left), camera, plane),
                    EyeDensity(camera.GetStereoProjectionMatrix(Camera.StereoscopicEye.Right),
                        camera.GetStereoViewMatrix(Camera.StereoscopicEye.Right), camera, plane));
            }

            return EyeDensity(camera.projectionMatrix, camera.worldToCameraMatrix, camera, plane);
        }

        static Vector2 EyeDensity(Matrix4x4 projection, Matrix4x4 view, Camera camera, Transform plane) =>
            Density(projection * view * plane.localToWorldMatrix,
                camera.pixelRect, 4, Math.Abs(projection.m33 - (double)projection.m32 * camera.nearClipPlane));

        static void Accumulate(Matrix4x4 worldToClip, Rect pixels, Transform plane, Rect output,
            ref Rect visible, ref Vector2 density, out Vector2 origin)
        {
            origin = Vector2.zero;
            var canvasToWorld = plane.localToWorldMatrix;
            var toClip = worldToClip * canvasToWorld;
            // Unity's frustum plane normals point inward, so vertices with distance >= 0 are kept.
            GeometryUtility.CalculateFrustumPlanes(worldToClip, planes);
            polygon[0] = new Vector2(output.xMin, output.yMin);
            polygon[1] = new Vector2(output.xMax, output.yMin);
            polygon[2] = new Vector2(output.xMax, output.yMax);
            polygon[3] = new Vector2(output.xMin, output.yMax);
            int count = 4;
            // On the plane's z = 0 surface, a plane distance is linear in (x, y), namely dr·x +
            // du·y + d0. This lets clipping run in 2D plane coordinates without transforming each
            // vertex.
            var right = canvasToWorld.MultiplyVector(Vector3.right);
            var up = canvasToWorld.MultiplyVector(Vector3.up);
            var origin0 = canvasToWorld.MultiplyPoint3x4(Vector3.zero);
            // This is Sutherland–Hodgman clipping, one frustum plane per pass; it stops early once
            // the polygon is empty.
            for (int i = 0; i < planes.Length && count > 0; i++)
            {
                float dr = Vector3.Dot(planes[i].normal, right), du = Vector3.Dot(planes[i].normal, up);
                float d0 = planes[i].GetDistanceToPoint(origin0);
                int size = 0;
                var previous = polygon[count - 1];
                float previousDistance = dr * previous.x + du * previous.y + d0;
                for (int j = 0; j < count; j++)
                {
                    var current = polygon[j];
                    float distance = dr * current.x + du * current.y + d0;
                    // When an edge crosses the plane, the crossing point at t = d_prev / (d_prev -
                    // d) is inserted before deciding whether to keep the current vertex.
                    if ((distance >= 0f) != (previousDistance >= 0f))
                        clipped[size++] = Vector2.LerpUnclamped(previous, current, previousDistance / (previousDistance - distance));

                    if (distance >= 0f) clipped[size++] = current;
                    previous = current;
                    previousDistance = distance;
                }
                count = size;
                for (int j = 0; j < count; j++) polygon[j] = clipped[j];
            }
            // Below three vertices nothing is visible, and visible and density stay as they were.
            if (count < 3) return;
            var low = polygon[0];
            var high = low;
            for (int i = 1; i < count; i++)
            {
                low = Vector2.Min(low, polygon[i]);
                high = Vector2.Max(high, polygon[i]);
            }
            visible = ImageBounds.Union(visible, new Rect(low, high - low));
            // Density is taken over the clipped polygon only, so parts outside the frustum cannot
            // inflate it.
            density = Vector2.Max(density, Density(toClip, pixels, count, 0d));
            // With no perspective or rotation, clip x is m00·x + m03 and w is m33. Solving clip x
            // = -w gives the plane x at the left clip edge; y is solved the same way.
            if (toClip.m30 == 0f && toClip.m31 == 0f && toClip.m01 == 0f && toClip.m10 == 0f &&
                toClip.m00 != 0f && toClip.m11 != 0f)
                origin = new Vector2(
                    (-toClip.m33 - toClip.m03) / toClip.m00,
                    (-toClip.m33 - toClip.m13) / toClip.m11);
        }

        /// <summary>The worst device-pixel density over the first <paramref name="count"/>
        /// polygon points. A point (x, y) has W = m30·x + m31·y + m33 and
        /// Clip_X = m00·x + m01·y + m03, so its device position changes along each
        /// plane axis by 0.5·width·(W·Clip_X' − Clip_X·W')/W².</summary>
        static Vector2 Density(Matrix4x4 toClip, Rect pixels, int count, double minimumW)
        {
            double closest = double.PositiveInfinity;
            bool behind = false, inFront = false;
            double longitudinal = 0d, transverse = 0d;

            for (int i = 0; i < count; i++)
            {
                var point = polygon[i];
                double w = (double)toClip[3, 0] * point.x + (double)toClip[3, 1] * point.y + toClip[3, 3];
                // If one point has w <= 0 and another w >= 0, the polygon straddles w = 0.
                behind |= w <= 0d;
                inFront |= w >= 0d;

                double x = (double)toClip[0, 0] * point.x + (double)toClip[0, 1] * point.y + toClip[0, 3];
                double y = (double)toClip[1, 0] * point.x + (double)toClip[1, 1] * point.y + toClip[1, 3];
                closest = Math.Min(closest, Math.Abs(w));
                // These are derivative numerators from the summary formula; 0.5·width maps clip
                // units to device pixels.
                double xx = (toClip[0, 0] * w - x * toClip[3, 0]) * pixels.width * 0.5;
                double yx = (toClip[1, 0] * w - y * toClip[3, 0]) * pixels.height * 0.5;
                double xy = (toClip[0, 1] * w - x * toClip[3, 1]) * pixels.width * 0.5;
                double yy = (toClip[1, 1] * w - y * toClip[3, 1]) * pixels.height * 0.5;
                // The largest numerator is divided by the smallest |w|, which gives an upper bound
                // rather than the density at any single point.
                longitudinal = Math.Max(longitudinal, Math.Sqrt(xx * xx + yx * yx));
                transverse = Math.Max(transverse, Math.Sqrt(xy * xy + yy * yy));
            }
            if (behind && inFront) closest = 0d;

            // A polygon straddling w = 0 has no bound of its own; the caller's
            // minimum w supplies one.
            closest = Math.Max(minimumW, closest);
            return new Vector2(
                (float)(longitudinal / (closest * closest)),
                (float)(transverse / (closest * closest)));
        }
    }
}

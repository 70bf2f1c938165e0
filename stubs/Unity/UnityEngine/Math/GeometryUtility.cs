// Stand-in for UnityEngine.GeometryUtility (Unity engine core module); written from Unity's documentation and this project's callers, not Unity's code.
using System;

namespace UnityEngine
{
    /// <summary>Frustum plane extraction.</summary>
    public static class GeometryUtility
    {
        /// <summary>
        /// Fills six planes (left, right, bottom, top, near, far) of the frustum of a world to
        /// clip space matrix (OpenGL clip space); the normals point into the frustum.
        /// </summary>
        public static void CalculateFrustumPlanes(Matrix4x4 worldToProjectionMatrix, Plane[] planes)
        {
            if (planes == null) throw new ArgumentNullException(nameof(planes));
            if (planes.Length != 6) throw new ArgumentException("Planes array must be of length 6.", nameof(planes));
            Vector4 r0 = worldToProjectionMatrix.GetRow(0);
            Vector4 r1 = worldToProjectionMatrix.GetRow(1);
            Vector4 r2 = worldToProjectionMatrix.GetRow(2);
            Vector4 r3 = worldToProjectionMatrix.GetRow(3);
            planes[0] = FromCoefficients(r3 + r0);
            planes[1] = FromCoefficients(r3 - r0);
            planes[2] = FromCoefficients(r3 + r1);
            planes[3] = FromCoefficients(r3 - r1);
            planes[4] = FromCoefficients(r3 + r2);
            planes[5] = FromCoefficients(r3 - r2);
        }

        /// <summary>The six planes of the camera's frustum, from its projection and world to camera matrices.</summary>
        public static void CalculateFrustumPlanes(Camera camera, Plane[] planes)
        {
            if (camera == null) throw new ArgumentNullException(nameof(camera));
            CalculateFrustumPlanes(camera.projectionMatrix * camera.worldToCameraMatrix, planes);
        }

        /// <summary>Plane a*x + b*y + c*z + d = 0 scaled so that (a, b, c) is a unit normal.</summary>
        static Plane FromCoefficients(Vector4 c)
        {
            Vector3 n = new Vector3(c.x, c.y, c.z);
            float length = n.magnitude;
            if (length <= 0f) return new Plane(Vector3.zero, 0f);
            return new Plane(n / length, c.w / length);
        }
    }
}

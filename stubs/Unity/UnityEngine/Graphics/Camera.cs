// Stand-in for UnityEngine.Camera (Unity engine core module); written from Unity's documentation and this
// project's callers, not Unity's code. It renders nothing; its matrices follow its transform and settings, and it
// maps between world, screen and viewport points through them over its pixel rect, the whole screen.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        float? m_Aspect;
        Matrix4x4? m_Projection;

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;

        /// <summary>Cameras with a higher depth render later, on top.</summary>
        public float depth { get; set; }

        /// <summary>The layers the camera renders, one bit per layer; every layer by default.</summary>
        public int cullingMask { get; set; } = -1;

        /// <summary>The display the camera renders to.</summary>
        public int targetDisplay { get; set; }

        /// <summary>Where on the screen the camera renders, in pixels: the whole screen.</summary>
        public Rect pixelRect => new Rect(0f, 0f, Screen.width, Screen.height);

        /// <summary>The first enabled camera tagged MainCamera, or null.</summary>
        public static Camera main
        {
            get
            {
                var cameras = new List<Camera>();
                World.FindAll(cameras, false);
                foreach (Camera camera in cameras)
                    if (camera.isActiveAndEnabled && camera.tag == "MainCamera") return camera;
                return null;
            }
        }

        /// <summary>Width over height of the screen, unless set.</summary>
        public float aspect
        {
            get => m_Aspect ?? (float)Screen.width / Screen.height;
            set => m_Aspect = value;
        }

        public Matrix4x4 projectionMatrix
        {
            get => m_Projection ?? Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
            set => m_Projection = value;
        }

        /// <summary>World to camera space, where the camera looks down -z as in OpenGL; the transform's scale is left out.</summary>
        public Matrix4x4 worldToCameraMatrix => Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;

        public Matrix4x4 cameraToWorldMatrix => worldToCameraMatrix.inverse;

        /// <summary>A world point in screen pixels; z is its distance in front of the camera, in world units.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 view = worldToCameraMatrix.MultiplyPoint3x4(position);
            Vector3 ndc = projectionMatrix.MultiplyPoint(view);
            Rect pixels = pixelRect;
            return new Vector3(pixels.x + (ndc.x + 1f) * 0.5f * pixels.width, pixels.y + (ndc.y + 1f) * 0.5f * pixels.height, -view.z);
        }

        /// <summary>A screen point in viewport space: (0, 0) at the pixel rect's bottom left, (1, 1) at its top right; z is kept.</summary>
        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect pixels = pixelRect;
            return new Vector3((position.x - pixels.x) / pixels.width, (position.y - pixels.y) / pixels.height, position.z);
        }

        /// <summary>The ray from the near plane through a screen point; the screen point's z is ignored.</summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            Rect pixels = pixelRect;
            float x = (pos.x - pixels.x) / pixels.width * 2f - 1f;
            float y = (pos.y - pixels.y) / pixels.height * 2f - 1f;
            Matrix4x4 clipToWorld = (projectionMatrix * worldToCameraMatrix).inverse;
            Vector3 near = clipToWorld.MultiplyPoint(new Vector3(x, y, -1f));
            Vector3 far = clipToWorld.MultiplyPoint(new Vector3(x, y, 1f));
            return new Ray(near, far - near);
        }
    }
}

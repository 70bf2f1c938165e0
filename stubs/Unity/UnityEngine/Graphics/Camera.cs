// Stand-in for UnityEngine.Camera (Unity engine core module); written from Unity's documentation and this
// project's callers, not Unity's code. Its matrices follow its transform and settings, and it maps between world,
// screen and viewport points through them over its pixel rect: its target texture, else the whole screen. It draws
// no scene. It is no stereo camera, so each eye sees what the camera sees. When the cameras render, after the
// canvases' willRenderCanvases in the stand-in host's frame (StandIn.Host) and in instance id order, an enabled camera
// raises RenderPipelineManager.beginCameraRendering, then executes the command buffers attached to it in the order of
// their camera events, or under the Universal pipeline its renderer's passes enqueued that frame
// (UnityEngine.Rendering.Universal.ScriptableRenderer).
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace UnityEngine
{
    /// <summary>What a camera renders for.</summary>
    public enum CameraType { Game = 1, SceneView = 2, Preview = 4, VR = 8, Reflection = 16 }

    public sealed class Camera : Behaviour
    {
        float? m_Aspect;
        Matrix4x4? m_Projection;
        readonly SortedDictionary<CameraEvent, List<CommandBuffer>> m_CommandBuffers = new SortedDictionary<CameraEvent, List<CommandBuffer>>();

        public enum StereoscopicEye { Left = 0, Right = 1 }

        /// <summary>Whether the camera may render into a high dynamic range target.</summary>
        public bool allowHDR { get; set; } = true;

        /// <summary>The texture the camera renders into; null for the screen.</summary>
        public RenderTexture targetTexture { get; set; }

        public CameraType cameraType { get; set; } = CameraType.Game;

        /// <summary>Whether the camera renders for two eyes; never, in the stand-in.</summary>
        public bool stereoEnabled => false;

        public int pixelWidth => (int)pixelRect.width;
        public int pixelHeight => (int)pixelRect.height;

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;

        /// <summary>Cameras with a higher depth render later, on top.</summary>
        public float depth { get; set; }

        /// <summary>The layers the camera renders, one bit per layer; every layer by default.</summary>
        public int cullingMask { get; set; } = -1;

        /// <summary>The display the camera renders to.</summary>
        public int targetDisplay { get; set; }

        /// <summary>Where the camera renders, in pixels: the whole target texture, else the whole screen.</summary>
        public Rect pixelRect => targetTexture != null
            ? new Rect(0f, 0f, targetTexture.width, targetTexture.height)
            : new Rect(0f, 0f, Screen.width, Screen.height);

        /// <summary>The number of enabled cameras.</summary>
        public static int allCamerasCount
        {
            get
            {
                int count = 0;
                foreach (Camera camera in Object.FindObjectsByType<Camera>(FindObjectsSortMode.InstanceID))
                    if (camera.isActiveAndEnabled) count++;
                return count;
            }
        }

        /// <summary>Fills the array with the enabled cameras, as many as fit, in instance id order; gives how many it wrote.</summary>
        public static int GetAllCameras(Camera[] cameras)
        {
            if (cameras == null) throw new ArgumentNullException(nameof(cameras));
            int count = 0;
            foreach (Camera camera in Object.FindObjectsByType<Camera>(FindObjectsSortMode.InstanceID))
            {
                if (count == cameras.Length) break;
                if (camera.isActiveAndEnabled) cameras[count++] = camera;
            }
            return count;
        }

        /// <summary>The projection of one eye; a camera that is no stereo camera gives its own.</summary>
        public Matrix4x4 GetStereoProjectionMatrix(StereoscopicEye eye) => projectionMatrix;

        /// <summary>The world to eye matrix; a camera that is no stereo camera gives its own world to camera matrix.</summary>
        public Matrix4x4 GetStereoViewMatrix(StereoscopicEye eye) => worldToCameraMatrix;

        /// <summary>Attaches the buffer to run at the event each time the camera renders (built-in pipeline).</summary>
        public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer)
        {
            if (buffer == null) throw new ArgumentNullException(nameof(buffer));
            if (!m_CommandBuffers.TryGetValue(evt, out List<CommandBuffer> buffers)) m_CommandBuffers.Add(evt, buffers = new List<CommandBuffer>());
            buffers.Add(buffer);
        }

        /// <summary>Detaches the buffer from the event; one that is not attached there is ignored.</summary>
        public void RemoveCommandBuffer(CameraEvent evt, CommandBuffer buffer)
        {
            if (m_CommandBuffers.TryGetValue(evt, out List<CommandBuffer> buffers)) buffers.Remove(buffer);
        }

        /// <summary>Renders the enabled cameras, for the host's frame.</summary>
        internal static void RenderAll()
        {
            foreach (Camera camera in Object.FindObjectsByType<Camera>(FindObjectsSortMode.InstanceID))
            {
                if (!camera.isActiveAndEnabled) continue;
                try
                {
                    RenderPipelineManager.BeginCameraRendering(camera);
                    camera.RenderFrame();
                }
                catch (Exception e) { Debug.LogException(e, camera); }
            }
        }

        void RenderFrame()
        {
            // A destroyed asset counts as none, as Unity's == null has it.
            var universal = GraphicsSettings.currentRenderPipeline as UniversalRenderPipelineAsset;
            if (universal != null)
            {
                UniversalRenderPipelineAsset.RendererOf(this).RenderCamera(this);
                return;
            }
            // The built-in pipeline: the attached buffers in event order, each executed on the camera's target.
            foreach (KeyValuePair<CameraEvent, List<CommandBuffer>> attached in m_CommandBuffers)
                foreach (CommandBuffer buffer in attached.Value.ToArray())
                    buffer.Execute(targetTexture, this);
        }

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

        /// <summary>Width over height of the pixel rect, unless set.</summary>
        public float aspect
        {
            get => m_Aspect ?? pixelRect.width / pixelRect.height;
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

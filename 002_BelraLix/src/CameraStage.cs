using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.RenderGraphModule;
using UnityEngine.Rendering.Universal;

namespace BelraLix
{
    /// <summary>
    /// The camera image a canvas reads, and the placement and composition of the canvases that read it.
    ///
    /// Everything a canvas draws goes into one RenderTexture the size of the camera's viewport. When any of the
    /// frame's recorders reads the image, the camera's own image is copied in first. Every canvas and pass enqueued
    /// for the frame is then recorded over it, in the order it was enqueued.
    ///
    /// World space canvases sit in the camera's own view, ahead of its post processing. Screen Space - Overlay
    /// canvases sit after it, on the last camera stacked over the display's deepest base camera.
    ///
    /// The built-in pipeline gets a command buffer on the camera and the Universal pipeline a render pass, so no
    /// capture camera renders the scene a second time.
    /// </summary>
    internal sealed partial class CameraStage
    {
        /// <summary>
        /// One stage per camera and side of post processing. It is kept across frames while some
        /// canvas uses it, so its texture and command buffer are reused.
        /// </summary>
        private static readonly List<CameraStage> stages = new();
        /// <summary>
        /// Cached so every Toggle call passes the same delegate instance without allocating a new
        /// one.
        /// </summary>
        private static readonly Action publish = Publish;
        private static TickHandle renderingHandle;

        private readonly List<Action<CommandBuffer>> work = new();
        private readonly RenderSurface surface;
        private bool used;
        private bool copiesImage;

        private Camera Camera { get; }

        private bool AfterPostProcessing { get; }

        internal bool Hdr { get; private set; }

        internal RenderTexture Texture => surface.Texture;

        internal Matrix4x4 WorldToTexture { get; private set; }

        /// <summary>
        /// Clears each stage's plan for the new frame but keeps the stage itself. Overlay cameras
        /// are picked afresh each frame.
        /// </summary>
        internal static void BeginPlanning()
        {
            overlayCameras.Clear();
            for (var i = 0; i < stages.Count; i++)
            {
                var stage = stages[i];
                stage.work.Clear();
                stage.used = false;
                stage.copiesImage = false;
            }
        }

        internal static void EndPlanning()
        {
            // Walks backwards so RemoveAt does not skip the stage after a removed one.
            for (var i = stages.Count - 1; i >= 0; i--)
            {
                var stage = stages[i];
                // A stage no canvas resolved this frame, or whose camera was destroyed, is
                // released.
                if (!stage.used || stage.Camera == null)
                {
                    stage.Release();
                    stages.RemoveAt(i);
                }
            }
            // The rendering callback stays registered only while a stage exists.
            CoreLoop.Rendering.Toggle(ref renderingHandle, publish, stages.Count > 0);
        }

        /// <summary>
        /// Throws under any pipeline but the two supported. Gives null when there is no camera to
        /// draw over.
        /// </summary>
        internal static CameraStage Resolve(Canvas root)
        {
            if (!BelraLixRenderPipeline.IsBuiltin && !BelraLixRenderPipeline.IsUrp)
                throw new NotSupportedException(
                    $"Canvas '{root.name}' reads the camera image, which the Universal and Built-in render " +
                    $"pipelines provide; the active pipeline does not.");
            var overlay = CanvasUtil.IsOverlay(root);
            var camera = overlay ? OverlayCamera(root.targetDisplay) : BelraLixRaycaster.EventCameraOf(root);
            if (camera == null)
                return null;
            // Checked on every resolve, so a canvas fails before its stage is prepared.
            if (!overlay && BelraLixRenderPipeline.IsUrp)
                UniversalRequireImageBeneath(root, camera);
            var stage = default(CameraStage);
            for (var i = 0; i < stages.Count && stage == null; i++)
            {
                // The same camera can hold two stages, one before and one after post processing.
                if (stages[i].Camera == camera && stages[i].AfterPostProcessing == overlay)
                    stage = stages[i];
            }
            if (stage == null)
                stages.Add(stage = new CameraStage(camera, overlay));
            // Prepare runs once per frame, on the first resolve, so the texture follows viewport
            // size changes.
            if (!stage.used)
            {
                stage.used = true;
                stage.Prepare();
            }
            return stage;
        }

        internal void Enqueue(Action<CommandBuffer> recorder, bool readsImage = false)
        {
            work.Add(recorder);
            // Sticky for the frame: once any recorder reads the image, the whole stage copies it
            // first.
            copiesImage |= readsImage;
        }

        private CameraStage(Camera camera, bool afterPostProcessing)
        {
            Camera = camera;
            AfterPostProcessing = afterPostProcessing;
            surface = new RenderSurface("BelraLix camera stage of " + camera.name);
        }

        /// <summary> Allocates the texture to this frame's camera. </summary>
        private void Prepare()
        {
            var area = Camera.pixelRect;
            // An overlay stage is never HDR. A world space one needs the camera, the Universal
            // asset if active, and ARGBHalf support.
            var hdr = !AfterPostProcessing && Camera.allowHDR;
            if (hdr && BelraLixRenderPipeline.IsUrp)
                UniversalHdr(ref hdr);
            Hdr = hdr && SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.ARGBHalf);
            // Clamped to 1 so a collapsed viewport still gets a valid texture.
            surface.Allocate(new Vector2Int(Mathf.Max(1, Camera.pixelWidth), Mathf.Max(1, Camera.pixelHeight)), Hdr);
            // Overlay maps pixels to 0..1 over the viewport: for area (100, 50, 800, 600), pixel
            // (500, 350) gives (0.5, 0.5). World space maps clip space to 0..1 after dividing by
            // w, so NDC x of -1 gives 0 and 1 gives 1.
            WorldToTexture = AfterPostProcessing
                ? Matrix4x4.Scale(new Vector3(1f / area.width, 1f / area.height, 1f)) *
                  Matrix4x4.Translate(new Vector3(-area.x, -area.y, 0))
                : Matrix4x4.Translate(new Vector3(0.5f, 0.5f, 0)) * Matrix4x4.Scale(new Vector3(0.5f, 0.5f, 1f)) *
                  Camera.projectionMatrix * Camera.worldToCameraMatrix;
        }

        private static void Publish()
        {
            for (var i = 0; i < stages.Count; i++)
            {
                var stage = stages[i];
                // Publish runs for every rendering camera. Only that camera's stages record, and a
                // stage without a texture is skipped.
                if (stage.Camera != CoreLoop.RenderingCamera || stage.Texture == null)
                    continue;
                if (BelraLixRenderPipeline.IsBuiltin)
                    stage.PublishBuiltin();
                else if (BelraLixRenderPipeline.IsUrp && stage.work.Count > 0)
                    stage.EnqueueUniversal();
            }
        }

        /// <summary>
        /// Records every canvas and pass planned for the texture, in the order they were enqueued.
        /// The caller has already bound the texture and, where a canvas reads it, copied the camera's own image in
        /// behind the canvases.
        /// </summary>
        private void Record(CommandBuffer commands)
        {
            // Read now but restored by the buffer after the recorders, which may change the global
            // ZTest mode.
            var zTest = Shader.GetGlobalFloat(CanvasShaderIds.GuiZTestMode);
            RenderSurface.Recording = true;
            try
            {
                // Each recorder's exception is logged and the rest still record; the finally
                // clears Recording even if logging throws.
                for (var i = 0; i < work.Count; i++)
                {
                    try
                    {
                        work[i](commands);
                    }
                    catch (Exception exception)
                    {
                        Debug.LogException(exception);
                    }
                }
            }
            finally
            {
                RenderSurface.Recording = false;
            }
            commands.SetGlobalFloat(CanvasShaderIds.GuiZTestMode, zTest);
        }

        /// <summary>
        /// The camera every overlay canvas on <paramref name="display"/> is drawn over: the last active camera
        /// stacked over the deepest base game camera rendering to that display. No camera gives null.
        /// </summary>
        private static Camera OverlayCamera(int display)
        {
            // The cache holds null too, so a display with no camera is searched once per frame.
            if (overlayCameras.TryGetValue(display, out var camera))
                return camera;
            for (int count = FrameCameras.Gather(), i = 0; i < count; i++)
            {
                var candidate = FrameCameras.CameraAt(i);
                if (candidate == null || !candidate.isActiveAndEnabled || candidate.targetTexture != null ||
                    candidate.targetDisplay != display || candidate.cameraType != CameraType.Game ||
                    !IsBaseCamera(candidate))
                    continue;
                // Highest depth wins; with ties, the camera gathered last.
                if (camera == null || candidate.depth >= camera.depth)
                    camera = candidate;
            }
            if (camera != null)
                camera = LastInStack(camera);
            overlayCameras.Add(display, camera);
            return camera;
        }

        private void Release()
        {
            work.Clear();
            ReleaseBuiltin();
            // The command buffer is detached before the surface is disposed.
            surface.Dispose();
        }

        internal static void ReleaseAll()
        {
            for (var i = 0; i < stages.Count; i++)
                stages[i].Release();
            stages.Clear();
            CoreLoop.Rendering.Toggle(ref renderingHandle, publish, false);
        }
    }
}

// Stand-in for the Universal Render Pipeline package (UnityEngine.Rendering.Universal: UniversalRenderPipelineAsset,
// ScriptableRenderer, UniversalRenderer, ScriptableRenderPass, RenderPassEvent, ScriptableRenderPassInput,
// UniversalAdditionalCameraData, CameraRenderType, UniversalResourceData, UniversalCameraData); written from Unity's
// documentation and this project's callers, not Unity's code. The pipeline is active while a host sets a
// UniversalRenderPipelineAsset as GraphicsSettings.defaultRenderPipeline. It draws no scene: when a camera renders
// (UnityEngine.Camera), its renderer takes the passes enqueued for that frame, in the order of their events (in
// enqueue order within one event), gives each a render graph to record into and the frame's data, and executes the
// graph on the camera's colour target. The colour target is the camera's target texture; else, when a pass needs an
// intermediate texture or asks for the colour input, a temporary texture the size of the camera (half float when the
// camera and the asset allow HDR), which reaches no screen; else the back buffer.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering.RenderGraphModule;

namespace UnityEngine.Rendering.Universal
{
    /// <summary>Where in a camera's rendering a pass runs; the values order the passes.</summary>
    public enum RenderPassEvent
    {
        BeforeRenderingTransparents = 450,
        AfterRenderingPostProcessing = 600,
    }

    /// <summary>The camera textures a pass asks the renderer to provide.</summary>
    [Flags]
    public enum ScriptableRenderPassInput { None = 0, Depth = 1, Normal = 2, Color = 4, Motion = 8 }

    /// <summary>A base camera renders the scene; an overlay camera renders over a base camera's stack.</summary>
    public enum CameraRenderType { Base = 0, Overlay = 1 }

    public class UniversalRenderPipelineAsset : RenderPipelineAsset
    {
        UniversalRenderer m_Renderer;

        /// <summary>Whether cameras may render in high dynamic range.</summary>
        public bool supportsHDR { get; set; } = true;

        /// <summary>The default renderer of the cameras.</summary>
        public ScriptableRenderer scriptableRenderer => m_Renderer ??= new UniversalRenderer(this);

        /// <summary>The renderer a camera renders with: its additional data's, else the asset's default one.</summary>
        internal static ScriptableRenderer RendererOf(Camera camera)
        {
            var asset = (UniversalRenderPipelineAsset)GraphicsSettings.currentRenderPipeline;
            return camera.TryGetComponent(out UniversalAdditionalCameraData data) ? data.scriptableRenderer : asset.scriptableRenderer;
        }
    }

    public abstract class ScriptableRenderer
    {
        readonly List<(ScriptableRenderPass pass, int frame)> m_Queue = new List<(ScriptableRenderPass, int)>();
        readonly UniversalRenderPipelineAsset m_Asset;

        private protected ScriptableRenderer(UniversalRenderPipelineAsset asset) => m_Asset = asset;

        /// <summary>Adds the pass to the camera rendering this frame.</summary>
        public void EnqueuePass(ScriptableRenderPass pass)
        {
            if (pass == null) throw new ArgumentNullException(nameof(pass));
            m_Queue.Add((pass, Time.frameCount));
        }

        /// <summary>Renders the camera with the passes enqueued this frame; older ones are dropped.</summary>
        internal void RenderCamera(Camera camera)
        {
            var passes = new List<ScriptableRenderPass>();
            foreach ((ScriptableRenderPass pass, int frame) in m_Queue)
                if (frame == Time.frameCount) passes.Add(pass);
            m_Queue.Clear();
            if (passes.Count == 0) return;
            // List.Sort is not stable, so the enqueue order breaks ties.
            var order = new List<ScriptableRenderPass>(passes);
            passes.Sort((a, b) => a.renderPassEvent != b.renderPassEvent
                ? a.renderPassEvent.CompareTo(b.renderPassEvent)
                : order.IndexOf(a).CompareTo(order.IndexOf(b)));

            RenderTexture color = camera.targetTexture, intermediate = null;
            if (color == null && passes.Exists(p => p.requiresIntermediateTexture || (p.input & ScriptableRenderPassInput.Color) != 0))
            {
                bool hdr = camera.allowHDR && m_Asset.supportsHDR;
                color = intermediate = RenderTexture.GetTemporary(Mathf.Max(1, camera.pixelWidth), Mathf.Max(1, camera.pixelHeight), 24,
                    hdr ? RenderTextureFormat.ARGBHalf : RenderTextureFormat.ARGB32);
            }
            try
            {
                var graph = new RenderGraph();
                var frameData = new ContextContainer();
                var resources = frameData.Get<UniversalResourceData>();
                resources.activeColorTexture = new TextureHandle(new RTHandle(color));
                resources.isActiveTargetBackBuffer = color == null;
                frameData.Get<UniversalCameraData>().camera = camera;
                foreach (ScriptableRenderPass pass in passes)
                {
                    pass.RecordRenderGraph(graph, frameData);
                    graph.Execute(color, camera);
                }
            }
            finally
            {
                if (intermediate != null) RenderTexture.ReleaseTemporary(intermediate);
            }
        }
    }

    /// <summary>The Universal pipeline's forward renderer.</summary>
    public sealed class UniversalRenderer : ScriptableRenderer
    {
        internal UniversalRenderer(UniversalRenderPipelineAsset asset) : base(asset) { }
    }

    public abstract class ScriptableRenderPass
    {
        internal ScriptableRenderPassInput input;

        public RenderPassEvent renderPassEvent { get; set; }

        /// <summary>Whether the pass needs the camera to render into an intermediate texture rather than the back buffer.</summary>
        public bool requiresIntermediateTexture { get; set; }

        /// <summary>The camera textures the pass reads.</summary>
        public void ConfigureInput(ScriptableRenderPassInput passInput) => input = passInput;

        /// <summary>Records the pass into the camera's render graph.</summary>
        public virtual void RecordRenderGraph(RenderGraph renderGraph, ContextContainer frameData) { }
    }

    [DisallowMultipleComponent]
    [RequireComponent(typeof(Camera))]
    public class UniversalAdditionalCameraData : MonoBehaviour
    {
        readonly List<Camera> m_Cameras = new List<Camera>();

        public CameraRenderType renderType { get; set; } = CameraRenderType.Base;

        /// <summary>The overlay cameras stacked over a base camera, in order; null for an overlay camera.</summary>
        public List<Camera> cameraStack => renderType == CameraRenderType.Base ? m_Cameras : null;

        /// <summary>The renderer the camera renders with: the pipeline asset's default one.</summary>
        public ScriptableRenderer scriptableRenderer =>
            (GraphicsSettings.currentRenderPipeline as UniversalRenderPipelineAsset)?.scriptableRenderer;
    }

    /// <summary>The textures of the camera rendering.</summary>
    public class UniversalResourceData : ContextItem
    {
        /// <summary>The colour target the camera renders into now.</summary>
        public TextureHandle activeColorTexture { get; internal set; }

        /// <summary>Whether that target is the back buffer, which cannot be read.</summary>
        public bool isActiveTargetBackBuffer { get; internal set; }
    }

    /// <summary>The camera rendering and its matrices.</summary>
    public class UniversalCameraData : ContextItem
    {
        public Camera camera;

        public Matrix4x4 GetViewMatrix(int viewIndex = 0) => camera.worldToCameraMatrix;

        public Matrix4x4 GetProjectionMatrix(int viewIndex = 0) => camera.projectionMatrix;
    }
}

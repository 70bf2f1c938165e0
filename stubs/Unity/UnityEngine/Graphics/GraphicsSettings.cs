// Stand-in for UnityEngine.Rendering.GraphicsSettings and RenderPipelineAsset (Unity engine core module); written from
// Unity's documentation and this project's callers, not Unity's code. The active render pipeline is the asset a host
// sets as the default one; none (null) means the built-in pipeline.
namespace UnityEngine.Rendering
{
    /// <summary>The asset that defines a scriptable render pipeline.</summary>
    public abstract class RenderPipelineAsset : ScriptableObject
    {
    }

    public sealed class GraphicsSettings : Object
    {
        GraphicsSettings() { }

        /// <summary>The pipeline asset in the project's graphics settings; null for the built-in pipeline.</summary>
        public static RenderPipelineAsset defaultRenderPipeline { get; set; }

        /// <summary>The pipeline in use: the default one, as the stand-in has no quality-level override.</summary>
        public static RenderPipelineAsset currentRenderPipeline => defaultRenderPipeline;
    }
}

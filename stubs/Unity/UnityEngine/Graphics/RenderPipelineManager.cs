// Stand-in for UnityEngine.Rendering.RenderPipelineManager and ScriptableRenderContext (Unity engine core module);
// written from Unity's documentation and this project's callers, not Unity's code. The stand-in raises
// beginCameraRendering before each camera it renders (UnityEngine.Camera), under the built-in pipeline as well as
// under the Universal one, since both are its own; its context records nothing.
using System;

namespace UnityEngine.Rendering
{
    public struct ScriptableRenderContext { }

    public static class RenderPipelineManager
    {
        public static event Action<ScriptableRenderContext, Camera> beginCameraRendering;

        internal static void BeginCameraRendering(Camera camera) => beginCameraRendering?.Invoke(default, camera);
    }
}

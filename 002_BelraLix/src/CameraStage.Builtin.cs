using UnityEngine;
using UnityEngine.Rendering;

namespace BelraLix
{
    internal sealed partial class CameraStage
    {
        private CommandBuffer builtin;

        /// <summary>
        /// At <see cref="CameraEvent.BeforeForwardAlpha"/> the camera's opaque image is in the render target and
        /// neither its transparents nor its image effects have run. At <see cref="CameraEvent.AfterEverything"/>,
        /// when <see cref="AfterPostProcessing"/>, everything has.
        /// </summary>
        private CameraEvent BuiltinEvent => AfterPostProcessing
            ? CameraEvent.AfterEverything
            : CameraEvent.BeforeForwardAlpha;

        private void PublishBuiltin()
        {
            // Attached once and cleared each publish, so the camera keeps one buffer for the
            // stage's lifetime.
            if (builtin == null)
            {
                builtin = new CommandBuffer { name = "BelraLix camera stage" };
                Camera.AddCommandBuffer(BuiltinEvent, builtin);
            }
            // Cleared before the early return so a frame with no work does not replay the last
            // frame's commands.
            builtin.Clear();
            if (work.Count == 0)
                return;
            if (copiesImage)
                builtin.Blit(BuiltinRenderTextureType.CurrentActive, Texture);
            Record(builtin);
            // Restores the camera's matrices, which recorders may have replaced.
            builtin.SetViewProjectionMatrices(Camera.worldToCameraMatrix, Camera.projectionMatrix);
        }

        private void ReleaseBuiltin()
        {
            if (builtin == null)
                return;
            // The camera may already be destroyed, and then the buffer is only released.
            if (Camera != null)
                Camera.RemoveCommandBuffer(BuiltinEvent, builtin);
            builtin.Release();
            builtin = null;
        }
    }
}

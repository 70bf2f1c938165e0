using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.RenderGraphModule;
using UnityEngine.Rendering.Universal;

namespace BelraLix
{
    internal sealed partial class CameraStage
    {
        /// <summary>
        /// Display index to overlay camera, including null. Cleared in BeginPlanning.
        /// </summary>
        private static readonly Dictionary<int, Camera> overlayCameras = new();

        private UniversalPass universal;

        /// <summary>A canvas can read the image beneath it only on a camera with a Universal renderer, not a 2D one.</summary>
        private static void UniversalRequireImageBeneath(Canvas root, Camera camera)
        {
            if (RendererOf(camera) is not UniversalRenderer)
                throw new NotSupportedException(
                    $"Canvas '{root.name}' reads the image of camera '{camera.name}' beneath it, which a 2D " +
                    $"renderer does not have: it sorts the Canvas among its sprites. A Screen Space - Overlay " +
                    $"Canvas reads the finished image.");
        }

        private static void UniversalBaseCamera(Camera camera, ref bool isBase)
        {
            // A camera without Universal data counts as a base camera.
            isBase = !camera.TryGetComponent<UniversalAdditionalCameraData>(out var data) ||
                     data.renderType == CameraRenderType.Base;
        }

        private static bool IsBaseCamera(Camera camera)
        {
            var isBase = true;
            if (BelraLixRenderPipeline.IsUrp)
                UniversalBaseCamera(camera, ref isBase);
            return isBase;
        }

        /// <summary> The last active camera still stacked over a base camera, or the base camera itself which a lone one is. </summary>
        private static Camera LastInStack(Camera camera)
        {
            var last = camera;
            if (BelraLixRenderPipeline.IsUrp)
                UniversalLastInStack(camera, ref last);
            return last;
        }

        private static void UniversalLastInStack(Camera camera, ref Camera last)
        {
            // The last active stacked camera in stack order. Without one, the base camera stays.
            if (!camera.TryGetComponent<UniversalAdditionalCameraData>(out var data) || data.cameraStack == null)
                return;
            for (var i = 0; i < data.cameraStack.Count; i++)
            {
                var stacked = data.cameraStack[i];
                if (stacked != null && stacked.isActiveAndEnabled)
                    last = stacked;
            }
        }

        private static void UniversalHdr(ref bool hdr)
        {
            // The Universal asset's HDR setting overrides the camera's allowHDR. The cast relies
            // on the pipeline being Universal.
            hdr = ((UniversalRenderPipelineAsset) GraphicsSettings.currentRenderPipeline).supportsHDR;
        }

        private void EnqueueUniversal()
        {
            var renderer = RendererOf(Camera);
            // One pass per stage, reused every frame.
            universal ??= new UniversalPass(this);
            universal.RequestCameraColor(renderer);
            renderer.EnqueuePass(universal);
        }

        private static ScriptableRenderer RendererOf(Camera camera)
        {
            // The camera's own renderer when set, else the asset's default one.
            return camera.TryGetComponent<UniversalAdditionalCameraData>(out var data) && data.scriptableRenderer !=
                   null
                ? data.scriptableRenderer
                : ((UniversalRenderPipelineAsset) GraphicsSettings.currentRenderPipeline).scriptableRenderer;
        }

        /// <summary>
        /// Records the stage into the camera's render graph. A world space stage runs before the camera's
        /// transparents and its post processing; an overlay stage runs after post processing. When a canvas reads
        /// the image, the camera's colour target is first copied into the stage's texture.
        /// </summary>
        private sealed class UniversalPass : ScriptableRenderPass
        {
            private readonly CameraStage stage;
            private RTHandle handle;
            private RenderTexture wrapped;

            internal UniversalPass(CameraStage stage)
            {
                this.stage = stage;
                renderPassEvent = stage.AfterPostProcessing
                    ? RenderPassEvent.AfterRenderingPostProcessing
                    : RenderPassEvent.BeforeRenderingTransparents;
            }

            internal void RequestCameraColor(ScriptableRenderer renderer)
            {
                // Copying needs an intermediate colour texture, not the back buffer.
                requiresIntermediateTexture = stage.copiesImage;
                // Only a renderer that is not a UniversalRenderer is asked for the colour input
                // explicitly.
                var direct = stage.copiesImage && renderer is not UniversalRenderer;
                ConfigureInput(direct ? ScriptableRenderPassInput.Color : ScriptableRenderPassInput.None);
            }

            /// <summary>
            /// The texture behind a handle that outlives the frames, so the render graph stops allocating one to
            /// draw into and back the instant it is imported. Rewraps when the texture is replaced rather than
            /// once, which a resolution change or a target reallocation would leave dangling.
            /// </summary>
            private RTHandle Target
            {
                get
                {
                    // Compared by reference, so a reallocated surface is wrapped anew.
                    if (wrapped != stage.Texture)
                    {
                        handle = RTHandles.Alloc(stage.Texture, false);
                        wrapped = stage.Texture;
                    }
                    return handle;
                }
            }

            public override void RecordRenderGraph(RenderGraph renderGraph, ContextContainer frameData)
            {
                var resources = frameData.Get<UniversalResourceData>();
                var cameraData = frameData.Get<UniversalCameraData>();
                // The back buffer cannot be read, so the whole stage is skipped for that frame,
                // not only the copy.
                if (stage.copiesImage && resources.isActiveTargetBackBuffer)
                {
                    Debug.LogException(new InvalidOperationException(
                        $"Camera '{cameraData.camera.name}' renders its camera stage into the back buffer, which " +
                        $"cannot be read."), cameraData.camera);
                    return;
                }
                using var builder = renderGraph.AddUnsafePass<PassData>("BelraLix Camera Stage", out var pass);
                pass.Stage = stage;
                // Captured at record time so the render function can restore them after the
                // recorders run.
                pass.View = cameraData.GetViewMatrix(0);
                pass.Projection = cameraData.GetProjectionMatrix(0);
                // Texture use is declared only when copying. Otherwise the pass reads and writes
                // nothing the graph tracks.
                if (stage.copiesImage)
                {
                    pass.Source = resources.activeColorTexture;
                    pass.Target = renderGraph.ImportTexture(Target);
                    builder.UseTexture(in pass.Source);
                    builder.UseTexture(in pass.Target, AccessFlags.Write);
                }
                // Its output is outside the graph, so culling would drop the pass.
                builder.AllowPassCulling(false);
                // Record changes a global float and the view and projection matrices.
                builder.AllowGlobalStateModification(true);
                // Static, so all state reaches the function through PassData and nothing is
                // captured.
                builder.SetRenderFunc(static (PassData pass, UnsafeGraphContext context) =>
                {
                    var commands = CommandBufferHelpers.GetNativeCommandBuffer(context.cmd);
                    if (pass.Stage.copiesImage)
                        Blitter.BlitCameraTexture(commands, (RTHandle) pass.Source, (RTHandle) pass.Target);
                    pass.Stage.Record(commands);
                    commands.SetViewProjectionMatrices(pass.View, pass.Projection);
                });
            }

            private sealed class PassData
            {
                internal CameraStage Stage;
                internal TextureHandle Source;
                internal TextureHandle Target;
                internal Matrix4x4 View;
                internal Matrix4x4 Projection;
            }
        }
    }
}

using System;
using UnityEngine;

namespace BelraLix
{
    /// <summary>What the graphics drawn for a text beside it (range decorations) follow: its clip, place and visibility.</summary>
    public abstract partial class UniTextBase
    {
        /// <summary>The clip rect or softness the canvas gave the text changed.</summary>
        public event Action CanvasClipChanged;
        /// <summary>The text's place in its canvas changed.</summary>
        public event Action RenderPositionChanged;
        /// <summary>The text was culled, shown again, enabled or disabled.</summary>
        public event Action VisibilityChanged;

        /// <summary>Where layout space's origin (the content box's top-left corner) lies in the text's local space.</summary>
        public Vector2 MeshLocalOffset => new Vector2(MeshGenerator.offsetX, MeshGenerator.offsetY);

        /// <summary>Whether the text draws nothing now: disabled or culled.</summary>
        public bool RenderSuppressed => !isActiveAndEnabled || canvasRenderer.cull;

        /// <summary>Whether the text's clip rect is empty, so nothing of it shows.</summary>
        public bool MaskClipEmpty => canvasRenderer.hasRectClipping && (canvasRenderer.clipRect.width <= 0f || canvasRenderer.clipRect.height <= 0f);

        /// <summary>The softness a graphic drawn with the text takes: the text's own.</summary>
        public Vector2 GraphicClipSoftness(Vector2 clipSoftness) => canvasRenderer.hasRectClipping ? canvasRenderer.clippingSoftness : clipSoftness;

        /// <summary>Gives the renderer the text's clip.</summary>
        public void ApplyCanvasClip(CanvasRenderer renderer)
        {
            if (canvasRenderer.hasRectClipping) renderer.EnableRectClipping(canvasRenderer.clipRect);
            else renderer.DisableRectClipping();
            renderer.clippingSoftness = canvasRenderer.clippingSoftness;
        }

        public override void SetClipRect(Rect clipRect, bool validRect)
        {
            base.SetClipRect(clipRect, validRect);
            CanvasClipChanged?.Invoke();
        }

        public override void SetClipSoftness(Vector2 clipSoftness)
        {
            base.SetClipSoftness(clipSoftness);
            CanvasClipChanged?.Invoke();
        }

        public override void Cull(Rect clipRect, bool validRect)
        {
            base.Cull(clipRect, validRect);
            VisibilityChanged?.Invoke();
        }

        protected override void OnTransformParentChanged()
        {
            base.OnTransformParentChanged();
            RenderPositionChanged?.Invoke();
        }
    }
}

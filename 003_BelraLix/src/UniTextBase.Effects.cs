using System;
using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// What a text presents for the effects that move its whole content: a displacement of every
    /// quad (<see cref="ScrollDisplacement"/>), copies of the content a period apart
    /// (<see cref="PresentCopies"/>) and a clip of its own (<see cref="ClipContent"/>), as a marquee
    /// scrolls the line through its box.
    /// </summary>
    public abstract partial class UniTextBase
    {
        // After every other handler of the pass, so copies carry the effects' moves.
        private const int PresentOrder = int.MaxValue;

        [NonSerialized] private Vector2 scrollDisplacement;
        [NonSerialized] private ContentRepeat pendingRepeat;
        [NonSerialized] private ContentRepeat presentedRepeat;
        [NonSerialized] private Action presentCallback;

        /// <summary>The text's name and rect, and the copies its mesh presents, as read on the main thread.</summary>
        internal CachedTransformData cachedTransformData =>
            new CachedTransformData(name, rectTransform != null ? rectTransform.rect : default, presentedRepeat);

        /// <summary>Moves every quad of the mesh by this much in local space.</summary>
        public Vector2 ScrollDisplacement
        {
            get => scrollDisplacement;
            set
            {
                if (scrollDisplacement == value) return;
                scrollDisplacement = value;
                HookPresentation();
                SetDirty(UniTextDirty.Mesh);
            }
        }

        /// <summary>The copies the last built mesh presents.</summary>
        internal ContentRepeat PresentedRepeat => presentedRepeat;

        /// <summary>Builds the coming mesh with these copies of the content; a mesh built without a call presents none.</summary>
        internal void PresentCopies(in ContentRepeat copies)
        {
            pendingRepeat = copies;
            HookPresentation();
        }

        /// <summary>Clips the text to the rect of its local space, its edges softened by softness.</summary>
        internal void ClipContent(Rect clip, Vector2 softness)
        {
            Transform root = canvas != null ? canvas.rootCanvas.transform : null;
            Vector3 min = transform.TransformPoint(clip.min), max = transform.TransformPoint(clip.max);
            if (root != null)
            {
                min = root.InverseTransformPoint(min);
                max = root.InverseTransformPoint(max);
            }
            canvasRenderer.EnableRectClipping(Rect.MinMaxRect(Mathf.Min(min.x, max.x), Mathf.Min(min.y, max.y), Mathf.Max(min.x, max.x), Mathf.Max(min.y, max.y)));
            canvasRenderer.clippingSoftness = softness;
        }

        internal void ReleaseContentClip()
        {
            canvasRenderer.DisableRectClipping();
            canvasRenderer.clippingSoftness = Vector2.zero;
        }

        private void HookPresentation()
        {
            if (presentCallback != null) return;
            MeshGenerator.onMainPassComplete.Subscribe(presentCallback = Present, PresentOrder);
        }

        private void Present()
        {
            presentedRepeat = pendingRepeat;
            pendingRepeat = default;
            UniTextMeshGenerator generator = MeshGenerator;
            if (presentedRepeat.IsActive) generator.RepeatQuads(in presentedRepeat);
            if (scrollDisplacement != Vector2.zero) generator.OffsetAll(scrollDisplacement.x, scrollDisplacement.y);
        }
    }
}

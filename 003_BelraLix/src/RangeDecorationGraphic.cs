/*
 * Draws one batch of a text's decoration geometry as a canvas graphic that follows the owning
 * text's clip and cull state. A renderer calls Bind with itself, a batch index and the owning
 * text, then calls Rebuild() to push geometry and material directly, because the usual dirty and
 * rebuild hooks are emptied. Binding subscribes to the owner's clip, position and visibility
 * events, so each of these recomputes clipping or culling. Culling combines the owner's flags with
 * the canvas clip rect, tested against the last built mesh bounds.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BelraLix
{
    /// <summary>
    /// A canvas graphic that renders one batch of a text's range decorations, following the
    /// owning text's canvas clipping and culling.
    /// </summary>
    [RequireComponent(typeof(CanvasRenderer))]
    [AddComponentMenu("")]
    internal sealed class RangeDecorationGraphic : MaskableGraphic
    {
        /// <summary>
        /// Set by Bind and cleared by Unbind; OnEnable asks it to mark itself dirty so geometry is
        /// regenerated after the graphic is re-enabled.
        /// </summary>
        private RangeDecorationRenderer source;
        private int batchIndex;
        private UniText owner;
        /// <summary>
        /// Local-space bounds of the last mesh built by Rebuild(), read by RefreshCull; until the
        /// first rebuild it is an empty rect.
        /// </summary>
        private Rect meshRect;
        /// <summary>
        /// Null means no clip rect is known, so only the owner's flags decide culling; Rect.zero,
        /// stored by Cull for an invalid rect, always culls because its width is 0.
        /// </summary>
        private Rect? cullClipRect;

        public override Texture mainTexture { get { return null; } }

        protected override void Awake()
        {
            base.Awake();
            // Decorations do not receive pointer raycasts.
            raycastTarget = false;
            color = Color.white;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // The null check covers OnEnable running before the first Bind.
            source?.MarkDirty();
        }

        /// <summary>
        /// Clears the graphic's back-reference to the renderer that created it.
        /// </summary>
        public void Unbind()
        {
            source = null;
        }

        public void Bind(RangeDecorationRenderer source, int batchIndex, UniText owner)
        {
            this.source = source;
            this.batchIndex = batchIndex;

            // Rebinding to the same owner only updates source and batch index, so its events are
            // never subscribed twice.
            if (this.owner == owner)
            {
                return;
            }

            // A rebound graphic stops reacting to its previous owner's events.
            if (this.owner != null)
            {
                this.owner.CanvasClipChanged -= ApplyClip;
                this.owner.RenderPositionChanged -= RefreshCull;
                this.owner.VisibilityChanged -= RefreshCull;
            }

            this.owner = owner;
            owner.CanvasClipChanged += ApplyClip;
            owner.RenderPositionChanged += RefreshCull;
            owner.VisibilityChanged += RefreshCull;
            // Brings clip and cull state up to date at once instead of waiting for the owner's
            // next event; owner must not be null here.
            ApplyClip();
        }

        protected override void OnDestroy()
        {
            if (owner != null)
            {
                owner.CanvasClipChanged -= ApplyClip;
                owner.RenderPositionChanged -= RefreshCull;
                owner.VisibilityChanged -= RefreshCull;
            }
            base.OnDestroy();
        }

        public override void SetClipRect(Rect clipRect, bool validRect)
        {
            base.SetClipRect(clipRect, validRect);
            // An invalid rect drops the stored cull rect, so a stale rect cannot keep the graphic
            // culled.
            if (!validRect) cullClipRect = null;
            ApplyClip();
        }

        public override void SetClipSoftness(Vector2 clipSoftness)
        {
            base.SetClipSoftness(owner != null ? owner.GraphicClipSoftness(clipSoftness) : clipSoftness);
        }

        private void ApplyClip()
        {
            // The owner writes its canvas clip onto this renderer; culling is then recomputed
            // because clip changes can change visibility.
            owner?.ApplyCanvasClip(canvasRenderer);
            RefreshCull();
        }

        public override void Cull(Rect clipRect, bool validRect)
        {
            cullClipRect = validRect ? clipRect : Rect.zero;
            RefreshCull();
        }

        private void RefreshCull()
        {
            bool cull = owner != null &&
                        (owner.RenderSuppressed || owner.MaskClipEmpty);
            if (!cull && cullClipRect.HasValue)
            {
                Rect clipRect = cullClipRect.GetValueOrDefault();
                // The mesh rect is local, so it is mapped into root canvas space before being
                // compared with the clip rect.
                Matrix4x4 toRoot = transform.localToWorldMatrix;
                Canvas rootCanvas = canvas;
                if (rootCanvas != null)
                {
                    toRoot = rootCanvas.rootCanvas.transform.worldToLocalMatrix * toRoot;
                }
                // Passing true to Overlaps allows rects with negative size, which a flipping
                // transform can produce.
                cull = clipRect.width <= 0f ||
                       clipRect.height <= 0f ||
                       !clipRect.Overlaps(ImageBounds.Transform(ref toRoot, meshRect), true);
            }
            // onCullStateChanged fires only on a real change of cull state.
            if (canvasRenderer.cull == cull) return;
            canvasRenderer.cull = cull;
            onCullStateChanged.Invoke(cull);
            OnCullingChanged();
        }

        // Geometry and material are pushed explicitly through Rebuild(); the regular dirty
        // pipeline is suppressed.
        public override void SetAllDirty() {}
        public override void SetVerticesDirty() {}
        public override void SetMaterialDirty() {}

        /// <summary>
        /// Canvas update passes do nothing; geometry is rebuilt only through the parameterless
        /// Rebuild().
        /// </summary>
        public override void Rebuild(CanvasUpdate update) {}

        public void Rebuild()
        {
            // Order matters: UpdateGeometry fills workerMesh, its bounds give the meshRect that
            // RefreshCull tests, and the material is updated last.
            UpdateGeometry();
            CanvasGeometry.NotifyChanged(canvasRenderer);
            Bounds meshBounds = workerMesh.bounds;
            meshRect = new Rect((Vector2)meshBounds.min, meshBounds.size);
            RefreshCull();
            UpdateMaterial();
        }

        private static readonly Vector3 defaultNormal = new Vector3(0f, 0f, -1f);
    }
}

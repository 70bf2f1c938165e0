using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace BelraLix
{
    /// <summary>
    /// The host side of a CanvasRenderer: does what Graphic and MaskableGraphic do around
    ///  their mesh and material changes, for a component that is not a Graphic.
    /// Vertex and material dirties are batched into the canvas visual batch; layout
    ///  dirties go to the LayoutRebuilder.
    /// Also keeps the host-level services: rect clipping and culling under a
    ///  BelraLixRectMask or RectMask2D, stencil materials for masks, the raycastable
    ///  registry per canvas, the renderer-to-host lookup and follower renderers.
    /// A component that uses this host must call Enable, Disable, BeforeParentChange,
    ///  HierarchyChanged, RectChanged, SetVerticesDirty, SetMaterialDirty,
    ///  RebuildNow and RecalculateMasking at the points its own callbacks report.
    /// Enable order: Register, clip parent, then the stencil depth is reset before
    ///  SetAllDirty, so the next material rebuild reads the current depth.
    /// </summary>
    public sealed class CanvasHost : ICanvasClipTarget
    {
        readonly Component owner;
        readonly ICanvasHostClient client;
        readonly IClippable clippable;
        readonly RectTransform rectTransform;
        readonly CanvasRenderer renderer;
        readonly List<CanvasRenderer> followers = new();
        Canvas canvas;
        // The clipper is a BelraLixRectMask or a RectMask2D; at most one is ever set.
        // Under neither, the renderer's rect clipping stays off.
        BelraLixRectMask rectMask;
        RectMask2D rectMask2D;
        Canvas registeredCanvas;
        CanvasClipping.Entry clipEntry;
        Rect clipRect;
        bool clipValid;
        Color tint = Color.white;
        Vector2 clipSoftness;
        bool active;
        bool visible;
        bool verticesDirty;
        bool materialDirty;
        /// <summary>
        /// -1 marks the stencil depth as unresolved; Resolve computes it on first use.
        /// </summary>
        int stencilDepth = -1;
        public const int StencilSlots = 2;
        readonly Material[] stencilSources = new Material[StencilSlots];
        readonly Material[] stencilMaterials = new Material[StencilSlots];
        /// <summary>
        /// Index into the canvas visual batch slot tables.
        /// </summary>
        internal int batchSlot = -1;
        readonly static Dictionary<Canvas, List<CanvasHost>> raycastables = new();
        readonly static Dictionary<CanvasRenderer, CanvasHost> byRenderer = new();

        public CanvasHost(Component owner)
        {
            // Unity's bool conversion, so a destroyed owner is rejected as well as null.
            if (!owner)
                throw new ArgumentNullException("owner");

            this.owner           = owner;
            this.client          = owner as ICanvasHostClient ?? throw new ArgumentException($"{owner.GetType().Name} does not implement ICanvasHostClient.", "owner");
            this.clippable       = owner as IClippable ?? throw new ArgumentException($"{owner.GetType().Name} does not implement IClippable.", "owner");
            this.rectTransform   = owner.transform as RectTransform ?? throw new ArgumentException($"{owner.name} has no RectTransform.", "owner");

            if (!owner.TryGetComponent(out this.renderer))
                throw new ArgumentException($"{owner.name} has no CanvasRenderer.", "owner");
        }

        public event Action VerticesDirtied;
        public event Action<bool> VisibilityChanged;
        public Component Owner => owner;
        public RectTransform RectTransform => rectTransform;
        public CanvasRenderer Renderer => renderer;
        public Canvas Canvas => canvas;
        public bool IsVisible => visible;
        /// <summary>
        /// The renderer's absolute depth.
        /// </summary>
        public int Depth => renderer.absoluteDepth;

        /// <summary>
        /// SetColor on the renderer and every follower, as a Graphic.color setter does.
        /// </summary>
        public Color Tint
        {
            get => tint;
            set
            {
                tint = value;
                renderer.SetColor(value);

                // Null or destroyed followers are skipped but stay in the list until Unfollow.
                for (int i = 0; i < followers.Count; i++)
                    if (followers[i] != null)
                        followers[i].SetColor(value);
            }
        }

        public void Enable()
        {
            // active is set first because the dirty setters and UpdateClipParent do nothing while
            // it is false.
            active = true;
            byRenderer[renderer] = this;

            for (int i = 0; i < followers.Count; i++)
                if (followers[i] != null)
                    byRenderer[followers[i]] = this;

            // The canvas is found before Register and the clip parent, since both read it.
            FindCanvas();
            Register();
            UpdateClipParent();
            // The stencil depth is resolved again on the next material rebuild.
            stencilDepth = -1;
            SetAllDirty();
            UpdateVisibility();
        }

        public void Disable()
        {
            active = false;
            Unregister();
            Unmap(renderer);

            for (int i = 0; i < followers.Count; i++)
                Unmap(followers[i]);

            CanvasVisualBatch.Withdraw(this);
            // Pending dirties are dropped, so RebuildNow returns false until the host is enabled
            // and dirtied again.
            verticesDirty = false;
            materialDirty = false;
            // With no clipper, rect clipping is switched off on every renderer and the renderer is
            // left unculled.
            SetClipper(null, null);
            ReleaseStencil();
            stencilDepth = -1;
            CanvasGeometry.Clear(renderer);
            // Like Graphic.OnDisable, mark the layout dirty so the parent layout reflows.
            LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
            UpdateVisibility();
        }

        public void BeforeParentChange()
        {
            Unregister();
        }

        public void HierarchyChanged()
        {
            if (!active)
                return;

            FindCanvas();
            Register();
            // As in Graphic.OnCanvasHierarchyChanged: the clipping mask may have changed, so re-resolve.
            UpdateClipParent();
            RecalculateMasking();
            // Rebuild for the new canvas.
            SetVerticesDirty();
        }

        /// <summary>
        /// Resized: rebuild the geometry and re-evaluate culling.
        /// </summary>
        public void RectChanged()
        {
            SetVerticesDirty();
            Recull();
        }

        public void SetVerticesDirty()
        {
            // The event fires even while inactive; only the scheduling is skipped.
            VerticesDirtied?.Invoke();

            if (!active)
                return;

            verticesDirty = true;
            Schedule();
        }

        public void SetMaterialDirty()
        {
            if (!active)
                return;
            materialDirty = true;
            Schedule();
        }

        public void SetAllDirty()
        {
            SetVerticesDirty();
            SetMaterialDirty();
            SetLayoutDirty();
        }

        public void SetLayoutDirty()
        {
            if (!active)
                return;

            LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
        }

        public bool RebuildNow()
        {
            // Returns false and does nothing when inactive or when nothing is dirty.
            if (!active || (!verticesDirty && !materialDirty))
                return false;

            CanvasVisualBatch.Withdraw(this);
            Build();
            CanvasVisualBatch.NotifyBuilt();
            return true;
        }
        /// <summary>
        /// Returns the stencil variant of source for this host's mask depth, or source itself
        /// when unmasked. Each of the StencilSlots caches one source.
        /// </summary>
        public Material Resolve(Material source, int slot = 0)
        {
            if (source == null)
                throw new ArgumentNullException("source");
            // The unsigned cast turns a negative slot into a large value, so one comparison
            // rejects both negative and too-large slots.
            if ((uint)slot >= (uint)StencilSlots)
                throw new ArgumentOutOfRangeException("slot");
            // A depth of -1 means unresolved. It is worked out once here and kept until Enable,
            // Disable or RecalculateMasking resets it. A non-maskable client always resolves to 0.
            if (stencilDepth < 0)
                stencilDepth = client.Maskable
                    ? MaskUtilities.GetStencilDepth(rectTransform, MaskUtilities.FindRootSortOverrideCanvas(rectTransform))
                    : 0;
            // At depth 0 no stencil is needed, so every slot is released, not only the requested
            // one.
            if (stencilDepth == 0)
            {
                ReleaseStencil();
                return source;
            }
            // The cache matches the source by reference. A different material in the same slot
            // releases the old stencil material before a new one is added, so each slot holds at
            // most one reference.
            if (ReferenceEquals(stencilSources[slot], source) && stencilMaterials[slot] != null)
                return stencilMaterials[slot];
            ReleaseStencil(slot);
            // Planes covers the low stencilDepth bits and serves as both read and write mask under
            // an Equal test: depth 1 gives 1, depth 3 gives 7 (binary 111).
            int planes = (1 << stencilDepth) - 1;
            stencilMaterials[slot] = StencilMaterial.Add(source, planes,
                StencilOp.Keep, CompareFunction.Equal, ColorWriteMask.All, planes, 0);
            stencilSources[slot] = source;
            return stencilMaterials[slot];
        }
        /// <summary>
        /// A renderer that shows this image without being an image — a tween stand-in.
        /// Culled with it, tinted with it, mapped to it.
        /// </summary>
        public void Follow(CanvasRenderer follower)
        {
            if (follower == null)
                throw new ArgumentNullException("follower");

            // Following the same renderer twice adds it only once.
            if (!followers.Contains(follower))
                followers.Add(follower);
            // While inactive the follower is only added to the list; Enable maps every follower.
            if (active)
                byRenderer[follower] = this;
            ApplyClip(follower);
            follower.cull = renderer.cull;
            follower.SetColor(tint);
        }

        public void Unfollow(CanvasRenderer follower)
        {
            followers.Remove(follower);
            Unmap(follower);
        }

        /// <summary>
        /// Re-resolves the clipping mask, like Unity's RecalculateClipping.
        /// </summary>
        public void RecalculateClipping()
        {
            UpdateClipParent();
        }

        void ApplyClipToRenderers()
        {
            ApplyClip(renderer);
            for (int i = 0; i < followers.Count; i++)
                if (followers[i] != null)
                    ApplyClip(followers[i]);
        }

        void ApplyClip(CanvasRenderer target)
        {
            if (Clipped && clipValid)
                target.EnableRectClipping(clipRect);
            else
                target.DisableRectClipping();

            // Soft corners only make sense under a clipper.
            target.clippingSoftness = Clipped ? clipSoftness : Vector2.zero;
        }
        public void SetClipRect(Rect value, bool validRect)
        {
            clipRect = value;
            clipValid = validRect;
            ApplyClipToRenderers();
            Recull();
        }
        void ICanvasClipTarget.SetClipRect(Rect value, bool validRect)
        {
            clipRect = value;
            clipValid = validRect;
            ApplyClipToRenderers();

            // Culling is re-evaluated here only for an invalid rect; a valid rect updates clipping
            // but leaves the cull state as it is.
            if (!validRect)
                Recull();
        }
        public void SetClipSoftness(Vector2 softness)
        {
            if (softness == clipSoftness)
                return;

            clipSoftness = softness;
            renderer.clippingSoftness = softness;
            for (int i = 0; i < followers.Count; i++)
                if (followers[i] != null)
                    followers[i].clippingSoftness = softness;
        }
        /// <summary>Stores the mask rect and re-evaluates culling against it.</summary>
        public void Cull(Rect value, bool validRect)
        {
            clipRect = value;
            clipValid = validRect;
            Recull();
        }

        public void RaycastTargetChanged()
        {
            if (!active)
                return;

            EnsureRaycaster();
        }

        /// <summary>
        /// What Unity's RecalculateMasking is for: the stencil depth is computed again when
        /// the material is resolved, so it forces a material rebuild.
        /// </summary>
        public void RecalculateMasking()
        {
            stencilDepth = -1;
            ReleaseStencil();
            SetMaterialDirty();
        }

        public static bool TryGet(CanvasRenderer canvasRenderer, out CanvasHost host)
        {
            host = null;
            // A null renderer gives false with host set to null.
            return canvasRenderer != null && byRenderer.TryGetValue(canvasRenderer, out host);
        }
        internal static IReadOnlyList<CanvasHost> RaycastablesOf(Canvas canvas)
        {
            // The registry's own list is returned, not a copy. A null or unregistered canvas gets
            // an empty array.
            return canvas != null && raycastables.TryGetValue(canvas, out var list)
                ? list
                : Array.Empty<CanvasHost>();
        }
        internal ICanvasHostClient Client => client;
        /// <summary>True while a rebuild is pending.</summary>
        internal bool Owes => verticesDirty || materialDirty;
        internal bool Culled => renderer.cull;

        internal void Build()
        {
            // Consume the dirty bits before the client rebuilds, so dirties raised
            // during the rebuild are queued again.
            bool vertices = verticesDirty;
            bool material = materialDirty;
            verticesDirty = false;
            materialDirty = false;
            client.Rebuild(vertices, material);
            // Culling is re-evaluated after the rebuild, since the client's draw bounds can change
            // with it.
            Recull();
        }

        void Schedule()
        {
            // A culled host is not queued. Its dirty bits stay set, and SetCull(false) queues it
            // once it is shown again.
            if (!renderer.cull)
            {
                CanvasVisualBatch.Schedule(this);
                return;
            }
            Recull();
        }

        void Unmap(CanvasRenderer key)
        {
            // ReferenceEquals instead of Unity's == so an entry whose renderer was destroyed is
            // still found and removed. An entry another host has claimed since is left alone.
            if (!ReferenceEquals(key, null)
                && byRenderer.TryGetValue(key, out var mapped)
                && ReferenceEquals(mapped, this))
                byRenderer.Remove(key);
        }

        void FindCanvas()
        {
            canvas = CanvasClipping.CanvasAbove(owner);
            BelraLixCore.EnsureCanvasChannels(canvas, client.ShaderChannels);
        }

        void Register()
        {
            // Already registered on this canvas: return without adding a second list entry.
            // BeforeParentChange clears registeredCanvas, so HierarchyChanged registers again.
            if (registeredCanvas == canvas)
                return;

            Unregister();

            if (canvas == null)
                return;

            if (!raycastables.TryGetValue(canvas, out var list))
                raycastables.Add(canvas, list = new List<CanvasHost>());

            list.Add(this);
            registeredCanvas = canvas;
            EnsureRaycaster();
        }

        void EnsureRaycaster()
        {
            // The raycaster is added only in play mode, only for raycast targets, and at most once
            // per canvas.
            if (canvas != null && Application.IsPlaying(canvas)
                && client.RaycastTarget
                && !canvas.TryGetComponent<CanvasVisualRaycaster>(out _))
            {
                var raycaster = canvas.gameObject.AddComponent<CanvasVisualRaycaster>();
                raycaster.hideFlags = HideFlags.HideInInspector;
            }
        }

        void Unregister()
        {
            // ReferenceEquals so a canvas that was destroyed is still taken out of the registry.
            if (ReferenceEquals(registeredCanvas, null))
                return;

            if (raycastables.TryGetValue(registeredCanvas, out var list))
            {
                list.Remove(this);
                // Empty lists are dropped so the static registry holds no entries for canvases
                // without hosts.
                if (list.Count == 0)
                    raycastables.Remove(registeredCanvas);
            }
            registeredCanvas = null;
        }

        bool Clipped => rectMask != null || rectMask2D != null;

        void UpdateClipParent()
        {
            BelraLixRectMask nextMask = null;
            RectMask2D next2D = null;
            // An inactive or non-maskable host gets no clipper, which detaches it from any current
            // one.
            if (active && client.Maskable)
                CanvasClipping.FindClipper(clippable, out nextMask, out next2D);
            SetClipper(nextMask, next2D);
        }

        void SetClipper(BelraLixRectMask nextMask, RectMask2D next2D)
        {
            if (nextMask == rectMask && next2D == rectMask2D)
            {
                // Same clipper: keep the watch rooted at the current root canvas.
                if (next2D != null)
                    WatchUnder2D();
                return;
            }
            // Detach from the previous clipper first.
            if (rectMask != null)
                rectMask.Unclip(clipEntry);
            if (rectMask2D != null)
                rectMask2D.RemoveClippable(clippable);

            rectMask = nextMask;
            rectMask2D = next2D;

            if (nextMask != null)
            {
                // The entry is created on first use and reused for every later clipper.
                nextMask.Clip(clipEntry ??= new CanvasClipping.Entry(rectTransform, this));
                return;
            }
            if (next2D != null)
            {
                WatchUnder2D();
                next2D.AddClippable(clippable);
                return;
            }

            // No clipper: the entry stops being watched, so Recull does nothing until a clipper is
            // found again.
            if (clipEntry != null)
                CanvasClipping.Unwatch(clipEntry);
            clipValid = false;
            ApplyClipToRenderers();
            SetCull(false);

        }

        void WatchUnder2D()
        {
            clipEntry ??= new CanvasClipping.Entry(rectTransform, this);

            // Without a canvas there is no root space to measure in, so the entry is unwatched.
            if (canvas == null)
            {
                CanvasClipping.Unwatch(clipEntry);
                return;
            }

            // Placements are measured in the root canvas's space.
            var root = canvas.rootCanvas;
            // An entry already watched is moved to the new root rather than watched twice.
            if (clipEntry.Watched)
                CanvasClipping.Reroot(clipEntry, root);
            else
                CanvasClipping.Watch(clipEntry, root);
        }

        /// <summary>Cull verdict in the watched canvas's root space.</summary>
        internal void Recull()
        {
            // Without a watched, placed entry the cull state is left unchanged.
            if (clipEntry != null && clipEntry.Watched && CanvasClipping.Placed(clipEntry))
            {
                var toRoot = CanvasClipping.Placement(clipEntry);
                UpdateCull(in toRoot);
            }
        }

        /// <summary>
        /// The geometry's bounds in the given placement, tested against the mask rect.
        /// </summary>
        void ICanvasClipTarget.Recull(in Matrix4x4 toRoot)
        {
            UpdateCull(in toRoot);
        }

        void UpdateCull(in Matrix4x4 toRoot)
        {
            // Only an active, clipped host is culled. An invalid clip rect culls it outright;
            // otherwise it is culled when its draw bounds in root space miss the clip rect.
            // Overlaps with allowInverse true also accepts rects of negative width or height.
            SetCull(active && Clipped && (!clipValid
                || !clipRect.Overlaps(ImageBounds.Transform(in toRoot, client.DrawBounds), true)));
        }

        void SetCull(bool cull)
        {
            // Returns early when unchanged, so followers and VisibilityChanged are touched only on
            // a real change.
            if (renderer.cull == cull)
                return;

            renderer.cull = cull;
            for (int i = 0; i < followers.Count; i++)
                if (followers[i] != null)
                    followers[i].cull = cull;
            // Rebuilds deferred while culled are queued here when the renderer is shown again.
            if (!cull && Owes)
                CanvasVisualBatch.Schedule(this);
            UpdateVisibility();
        }

        void ReleaseStencil()
        {
            for (int slot = 0; slot < StencilSlots; slot++)
                ReleaseStencil(slot);
        }

        void ReleaseStencil(int slot)
        {
            // StencilMaterial is reference counted; the shared material is freed when its count reaches 0.
            if (stencilMaterials[slot] != null)
                StencilMaterial.Remove(stencilMaterials[slot]);
            stencilMaterials[slot] = null;
            stencilSources[slot] = null;
        }

        void UpdateVisibility()
        {
            // Visible means active and not culled.
            bool value = active && !renderer.cull;
            // The event fires only when visibility actually changes.
            if (value == visible)
                return;

            visible = value;
            VisibilityChanged?.Invoke(value);
        }
    }
}

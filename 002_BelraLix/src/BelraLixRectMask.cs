using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Pool;
using UnityEngine.UI;

namespace BelraLix
{
    /// <summary>
    /// A box that clips its own content against whatever clip it sits inside.
    /// Unlike RectMask2D it can itself be clipped by an enclosing mask of its own kind <i>or</i> by a
    /// <see cref="RectMask2D"/>. It clips nothing while no canvas sits above it, found through
    /// <see cref="CanvasClipping.CanvasAbove"/>.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    [AddComponentMenu("BelraLix/Core/BelraLixRectMask")]
    [ExecuteAlways]
    [StateContainer]
    [GeneratePropertySource]
    public sealed partial class BelraLixRectMask : MonoBehaviour, IClippable, ICanvasRaycastFilter
    {
        public static class Members
        {
            public static readonly StateMember Padding = StateMember.Create<BelraLixRectMask>(1);
            public static readonly StateMember Softness = StateMember.Create<BelraLixRectMask>(2);
        }

        [Tooltip("Inset of the clip from each edge in local units: left, bottom, right, top. Negative values grow it.")]
        [SerializeField, PaddingBox, StateProperty(nameof(ApplyShapeChange))]
        private Vector4 padding;

        [Tooltip("Distance inside each edge across which content fades out, in local units: horizontal, vertical.")]
        [StateProperty(nameof(ApplySoftnessChange))]
        [SerializeField] private Vector2 softness;

        // The components this mask clips; each entry's maskSlot is its index here.
        private readonly List<CanvasClipping.Entry> targets = new List<CanvasClipping.Entry>();

        // The masks directly clipped by this one. parent is the mask clipping this one, outer the
        // RectMask2D clipping it when it has no such parent.
        private readonly List<BelraLixRectMask> children = new List<BelraLixRectMask>();
        [NonSerialized] private CanvasClipping.Entry entry;
        [NonSerialized] private BelraLixRectMask parent;
        [NonSerialized] private RectMask2D outer;
        [NonSerialized] private Rect outerRect;

        // Whether outer's clip rectangle is valid.
        [NonSerialized] private bool outerValid;

        // The root canvas above this mask, whose space the clip is measured in. Null while not clipping.
        [NonSerialized] private Canvas root;

        // The padded box and its softness in root's space, refreshed when the shape changes.
        [NonSerialized] private Rect ownRect;
        [NonSerialized] private Vector2 canvasSoftness;
        [NonSerialized] private Vector2 deliveredSoftness;
        [NonSerialized] private bool clipping;
        [NonSerialized] private bool linked;

        // shapeDirty re-measures the box on the next resolve; dirty re-resolves the clip.
        [NonSerialized] private bool shapeDirty;
        [NonSerialized] private bool dirty;

        // Set by PlacementMoved: a clip moved by a pure translation of shift can skip reculling its targets.
        [NonSerialized] private bool shifted;

        [NonSerialized] private bool moved;
        [NonSerialized] private Vector3 shift;

        internal static int ClippingCount {
            get; private set;
        }

        /// <summary>
        /// Whether this mask is active under a canvas and clipping its targets.
        /// </summary>
        internal bool IsClipping => clipping;

        /// <summary>
        /// The rectangle this mask's targets are clipped to, in root's space: its own padded box,
        /// intersected with the parent's clip or the outer RectMask2D's clip, valid as
        /// <see cref="ClipValid"/> says.
        /// </summary>
        [field: NonSerialized]
        internal Rect ClipRect {
            get; private set;
        }

        [field: NonSerialized]
        internal bool ClipValid {
            get; private set;
        }

        internal int TargetCount => targets.Count;

        internal Vector2 CanvasSoftness => canvasSoftness;

        internal Rect PaddedRect {
            get {
                Rect rect = RectTransform.rect;
                // Padding that crosses over, for example width 100 with left 60 and right 50
                // giving width -10, yields an empty rect.
                Rect shrunk = Rect.MinMaxRect(rect.xMin + padding.x, rect.yMin + padding.y, rect.xMax - padding.z, rect.yMax - padding.w);
                return shrunk.width > 0f && shrunk.height > 0f ? shrunk : default;
            }
        }

        private RectTransform RectTransform => (RectTransform)transform;

        public bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera)
        {
            // A disabled mask lets every ray through. The padding shrinks the hit area the same
            // way it shrinks the clip.
            return !isActiveAndEnabled || RectTransformUtility.RectangleContainsScreenPoint(RectTransform, screenPoint, eventCamera, padding);
        }

        private void OnEnable()
        {
            Activate();
        }

        private void OnDisable()
        {
            Deactivate();
        }

        private void OnTransformParentChanged()
        {
            Rediscover();
        }

        private void OnCanvasHierarchyChanged()
        {
            Rediscover();
        }

        private void OnRectTransformDimensionsChange()
        {
            ApplyShapeChange();
        }

        /// <summary>
        /// Marks the box to be re-measured on the next resolve, while this mask is clipping.
        /// </summary>
        private void ApplyShapeChange()
        {
            if (!clipping) {
                return;
            }
            shapeDirty = true;
            MarkDirty();
        }

        private void ApplySoftnessChange(Vector2 previous, ref Vector2 current)
        {
            // Softness is clamped to zero or more on each axis before the shape is re-measured.
            current = Vector2.Max(current, Vector2.zero);
            ApplyShapeChange();
        }

        private void Activate()
        {
            // With no canvas above, the mask stays off. A later Rediscover from a parent or canvas
            // change turns it on.
            root = RootAbove();
            if (root == null) {
                return;
            }
            clipping = true;
            // Deactivate returns early unless clipping, so this count only drops for a mask that
            // raised it.
            ClippingCount++;
            // The entry is kept across disable and enable, so targets and the clipping system keep
            // referring to one object.
            if (entry == null) {
                entry = new CanvasClipping.Entry(this);
            }
            CanvasClipping.Watch(entry, root);
            shapeDirty = true;
            Link();
            MarkDirty();
            NotifyBelow();
        }

        private void Deactivate()
        {
            if (!clipping) {
                return;
            }
            clipping = false;
            ClippingCount--;
            CanvasClipping.Unwatch(entry);
            Unlink();
            // Each target's RecalculateClipping can unclip it, and Unclip swaps the last entry
            // into its slot. Iterating backwards with a bounds check keeps going when one call
            // removes several entries.
            for (int i = targets.Count - 1; i >= 0; i--) {
                if (i < targets.Count) {
                    targets[i].target.RecalculateClipping();
                }
            }
            // Children may unlink from this list while rediscovering, hence the same guarded
            // backward walk.
            for (int i = children.Count - 1; i >= 0; i--) {
                if (i < children.Count) {
                    children[i].Rediscover();
                }
            }
            root = null;
            ClipRect = default;
            ClipValid = false;
            deliveredSoftness = default;
        }

        private void Rediscover()
        {
            if (!isActiveAndEnabled) {
                return;
            }
            Canvas canvas = RootAbove();
            if (canvas == null) {
                Deactivate();
                return;
            }
            if (!clipping) {
                Activate();
                return;
            }
            // A new root canvas changes the space every clip is measured in, so this entry and all
            // targets move under it.
            if (!ReferenceEquals(canvas, root)) {
                root = canvas;
                CanvasClipping.Reroot(entry, root);
                for (int i = 0; i < targets.Count; i++) {
                    CanvasClipping.Reroot(targets[i], root);
                }
            }
            shapeDirty = true;
            Link();
            MarkDirty();
        }

        private Canvas RootAbove()
        {
            Canvas canvas = CanvasClipping.CanvasAbove(this);
            return canvas != null ? canvas.rootCanvas : null;
        }

        private void Link()
        {
            CanvasClipping.FindClipper(this, out BelraLixRectMask found, out RectMask2D rectMask);
            // Attachment only changes on the first link or a new parent. This keeps this mask in
            // exactly one of a parent's children or the top-level list.
            if (!linked || found != parent) {
                Leave();
                parent = found;
                if (parent != null) {
                    parent.children.Add(this);
                } else {
                    CanvasClipping.Tops.Add(this);
                }
                linked = true;
            }
            if (rectMask == outer) {
                return;
            }
            RectMask2D previous = outer;
            // Cleared before RemoveClippable, so any clip the old RectMask2D hands back while
            // being left is dropped by TakeOuterClip.
            outer = null;
            if (previous != null) {
                previous.RemoveClippable(this);
            }
            outer = rectMask;
            if (outer == null) {
                return;
            }
            List<RectMask2D> rectMasks = ListPool<RectMask2D>.Get();
            MaskUtilities.GetRectMasksForClip(outer, rectMasks);
            // Seeds the outer clip from the RectMask2D chain now, so the first resolve does not
            // wait for that mask's next cull.
            outerRect = Clipping.FindCullAndClipWorldRect(rectMasks, out outerValid);
            ListPool<RectMask2D>.Release(rectMasks);
            outer.AddClippable(this);
        }

        private void Unlink()
        {
            Leave();
            linked = false;
            parent = null;
            RectMask2D previous = outer;
            outer = null;
            if (previous != null) {
                previous.RemoveClippable(this);
            }
        }

        private void Leave()
        {
            if (!linked) {
                return;
            }
            if (parent != null) {
                parent.children.Remove(this);
                return;
            }
            CanvasClipping.Tops.Remove(this);
        }

        private void NotifyBelow()
        {
            List<IClippable> clippables = ListPool<IClippable>.Get();
            GetComponentsInChildren(false, clippables);
            for (int i = 0; i < clippables.Count; i++) {
                IClippable clippable = clippables[i];
                // Components on this same object, including this mask, are skipped. Only those
                // below it re-find their clipper.
                if (clippable.gameObject == gameObject) {
                    continue;
                }
                if (clippable is ICanvasHostClient || clippable is ICanvasClipTarget || clippable is BelraLixRectMask) {
                    clippable.RecalculateClipping();
                }
            }
            ListPool<IClippable>.Release(clippables);
        }

        private void MarkDirty()
        {
            dirty = true;
            CanvasClipping.MarkMasksDirty();
        }

        /// <summary>
        /// Records that this mask's placement moved by <paramref name="delta"/>, a pure translation when
        /// <paramref name="translated"/>, and marks the clip to be re-measured.
        /// </summary>
        internal void PlacementMoved(bool translated, Vector3 delta)
        {
            moved = true;
            shifted = translated;
            shift = delta;
            shapeDirty = true;
            MarkDirty();
        }

        internal void Reown()
        {
            for (int i = 0; i < targets.Count; i++) {
                CanvasClipping.Own(targets[i], entry);
            }
        }

        // Takes over clipping of an entry: watches it under root, gives it a slot in targets and marks it
        // owed a delivery of this mask's clip.
        internal void Clip(CanvasClipping.Entry clipped)
        {
            if (clipped.Watched) {
                CanvasClipping.Reroot(clipped, root);
            } else {
                CanvasClipping.Watch(clipped, root);
            }
            CanvasClipping.Own(clipped, entry);
            clipped.mask = this;
            clipped.maskSlot = targets.Count;
            targets.Add(clipped);
            CanvasClipping.Owe(clipped);
        }

        internal void Unclip(CanvasClipping.Entry clipped)
        {
            // Swap-remove keeps each maskSlot equal to its index. For targets A, B, C, unclipping
            // A moves C into slot 0.
            int slot = clipped.maskSlot;
            int last = targets.Count - 1;
            if (slot != last) {
                CanvasClipping.Entry moved = targets[last];
                targets[slot] = moved;
                moved.maskSlot = slot;
            }
            targets.RemoveAt(last);
            CanvasClipping.Own(clipped, null);
            clipped.mask = null;
            clipped.maskSlot = -1;
            // Clearing owed drops any pending delivery. The target is then left unclipped.
            clipped.owed = false;
            clipped.target.SetClipRect(default, false);
        }

        /// <summary>
        /// Gives a clipped component this mask's current clip and softness immediately, and reculls it
        /// against its placement when it is watched and placed.
        /// </summary>
        internal void Deliver(CanvasClipping.Entry clipped)
        {
            clipped.target.SetClipRect(ClipRect, ClipValid);
            clipped.target.SetClipSoftness(canvasSoftness);

            // An unwatched or unplaced target still gets the clip and softness, but it can only be
            // reculled once placed.
            if (!clipped.Watched || !CanvasClipping.Placed(clipped)) {
                return;
            }
            clipped.delivered = CanvasClipping.PassNumber;
            clipped.target.Recull(CanvasClipping.Placement(clipped));
        }

        internal void Resolve(bool above)
        {
            // Children re-resolve when this mask's bounds changed.
            bool tellChildren = false;
            // A changed parent forces a refresh even when this mask is clean. Only changed bounds
            // pass the force on to its children.
            if (dirty || above) {
                dirty = false;
                tellChildren = Refresh();
            }
            for (int i = 0; i < children.Count; i++) {
                children[i].Resolve(tellChildren);
            }
        }

        private bool Refresh()
        {
            // With no placement yet, the mask stays dirty and retries on a later pass. It reports
            // no change, so children are not forced.
            if (!CanvasClipping.Placed(entry)) {
                MarkDirty();
                return false;
            }
            if (shapeDirty) {
                shapeDirty = false;
                Matrix4x4 matrix = CanvasClipping.Placement(entry);
                Rect padded = PaddedRect;
                ownRect = padded.width > 0f ? ImageBounds.Transform(matrix, padded) : default;
                // Softness is carried into root space through the absolute linear part. A uniform
                // scale of 2 turns (4, 6) into (8, 12). A 90-degree turn swaps the axes.
                canvasSoftness = new Vector2(
                    Mathf.Abs(matrix.m00) * softness.x + Mathf.Abs(matrix.m01) * softness.y,
                    Mathf.Abs(matrix.m10) * softness.x + Mathf.Abs(matrix.m11) * softness.y);
            }
            Rect next = ownRect;
            bool nextValid = true;
            if (parent != null) {
                next = ImageBounds.Intersect(next, parent.ClipRect);
                // The parent's validity is inherited, so an invalid parent clip invalidates this
                // one even when their rects overlap.
                nextValid = parent.ClipValid;
            } else if (outer != null) {
                next = ImageBounds.Intersect(next, outerRect);
                nextValid = outerValid;
            }
            // An empty intersection counts as invalid, and its rect is zeroed so comparisons stay
            // stable.
            nextValid = nextValid && next.width > 0f && next.height > 0f;
            if (!nextValid) {
                next = default;
            }
            bool bounds = nextValid != ClipValid || next != ClipRect;
            bool fades = canvasSoftness != deliveredSoftness;

            // A clip carried whole by its recorded shift needs no recull of its targets.
            bool carries = moved && shifted && nextValid && ClipValid && Carried(ClipRect, next);
            // Any move needs a recull unless the clip was carried by the shift alone. Bounds
            // changes need one too.
            bool recull = (bounds || moved) && !carries;
            // The move is consumed here, so a later refresh without a new placement change does
            // not recull again.
            moved = false;
            if (!bounds && !fades && !recull) {
                return false;
            }
            ClipRect = next;
            ClipValid = nextValid;
            deliveredSoftness = canvasSoftness;
            // Target callbacks may unclip entries during the walk, so it goes backwards and skips
            // indices that no longer exist.
            for (int i = targets.Count - 1; i >= 0; i--) {
                if (i >= targets.Count) {
                    continue;
                }
                CanvasClipping.Entry clipped = targets[i];
                if (clipped.owed) {
                    // Left to the delivery it is still owed.
                    continue;
                }
                if (bounds) {
                    clipped.target.SetClipRect(next, nextValid);
                }
                if (fades) {
                    clipped.target.SetClipSoftness(canvasSoftness);
                }
                if (recull && CanvasClipping.Placed(clipped)) {
                    clipped.delivered = CanvasClipping.PassNumber;
                    clipped.target.Recull(CanvasClipping.Placement(clipped));
                }
            }
            return bounds;
        }

        /// <summary>
        /// Whether the clip moved from <paramref name="from"/> to <paramref name="to"/> by the recorded
        /// shift alone, keeping its size, within a tolerance of twice the shift's z.
        /// </summary>
        private bool Carried(in Rect from, in Rect to)
        {
            // With shift (3, 0, 0.01), the tolerance is 0.02 on each edge offset and size.
            float tolerance = shift.z + shift.z;
            return Mathf.Abs(to.x - from.x - shift.x) <= tolerance
                && Mathf.Abs(to.y - from.y - shift.y) <= tolerance
                && Mathf.Abs(to.width - from.width) <= tolerance
                && Mathf.Abs(to.height - from.height) <= tolerance;
        }

        private void TakeOuterClip(Rect clipRect, bool validRect)
        {
            // Callbacks that arrive after the outer mask was dropped, or while not clipping, are
            // ignored.
            if (outer == null || !clipping) {
                return;
            }
            outerRect = clipRect;
            outerValid = validRect;
            // The entry is placed in root space before resolving, so Refresh does not find it
            // unplaced. It then resolves at once rather than waiting for the next pass.
            CanvasClipping.Place(entry, root.transform.worldToLocalMatrix * transform.localToWorldMatrix);
            shapeDirty = true;
            dirty = true;
            Resolve(false);
        }

        // IClippable, through which an outer RectMask2D hands this mask its clip. Softness from it is ignored.

        RectTransform IClippable.rectTransform => RectTransform;

        void IClippable.RecalculateClipping()
        {
            Rediscover();
        }

        void IClippable.Cull(Rect clipRect, bool validRect)
        {
            TakeOuterClip(clipRect, validRect);
        }

        void IClippable.SetClipRect(Rect value, bool validRect)
        {
            TakeOuterClip(value, validRect);
        }

        void IClippable.SetClipSoftness(Vector2 clipSoftness)
        {
        }

    }

}

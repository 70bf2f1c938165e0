/*
 * Keeps one UniText stretched over this viewport and turns drag, wheel, scrollbar and momentum
 * input into document positions. Attach wires the text's events and rect and Detach undoes it.
 * Drag, wheel and per-frame motion all go through ApplyVirtualPosition. It scrolls the document by
 * the part that fits its range and shows the excess as overshoot through ScrollDisplacement.
 * LateUpdate turns the drag travel gathered in OnDrag into velocity, then runs inertia and the
 * spring back from overshoot. SyncScrollbars writes scrollbar values under a guard flag, so their
 * change callbacks do not scroll the document in return.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BelraLix
{
    /// <summary>
    /// A viewport over a long document shown by one text box that is stretched over this object. Dragging, wheel, momentum, elastic overshoot and scrollbars all move the document, and elastic overshoot lets the empty space beyond either end come into the viewport.
    /// </summary>
    [AddComponentMenu("BelraLix/UniText/UniTextDocumentView")]
    [RequireComponent(typeof(RectTransform))]
    [DisallowMultipleComponent]
    [ExecuteAlways]
    public sealed partial class UniTextDocumentView : UIBehaviour,
        IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
    {
        /// <summary>Edge the document is shown from.</summary>
        public enum StartEdge
        {
            Top,
            Bottom,
        }

        [SerializeField, StateProperty(nameof(ApplyTextChange))]
        [Tooltip("The document text this view scrolls; found below this object when empty.")]
        private UniText text;

        [SerializeField, StateProperty(nameof(ApplyVerticalScrollbarChange))]
        [Tooltip("Scrollbar for the vertical position; optional.")]
        private Scrollbar verticalScrollbar;

        [SerializeField, StateProperty(nameof(ApplyHorizontalScrollbarChange))]
        [Tooltip("Scrollbar for the horizontal position of unwrapped text; optional.")]
        private Scrollbar horizontalScrollbar;

        [SerializeField, StateProperty(nameof(ApplyStartAtChange))]
        [Tooltip("Edge a document is shown from: a newly set document starts there, and changing this moves the current one there.")]
        private StartEdge startAt;

        [SerializeField, StatePassive]
        [Tooltip("Hide a scrollbar while its axis has nothing to scroll.")]
        private bool autoHideScrollbars = true;

        [SerializeField, StatePassive]
        [Tooltip("Let the content overshoot the document's ends and spring back.")]
        private bool elastic = true;

        [SerializeField, StatePassive, Min(0f)]
        [Tooltip("Seconds the spring takes to bring an overshoot back.")]
        private float elasticity = 0.1f;

        [SerializeField, StatePassive]
        [Tooltip("Keep moving after a drag ends, slowing at the deceleration rate.")]
        private bool inertia = true;

        [SerializeField, StatePassive, Range(0f, 1f)]
        [Tooltip("Fraction of the velocity left after one second of inertia.")]
        private float decelerationRate = 0.135f;

        [SerializeField, StatePassive, Min(0f)]
        [Tooltip("Local units scrolled per wheel step.")]
        private float scrollSensitivity = 1f;

        [NonSerialized] private RectTransform viewport;
        /// <summary>
        /// The text currently wired to this view. It can differ from the text field while the
        /// component is disabled, and Detach acts only on this one.
        /// </summary>
        [NonSerialized] private UniText attached;
        /// <summary>
        /// Marks the attached text's anchors, size and position as driven. Detach clears it.
        /// </summary>
        [NonSerialized] private DrivenRectTransformTracker tracker;

        [NonSerialized] private Vector2 lastPointer;
        /// <summary>
        /// The displacement actually shown past the document's ends, after rubber-banding. Its x
        /// has the opposite sign to the horizontal excess and its y the same sign as the vertical
        /// excess.
        /// </summary>
        [NonSerialized] private Vector2 overshoot;
        /// <summary>
        /// The same overshoot before rubber-banding. The next drag step continues from this value.
        /// </summary>
        [NonSerialized] private Vector2 rawOvershoot;
        [NonSerialized] private Vector2 velocity;
        /// <summary>
        /// Change in (left, top) collected from drags since the last LateUpdate, which turns it
        /// into velocity.
        /// </summary>
        [NonSerialized] private Vector2 dragTravel;
        [NonSerialized] private bool dragging;
        /// <summary>
        /// Set by wheel events during a frame and cleared at the end of LateUpdate. While it is
        /// set, Advance slows the spring threefold.
        /// </summary>
        [NonSerialized] private bool scrolling;
        /// <summary>
        /// True only while SyncScrollbars is writing values, so the scrollbar callbacks ignore
        /// those writes.
        /// </summary>
        [NonSerialized] private bool syncingScrollbars;

        private RectTransform Viewport => viewport != null ? viewport : viewport = (RectTransform)transform;

        /// <summary>Document top currently shown.</summary>
        public double Position
        {
            // Reads 0 when no text is set.
            get => text != null ? text.DocumentTop : 0.0;
            set
            {
                if (text == null)
                    return;

                // Stops inertia so momentum does not carry the view away from the position just
                // set.
                StopMovement();
                text.ScrollDocumentTo(value);
            }
        }

        /// <summary>Show the start of the document.</summary>
        public void ScrollToStart() => Position = 0.0;

        /// <summary>Show the end of the document.</summary>
        public void ScrollToEnd() => Position = double.PositiveInfinity;

        /// <summary>Cancel any inertia.</summary>
        public void StopMovement() => velocity = Vector2.zero;

        protected override void OnEnable()
        {
            base.OnEnable();

            if (verticalScrollbar != null)
                verticalScrollbar.onValueChanged.AddListener(OnVerticalScrollbar);
            if (horizontalScrollbar != null)
                horizontalScrollbar.onValueChanged.AddListener(OnHorizontalScrollbar);

            // When no text is set, the first UniText below this object is taken, inactive ones
            // included. Otherwise the text already set is attached.
            var found = text == null ? GetComponentInChildren<UniText>(true) : null;
            if (found != null)
                Text = found;
            else
                Attach(text);
        }

        protected override void OnDisable()
        {
            // Drop drag state and momentum so re-enabling does not resume old motion.
            dragging = false;
            velocity = Vector2.zero;

            if (verticalScrollbar != null)
                verticalScrollbar.onValueChanged.RemoveListener(OnVerticalScrollbar);
            if (horizontalScrollbar != null)
                horizontalScrollbar.onValueChanged.RemoveListener(OnHorizontalScrollbar);

            Detach(attached);

            base.OnDisable();
        }

        protected override void OnRectTransformDimensionsChange()
        {
            base.OnRectTransformDimensionsChange();

            // The viewport rect changed, so the text gets a new visible window and the scrollbar
            // handles are resized.
            DeclareViewport();
            SyncScrollbars();
        }

        private void ApplyTextChange(UniText previous, UniText current)
        {
            // While disabled nothing stays attached. OnEnable attaches the current text later.
            if (!isActiveAndEnabled)
                return;

            Detach(previous);
            Attach(current);
        }

        private void ApplyStartAtChange(StartEdge previous, StartEdge current)
        {
            if (text == null)
                return;

            // Moves the current document to the new edge, passing infinity for the end as
            // ScrollToEnd does.
            Position = current == StartEdge.Bottom ? double.PositiveInfinity : 0.0;
        }

        private void ApplyVerticalScrollbarChange(Scrollbar previous, Scrollbar current)
        {
            if (previous != null)
                previous.onValueChanged.RemoveListener(OnVerticalScrollbar);
            // Listeners are added only while enabled, matching the add in OnEnable and the remove
            // in OnDisable.
            if (current != null && isActiveAndEnabled)
                current.onValueChanged.AddListener(OnVerticalScrollbar);

            SyncScrollbars();
        }

        private void ApplyHorizontalScrollbarChange(Scrollbar previous, Scrollbar current)
        {
            if (previous != null)
                previous.onValueChanged.RemoveListener(OnHorizontalScrollbar);
            if (current != null && isActiveAndEnabled)
                current.onValueChanged.AddListener(OnHorizontalScrollbar);

            SyncScrollbars();
        }

        private void Attach(UniText target)
        {
            // Attaching the same text twice does nothing. Otherwise the old text is detached
            // first, so only one text is wired at a time.
            if (target == null || attached == target)
                return;

            Detach(attached);

            // The text receives ScrollDocument as its ViewportScroll callback. Detach sets the
            // callback back to null.
            target.ViewportScroll = ScrollDocument;
            attached = target;
            target.DocumentPositionChanged += SyncScrollbars;
            target.DocumentGeometryChanged += SyncScrollbars;
            target.ViewportChanged += SyncScrollbars;
            target.DocumentChanged += OnDocumentChanged;

            var rect = target.rectTransform;
            tracker.Add(this, rect, DrivenTransformProperties.Anchors | DrivenTransformProperties.SizeDelta |
                                    DrivenTransformProperties.AnchoredPosition);

            // Stretch the box to fill its parent.
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.sizeDelta = Vector2.zero;
            rect.anchoredPosition = Vector2.zero;

            // A newly attached text starts with no overshoot or momentum.
            overshoot = Vector2.zero;
            rawOvershoot = Vector2.zero;
            velocity = Vector2.zero;

            // The window is declared before the start position is applied, and scrollbars are
            // synced last so they read that position.
            DeclareViewport();
            ApplyStart();
            SyncScrollbars();
        }

        private void DeclareViewport()
        {
            // Converts the viewport rect into the text's local space before handing it over.
            if (attached != null)
                attached.DeclareVisibleWindow(UniTextBase.TransformRectBetween(
                    Viewport, Viewport.rect, attached.rectTransform));
        }

        private void ApplyStart()
        {
            // Applies only when the text has no view position yet, so a document already scrolled
            // keeps its place.
            if (text != null && !text.HasViewPosition)
                text.ScrollDocumentTo(startAt == StartEdge.Bottom ? double.PositiveInfinity : 0.0);
        }

        private void Detach(UniText target)
        {
            // Only the attached text is unhooked. Any other target is ignored.
            if (target == null || attached != target)
                return;

            target.DocumentPositionChanged -= SyncScrollbars;
            target.DocumentGeometryChanged -= SyncScrollbars;
            target.ViewportChanged -= SyncScrollbars;
            target.ViewportScroll = null;
            target.ReleaseDeclaredWindow();
            // Clears the displacement so the released text is not left shifted by an overshoot.
            target.ScrollDisplacement = Vector2.zero;
            target.DocumentChanged -= OnDocumentChanged;

            tracker.Clear();
            attached = null;
        }

        private void ScrollDocument(double dx, double dy)
        {
            // A scroll requested from outside cancels momentum and overshoot, then moves the
            // document by the given amounts.
            StopMovement();
            rawOvershoot = Vector2.zero;
            SetOvershoot(Vector2.zero);
            text.MoveDocumentViewport(dx, dy);
        }

        private void OnDocumentChanged()
        {
            // A new document starts without overshoot or motion, and the text's displacement is
            // reset to match.
            overshoot = Vector2.zero;
            rawOvershoot = Vector2.zero;
            velocity = Vector2.zero;

            if (text != null)
                text.ScrollDisplacement = Vector2.zero;

            ApplyStart();
            SyncScrollbars();
        }

        public void OnInitializePotentialDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;

            // A press halts moving content before any drag begins.
            velocity = Vector2.zero;
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || text == null)
                return;

            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                text.rectTransform, eventData.position, eventData.pressEventCamera, out lastPointer);

            dragTravel = Vector2.zero;
            dragging = true;
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (!dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive() || text == null)
                return;

            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(
                text.rectTransform, eventData.position, eventData.pressEventCamera, out var point))
                return;

            var delta = point - lastPointer;
            lastPointer = point;

            // x is negated because dragging right lowers the document's left offset, so dragTravel
            // follows the change in (left, top).
            dragTravel += new Vector2(-delta.x, delta.y);

            // Starts from the unstretched overshoot so rubber-banding does not compound between
            // steps. A raw overshoot of 100 in a 500-high viewport shows about 49.5, and the next
            // step adds to 100, not to 49.5.
            ApplyVirtualPosition(
                text.DocumentTop + rawOvershoot.y + delta.y,
                text.DocumentLeft - rawOvershoot.x - delta.x,
                true);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;

            dragging = false;
        }

        public void OnScroll(PointerEventData data)
        {
            if (!IsActive() || text == null)
                return;

            var delta = data.scrollDelta;
            // Negated so a positive wheel delta moves the top toward the start.
            delta.y *= -1f;

            // Wrapped text has no horizontal range. A mostly sideways gesture is therefore used
            // vertically: after negation (3, -1) becomes (0, 3).
            if (text.WordWrap)
            {
                if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y))
                    delta.y = delta.x;

                delta.x = 0f;
            }

            // Marks this frame as wheel-driven so the spring pulls back more slowly.
            if (data.IsScrolling())
                scrolling = true;

            delta *= scrollSensitivity;

            // The wheel continues from the shown overshoot and, with rubber off, moves it without
            // stretching.
            ApplyVirtualPosition(
                text.DocumentTop + overshoot.y + delta.y,
                text.DocumentLeft - overshoot.x - delta.x,
                false);
        }

        // Inertia and spring.
        private void LateUpdate()
        {
            if (text == null)
                return;

            var dt = Time.unscaledDeltaTime;

            if (dt > 0f)
            {
                // Rebuilds the position including overshoot, so Advance sees a value outside the
                // range while overshooting.
                if (!dragging && (overshoot != Vector2.zero || velocity != Vector2.zero))
                {
                    var top = text.DocumentTop + overshoot.y;
                    var left = text.DocumentLeft - overshoot.x;
                    var vx = velocity.x;
                    var vy = velocity.y;

                    // Wrapped text cannot move sideways, so horizontal velocity is dropped.
                    if (text.WordWrap)
                        vx = 0f;
                    else
                        Advance(ref left, ref vx, text.MaxDocumentLeft, dt);

                    Advance(ref top, ref vy, text.MaxDocumentTop, dt);

                    velocity = new Vector2(vx, vy);

                    ApplyVirtualPosition(top, left, false);
                }

                // Eases velocity toward this frame's drag speed. At 60 fps, 10 units of travel
                // gives a target of 600/s, and a velocity of 0 becomes 100.
                if (dragging && inertia)
                    velocity = Vector2.Lerp(velocity, dragTravel / dt, dt * 10f);
            }

            // Cleared every frame so velocity reflects only the latest frame's travel.
            dragTravel = Vector2.zero;

            UpdateScrollbarVisibility();
            scrolling = false;
        }

        private void Advance(ref double position, ref float speed, double max, float dt)
        {
            // The nearest position inside the document's range.
            var rest = Math.Clamp(position, 0.0, max);

            // More than 0.001 outside the range, SmoothDamp pulls the excess toward zero over
            // roughly elasticity seconds. Speeds below 1 unit per second are zeroed.
            if (elastic && Math.Abs(position - rest) > 0.001)
            {
                var pull = (float)(position - rest);
                var duration = scrolling ? elasticity * 3f : elasticity;

                pull = Mathf.SmoothDamp(pull, 0f, ref speed, duration, float.PositiveInfinity, dt);

                if (Mathf.Abs(speed) < 1f)
                    speed = 0f;

                position = rest + pull;
                return;
            }

            // Without inertia, motion stops at once inside the range.
            if (!inertia)
            {
                speed = 0f;
                return;
            }

            // After one second the speed is multiplied by decelerationRate. At 0.135, 1000 units/s
            // becomes 135, about 0.967 per frame at 60 fps.
            speed *= Mathf.Pow(decelerationRate, dt);

            // Speeds below 1 unit per second stop the motion.
            if (Mathf.Abs(speed) < 1f)
                speed = 0f;

            position += speed * dt;
        }

        private void ApplyVirtualPosition(double top, double left, bool rubber)
        {
            // The viewport size is used only to scale rubber-banding.
            var size = text.ViewportSize;

            if (text.WordWrap)
                left = 0.0;

            // Scroll what the document can show; what it cannot becomes overshoot.
            var shown = Math.Clamp(top, 0.0, text.MaxDocumentTop);
            var shownLeft = Math.Clamp(left, 0.0, text.MaxDocumentLeft);

            // Moves the document by the difference between the clamped target and where it is now.
            text.MoveDocumentViewport(shownLeft - text.DocumentLeft, shown - text.DocumentTop);

            // The excess past the range. With a maximum top of 200, a target of 230 gives 30, and
            // a target of -20 gives -20.
            var unwrapped = new Vector2((float)(left - shownLeft), (float)(top - shown));

            // Without elastic the excess is discarded, so the content stops at its ends.
            if (!elastic)
                unwrapped = Vector2.zero;

            // The overshoot before rubber-banding, from which the next drag step continues.
            rawOvershoot = new Vector2(-unwrapped.x, unwrapped.y);

            // Rubber-banding applies only to drags. Wheel and spring motion show the excess
            // unchanged.
            if (rubber)
                unwrapped = new Vector2(RubberDelta(unwrapped.x, size.x), RubberDelta(unwrapped.y, size.y));

            // x is flipped, so a left of -20 gives an overshoot x of 20. LateUpdate undoes this
            // with DocumentLeft - overshoot.x.
            SetOvershoot(new Vector2(-unwrapped.x, unwrapped.y));
        }

        private void SetOvershoot(Vector2 value)
        {
            // An unchanged value is not pushed to the text again.
            if (value == overshoot)
                return;

            overshoot = value;
            text.ScrollDisplacement = value;
        }

        private static float RubberDelta(float overStretching, float viewSize)
        {
            // A viewport with no size allows no overshoot.
            if (viewSize <= 0f)
                return 0f;

            // The result grows toward viewSize but never reaches it. 100 past the end in a 500
            // viewport gives (1 - 1/1.11) * 500 ≈ 49.5.
            return (1f - 1f / (Mathf.Abs(overStretching) * 0.55f / viewSize + 1f)) *
                   viewSize * Mathf.Sign(overStretching);
        }

        // Vertical values run from 1 at the start to 0 at the end; horizontal ones from 0 to 1.
        private void OnVerticalScrollbar(float value)
        {
            // Skips values written by SyncScrollbars itself.
            if (syncingScrollbars || text == null)
                return;

            velocity = Vector2.zero;
            // A value of 1 shows top 0. With a maximum of 800, a value of 0.25 scrolls to 600.
            text.ScrollDocumentTo((1.0 - value) * text.MaxDocumentTop);
        }

        private void OnHorizontalScrollbar(float value)
        {
            if (syncingScrollbars || text == null)
                return;

            velocity = Vector2.zero;
            // Moves by the distance from the current left. With a value of 0.5, a maximum of 400
            // and a left of 100, it moves by 100.
            text.ScrollDocumentBy(value * text.MaxDocumentLeft - text.DocumentLeft, 0.0);
        }

        private void SyncScrollbars()
        {
            // Returns when called again during a sync, or when there are no scrollbars.
            if (syncingScrollbars || (verticalScrollbar == null && horizontalScrollbar == null))
                return;

            syncingScrollbars = true;

            try
            {
                var size = text != null ? text.ViewportSize : Vector2.zero;

                if (verticalScrollbar != null)
                {
                    var max = text != null ? text.MaxDocumentTop : 0.0;
                    // The handle shows the visible fraction: a viewport of 300 over a range of 900
                    // gives 300/1200 = 0.25. With nothing to scroll the handle fills the bar.
                    Resize(verticalScrollbar, max > 0.0 ? Mathf.Clamp01((float)(size.y / (max + size.y))) : 1f);
                    // With nothing to scroll the bar sits at 1, the start.
                    verticalScrollbar.value = max > 0.0 ? 1f - Mathf.Clamp01((float)(text.DocumentTop / max)) : 1f;
                }

                if (horizontalScrollbar != null)
                {
                    var max = text != null ? text.MaxDocumentLeft : 0.0;
                    Resize(horizontalScrollbar, max > 0.0 ? Mathf.Clamp01((float)(size.x / (max + size.x))) : 1f);
                    // Horizontal bars use 0 for their start.
                    horizontalScrollbar.value = max > 0.0 ? Mathf.Clamp01((float)(text.DocumentLeft / max)) : 0f;
                }
            }
            finally
            {
                // Resets the guard even when a listener throws.
                syncingScrollbars = false;
            }
        }

        private static void Resize(Scrollbar bar, float size)
        {
            // An equal size is left alone, so the handle graphic is not rebuilt.
            if (bar.size == size)
                return;

            bar.size = size;

            // Rebuilds the handle's graphic right away after the size change.
            if (bar.handleRect != null && bar.handleRect.TryGetComponent<Graphic>(out var graphic))
                graphic.Rebuild(CanvasUpdate.PreRender);
        }

        private void UpdateScrollbarVisibility()
        {
            if (!autoHideScrollbars)
                return;

            // A range of half a unit or less counts as nothing to scroll. SetActive is called only
            // when visibility actually changes.
            Show(verticalScrollbar, text.MaxDocumentTop > 0.5);
            Show(horizontalScrollbar, text.MaxDocumentLeft > 0.5);

            void Show(Scrollbar bar, bool visible)
            {
                if (bar != null && bar.gameObject.activeSelf != visible)
                    bar.gameObject.SetActive(visible);
            }
        }
    }
}

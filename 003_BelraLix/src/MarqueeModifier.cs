using System;
using System.Runtime.CompilerServices;
using BelraLix.Memory;
using UnityEngine;
using UnityEngine.UI;

namespace BelraLix
{
    /// <summary>
    /// Scrolls the text along its line, through the clip of its <b>Text</b>.
    /// </summary>
    /// <remarks>
    /// The displacement goes through <see cref="UniText.ScrollDisplacement"/>, and the
    /// text is clipped to its box. <b>Loop</b> repeats the whole line behind a
    /// <see cref="UniText.PresentCopies">gap</see> and wraps it through the clip;
    /// <b>PingPong</b> slides it out to its end edge, holds, and slides it back; the
    /// clip's soft edge hides the entry point. Text backed by a document, or already
    /// scrolled by a <see cref="UniText.ViewportScroll"/>, is left alone.
    /// </remarks>
    [Serializable]
#pragma warning disable CS0649
    [GenerateParameters]
    [TypeGroup("Animation", 13)]
    [TypeDescription("Scrolls the text through its box: an endless loop or back and forth.")]
    public partial class MarqueeModifier : BaseModifier, IPhaseModifier
    {
        [Tooltip("Distance the text travels per second, in pixels or em. Negative values run the other way.")]
        [SerializeField, Parameter, Essential, Unit("px|em"), StateProperty(nameof(MarkMotionDirty))]
        private UnitValue speed = UnitValue.Em(2f);

        [Tooltip("Loop runs on without end, copies of the text following a gap apart; PingPong travels to the text's end and back.")]
        [SerializeField, Parameter, Essential, StateProperty(nameof(MarkMotionDirty))]
        private MarqueeMode mode;

        [Tooltip("Seconds the text rests at its start edge each cycle, and at its end edge in PingPong.")]
        [SerializeField, Parameter, Min(0f), StateProperty(nameof(MarkMotionDirty))]
        private float pause = 1f;

        [Tooltip("Space between the end of the text and the start of the copy following it, in pixels, em or % of the box width.")]
        [SerializeField, Parameter, Unit("px|em|%"), StateProperty(nameof(MarkMotionDirty)), VisibleWhen("mode", "Loop")]
        private UnitValue gap = UnitValue.Em(2f);

        [Tooltip("Scroll even when the text fits its box.")]
        [SerializeField, Parameter, StateProperty(nameof(MarkMotionDirty))]
        private bool always;

        [Tooltip("Width of the soft fade at the left and right edges of the box, in pixels or em; 0 cuts sharply.")]
        [SerializeField, Parameter, Unit("px|em"), StateProperty(nameof(MarkMotionDirty))]
        private UnitValue fade = UnitValue.Em(0f);

        [Tooltip("Animation time input, in seconds, added to whatever the clock has advanced. Drive it from a driver, tween or Animator.")]
        [SerializeField, SlotlessParameter, StateProperty(nameof(MarkPhaseDirty)), VisibleWhen("clock", "Manual")]
        private float phase;

        [Tooltip("Time source the phase advances on, one phase unit per second; Manual leaves it to a driver, tween or code.")]
        [SerializeField, StateProperty(nameof(ApplyClockChange))]
        private PlaybackClock clock;

#pragma warning restore CS0649

        // The motion starts where the laid-out line is anchored, at rest: the left edge
        // in a LTR line, the right edge in a RTL one. The fade hides each seam of the
        // loop, or the entry of the single travel.
        // The clip reaches VerticalReach above and below the box, clearing the tallest
        // line while keeping the clip rectangle finite, so the text is cut by the
        // clip's sides alone.
        private const float VerticalReach = 100000f;

        // Content wider than the box by no more than this counts as fitting it.
        private const float OverflowEpsilon = 0.5f;

        [NonSerialized] private UniText host;
        [NonSerialized] private RangeApplyMemo applied;
        [NonSerialized] private bool hasRange;
        [NonSerialized] private Settings settings;
        [NonSerialized] private Rect frame;            // Graphic.rect: the clip window
        [NonSerialized] private Travel pending;        // the travel measured before the mesh is built
        [NonSerialized] private bool pendingActive;
        [NonSerialized] private bool pendingRtl;       // first line's base direction
        [NonSerialized] private bool committedRtl;     // ... as last committed
        [NonSerialized] private Travel travel;
        [NonSerialized] private bool scrolling;
        [NonSerialized] private bool conflictReported;
        [NonSerialized] private PhasePlayback playback;
        [NonSerialized] private Action<StateMember> tickCallback;
        [NonSerialized] private Action<UniTextCommitChanges> committedCallback;
        [NonSerialized] private Action beforeGenerateMeshCallback;
        [NonSerialized] private Action releaseCallback;

        public bool IsAnimating => scrolling;

        protected override void OnEnable()
        {
            // Any other text type is rejected here and leaves host null, which the disable and
            // destroy handlers check.
            host = uniText as UniText ?? throw new NotSupportedException(
                "MarqueeModifier scrolls Canvas text only; " +
                uniText.GetType().Name + " has no clip to scroll within.");
            hasRange = false;
            pendingActive = false;
            // Each callback is created once and reused, so the instance subscribed is the one
            // later removed, and re-enabling allocates none.
            committedCallback ??= OnCommitted;
            beforeGenerateMeshCallback ??= OnBeforeGenerateMesh;
            releaseCallback ??= ReleaseIfUnapplied;
            // A re-enable cancels the release a disable left pending.
            uniText.LayoutCommitted -= releaseCallback;
            uniText.Committed += committedCallback;
            uniText.BeforeGenerateMesh.Subscribe(beforeGenerateMeshCallback);
        }

        protected override void OnDisable()
        {
            if (host == null) return;
            uniText.Committed -= committedCallback;
            uniText.BeforeGenerateMesh.Unsubscribe(beforeGenerateMeshCallback);
            playback?.Suspend();
            // The release waits for the next layout commit: the displacement, clip and
            // copies stay on the last committed mesh until then, and are dropped only
            // if the modifier has not been applied again by that time.
            uniText.LayoutCommitted -= releaseCallback;
            uniText.LayoutCommitted += releaseCallback;
        }

        protected override void OnDestroy()
        {
            if (host == null) return; // never enabled, or the enable handler rejected it
            uniText.LayoutCommitted -= releaseCallback;
            Release();
            host = null;
        }

        protected internal override void PrepareForParallel()
        {
            if (uniText != null) frame = uniText.rectTransform.rect; // read on the main thread, before the parallel pass
        }

        protected override void BeforeApply()
        {
            hasRange = false;
        }

        protected override void OnApply(in RangeApplyContext context)
        {
            if (hasRange) return; // applied once per pass; any repeat is a no-op
            applied = context.Retain(); // kept for later resolves outside the apply pass
            hasRange = true;
            Resolve(in context);
        }

        private void Resolve(in RangeApplyContext context)
        {
            settings = new Settings
            {
                mode = Param.Mode.Resolve(this, in context),
                speed = Param.Speed.Resolve(this, in context),
                pause = Param.Pause.Resolve(this, in context),
                gap = Param.Gap.Resolve(this, in context),
                always = Param.Always.Resolve(this, in context),
                fade = Param.Fade.Resolve(this, in context),
                phase = Param.Phase.Resolve(this, in context),
            };
        }

        // Prepare records the travel, or clears the record on a line that cannot scroll;
        // the display commit installs the record or releases.
        private void OnBeforeGenerateMesh()
        {
            // Cleared first, so a pass that returns early leaves no stale travel for the commit to
            // install.
            pendingActive = false;
            if (!hasRange || Conflict() != null) return;
            pendingRtl = FirstLineRtl();
            pendingActive = Measure(uniText.TextProcessor.LayoutBounds, uniText.cachedTransformData.rect,
                pendingRtl, out pending, out ContentRepeat copies);
            // The copies are handed over before the mesh is generated, so the mesh is built with
            // them.
            if (pendingActive && copies.IsActive) host.PresentCopies(in copies);
        }

        private void OnCommitted(UniTextCommitChanges changes)
        {
            // A change of content is a different line: the clock starts over.
            if ((changes & UniTextCommitChanges.Content) != 0) playback?.Rewind();
            // Stored even when the commit releases, so a later remeasure uses the direction of the
            // line as committed.
            committedRtl = pendingRtl;
            if (ReportConflict() || !pendingActive) { Release(); return; }
            travel = pending;
            Engage();
            Place();
        }

        private void ReleaseIfUnapplied()
        {
            // Runs once, at the first layout commit after a disable; a modifier that has
            // not been applied again by then lets go of the text.
            uniText.LayoutCommitted -= releaseCallback;
            if (!IsInitialized) Release();
        }

        // Mesh-dirtying members change the laid-out line: remeasure, and once applied that
        // includes deciding whether it still fits and what the travel is.
        private void MarkMotionDirty(StateMember member)
        {
            if (MarkedUnowned(member)) return;
            Remeasure();
        }

        // Phase needs no layout: resolve it and place the text again.
        private void MarkPhaseDirty(StateMember member)
        {
            // Without an active scroll the phase is left to the next resolve, at apply or
            // remeasure.
            if (MarkedUnowned(member) || !scrolling || !hasRange) return;
            RangeApplyContext ctx = applied.ToContext();
            settings.phase = Param.Phase.Resolve(this, in ctx);
            Place();
        }

        private void ApplyClockChange(StateMember member)
        {
            if (MarkedUnowned(member) || !scrolling) return;
            Engage(); // rebinds the playback to the new clock
            Place();
        }

        private bool MarkedUnowned(StateMember member)
        {
            if (uniText != null) return false;
            // No text to act on yet: the change is marked for the next rebuild instead.
            MarkMeshDirty(member);
            return true;
        }

        private void Remeasure()
        {
            // Without an apply, a committed layout or a free text there is nothing valid to
            // measure against, so the scroll is dropped.
            if (!IsInitialized || !hasRange || !uniText.HasCommittedLayout || ReportConflict()) { Release(); return; }
            RangeApplyContext ctx = applied.ToContext();
            Resolve(in ctx);
            frame = uniText.rectTransform.rect;
            bool active = Measure(uniText.CommittedContentBounds, uniText.cachedTransformData.rect,
                committedRtl, out Travel fresh, out ContentRepeat copies);
            // The committed mesh presents the copies it was built with; when they no
            // longer match, the mesh is rebuilt and measured again then.
            if (!copies.Equals(host.PresentedRepeat)) { uniText.SetDirty(UniTextDirty.Mesh); return; }
            if (!active) { Release(); return; }
            travel = fresh;
            Engage();
            Place();
        }

        private bool Measure(Rect content, Rect padded, bool rtl, out Travel next, out ContentRepeat copies)
        {
            next = default;
            copies = default;
            float width = content.width;
            // The negated test also rejects a NaN or zero width. A line overflowing by no more
            // than OverflowEpsilon stays still unless always is set.
            if (!(width > 0f) || (!settings.always && width <= padded.width + OverflowEpsilon)) return false;
            float emSize = uniText.CurrentFontSize;
            float start = rtl ? padded.xMax - width : padded.xMin;
            float speed = settings.speed.ResolvePx(emSize);
            next.mode = settings.mode;
            // The displacement that brings the content's left edge to start: the box's left edge
            // in LTR, or flush with the right edge in RTL; e.g. box 0..200 and width 300 in RTL
            // puts start at -100.
            next.home = start - (padded.xMin + content.xMin);
            next.speed = Mathf.Abs(speed);
            next.pause = Mathf.Max(0f, settings.pause);
            next.reverse = speed < 0f;
            // +1 for a RTL line at positive speed or a LTR line at negative speed, -1 otherwise;
            // Advance moves by -direction, so a LTR line at positive speed gets growing positive
            // offsets.
            next.direction = rtl == next.reverse ? 1f : -1f;

            if (settings.mode == MarqueeMode.PingPong)
            {
                // Signed so the far end of the line reaches the opposite edge: width 300 in a
                // 200-wide box gives -100 in a LTR line and +100 in a RTL one; a line that fits,
                // scrolled under always, takes the other sign.
                next.span = rtl ? width - padded.width : padded.width - width;
                return true;
            }
            // A percent gap is taken of the padded width, e.g. 25% of 200 px is 50 px; other units
            // resolve against the current font size. A negative gap counts as zero below.
            float gap = settings.gap.unit == UnitKind.Percent
                ? settings.gap.value * 0.01f * padded.width
                : settings.gap.ResolvePx(emSize);
            float period = width + Mathf.Max(0f, gap);
            next.period = period;

            // Copies off each edge until the gap on that side reaches the viewport, so
            // whichever end the text wraps in there is a copy already placed.
            float leftEnd = (frame.xMin - start - width) / period;
            float rightEnd = (frame.xMax - start) / period;
            int below = next.direction > 0f ? Mathf.FloorToInt(leftEnd) + 1 : Mathf.FloorToInt(leftEnd);
            int above = next.direction > 0f ? Mathf.CeilToInt(rightEnd) + 1 : Mathf.CeilToInt(rightEnd);
            // Clamped so the range always covers index 0 and reaches at least 1 above, however the
            // frame sits.
            copies = new ContentRepeat(period, Math.Min(below, 0), Math.Max(above, 1));
            return true;
        }

        private unsafe bool FirstLineRtl()
        {
            // An empty layout counts as LTR.
            return buffers.lines.count > 0 && buffers.lines.data[0].IsRtl;
        }

        private string Conflict()
        {
            if (uniText.Document != null)
                return "text backed by a document is laid out a window at a time, with no whole line to move";
            if (uniText.ViewportScroll != null)
                return "another component already scrolls it";
            return null;
        }

        private bool ReportConflict()
        {
            string reason = Conflict();
            // The flag resets once the conflict clears, so each conflict is logged once while it
            // lasts and again if it returns.
            if (reason == null) { conflictReported = false; return false; }
            if (!conflictReported)
            {
                conflictReported = true;
                Debug.LogException(new InvalidOperationException(
                    "MarqueeModifier cannot scroll '" + uniText.name + "': " + reason + "."), uniText);
            }
            return true;
        }

        private void Engage()
        {
            // The clip keeps the box's sides and reaches a hundred thousand points above
            // and below it, a finite rectangle that outruns any line height.
            Rect box = uniText.rectTransform.rect;
            // A negative fade counts as zero.
            float halo = Mathf.Max(0f, settings.fade.ResolvePx(uniText.CurrentFontSize));
            host.ClipContent(
                Rect.MinMaxRect(box.xMin, box.yMin - VerticalReach, box.xMax, box.yMax + VerticalReach),
                new Vector2(2f * halo, 0f));
            scrolling = true;
            // With no speed there is nothing to animate: the clock is suspended.
            if (travel.speed > 0f) PhasePlayback.Refresh(ref playback, uniText, clock,
                tickCallback ??= OnTick);
            else playback?.Suspend();
        }

        private void Release()
        {
            // The clock is suspended even when nothing is scrolling, so no tick goes on placing
            // the text.
            playback?.Suspend();
            if (!scrolling) return;
            scrolling = false;
            uniText.ScrollDisplacement = Vector2.zero;
            host.ReleaseContentClip();
            // A mesh still presenting copies is rebuilt without them.
            if (host.PresentedRepeat.IsActive) uniText.SetDirty(UniTextDirty.Mesh);
        }

        private void OnTick(StateMember member) => Place();

        private void Place()
        {
            if (!scrolling) return;
            float time = PhasePlayback.Phase(playback, settings.phase);
            float x = travel.home + Advance(time);
            uniText.ScrollDisplacement = new Vector2(x, 0f);
        }

        // The offset from home at `time`: a sawtooth in Loop, a travel out and back in
        // PingPong, each resting for the pause, all by wrapping the cycle.
        private float Advance(float time)
        {
            // The negated test also stops a NaN speed; zero speed leaves the line at home.
            if (!(travel.speed > 0f)) return 0f;
            if (travel.mode == MarqueeMode.Loop)
            {
                // One cycle moves the line exactly one period, content plus gap, so the end of
                // each cycle matches its start with copies a period apart; e.g. period 350 px at
                // 70 px/s travels 5 s, and a 1 s pause makes a 6 s cycle.
                float cycle = travel.period / travel.speed + travel.pause;
                float t = Wrap(time, cycle);
                if (t <= travel.pause) return 0f;
                return -travel.direction * (t - travel.pause) * travel.speed;
            }
            float travelTime = Mathf.Abs(travel.span) / travel.speed;
            // A zero span leaves the line at home instead of wrapping a cycle made only of pauses.
            if (!(travelTime > 0f)) return 0f;
            // A PingPong cycle is rest, travel out, rest, travel back; e.g. span -100 px at 50
            // px/s takes 2 s each way, so a 1 s pause gives a 6 s cycle, and u = 2 s puts the line
            // at -50 px.
            float u = Wrap(time, 2f * (travel.pause + travelTime));
            float progress;
            if (u < travel.pause) progress = 0f;
            else if (u < travel.pause + travelTime) progress = (u - travel.pause) / travelTime;
            else if (u < 2f * travel.pause + travelTime) progress = 1f;
            else progress = 1f - (u - 2f * travel.pause - travelTime) / travelTime;
            // A negative speed runs the same cycle from the far end: it starts at span and returns
            // to home.
            if (travel.reverse) progress = 1f - progress;
            return progress * travel.span;
        }

        /// <summary>
        /// Flooring keeps the result in [0, cycle) for negative time too, where the % operator
        /// would give a negative remainder; e.g. time -1 with cycle 6 gives 5.
        /// </summary>
        private static float Wrap(float time, float cycle) => time - cycle * Mathf.Floor(time / cycle);

        /// <summary>
        /// The parameters as resolved at the last apply or remeasure; measuring and placing read
        /// these, not the serialized fields.
        /// </summary>
        private struct Settings
        {
            public MarqueeMode mode;
            public UnitValue speed;
            public float pause;
            public UnitValue gap;
            public bool always;
            public UnitValue fade;
            public float phase;
        }

        private struct Travel
        {
            public MarqueeMode mode;
            public float home;        // the displacement at rest
            public float speed;       // pixels per second, never negative
            public float pause;       // seconds resting at each extreme
            public float direction;   // sense of the loop's travel, +1 or -1
            /// <summary>
            /// Set by a negative speed; it flips the PingPong progress and enters the loop's
            /// direction.
            /// </summary>
            public bool reverse;
            public float period;      // content + gap, Loop
            public float span;        // signed distance travelled, PingPong
        }
    }
}

/*
 * Keeps one instance per text, made on demand through For, and does its work only while at least
 * one modifier is registered. The first Register subscribes to the text's Committed event and
 * enables a pointer router on its game object. Pointer calls each run HitTest, then update the
 * hovered and pressed targets and dispatch Enter, Exit, Press, Release or Activate to the owning
 * modifier. After a layout pass that MarkRangesDirty flagged, the stored targets are looked up
 * again by range identity, because the ranges were rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.EventSystems;

namespace BelraLix
{
    /// <summary>
    /// Routes pointer input on one text to its interactive ranges: the event system's pointer events
    /// reach the text's <see cref="UniTextPointerRouter"/>, which asks here which range lies under the
    /// pointer (the glyph at the point, then the highest-priority modifier's range holding its cluster).
    /// Keeps which range is hovered and pressed, tells the modifiers' events, claims the hover cursor,
    /// and activates a range a press both starts and ends on.
    /// </summary>
    public sealed class UniTextInteractions
    {
        /// <summary>Seconds a press takes for the long-press progress signal to reach 1.</summary>
        public const float LongPressSeconds = 0.5f;

        /// <summary>
        /// A ConditionalWeakTable entry does not keep its text alive, so a text's interactions go
        /// away with the text.
        /// </summary>
        private static readonly ConditionalWeakTable<UniText, UniTextInteractions> registry = new ConditionalWeakTable<UniText, UniTextInteractions>();

        private readonly UniText owner;
        private readonly List<InteractiveModifierBase> modifiers = new List<InteractiveModifierBase>();
        /// <summary>
        /// One slot per BuiltInScalarSignal value; GetScalars refills and returns this same array
        /// on every call, so a caller must read it before the next call.
        /// </summary>
        private readonly float[] scalars = new float[Enum.GetValues(typeof(BuiltInScalarSignal)).Length];
        private readonly Action<UniTextCommitChanges> committed;
        private Target hovered;
        private Target pressed;
        /// <summary>
        /// Taken from unscaled time, so the long-press progress is not slowed or paused by
        /// Time.timeScale.
        /// </summary>
        private float pressedAt;
        private bool rangesDirty;

        private struct Target
        {
            public InteractiveModifierBase modifier;
            public InteractiveRange range;
            public bool IsSet => modifier != null;
            /// <summary>
            /// The range is matched by identity only, so a range rebuilt in a new pass with the
            /// same identity still counts as the same target.
            /// </summary>
            public bool Is(InteractiveModifierBase m, in InteractiveRange r) => ReferenceEquals(modifier, m) && range.identity == r.identity;
        }

        private UniTextInteractions(UniText owner)
        {
            this.owner = owner;
            committed = OnCommitted;
        }

        public static UniTextInteractions For(UniText text)
        {
            if (text == null) throw new ArgumentNullException(nameof(text));
            return registry.GetValue(text, static t => new UniTextInteractions(t));
        }

        public static bool TryGet(UniText text, out UniTextInteractions interactions)
        {
            interactions = null;
            // Unlike For, this never creates an instance; a text nothing has asked about yields
            // false.
            return text is not null && registry.TryGetValue(text, out interactions);
        }

        public void Register(InteractiveModifierBase modifier)
        {
            // Registering a modifier twice does nothing, so it is told of events once.
            if (modifiers.Contains(modifier)) return;
            modifiers.Add(modifier);
            // Only the first modifier wires the text up. Later ones share the same subscription
            // and router.
            if (modifiers.Count == 1)
            {
                owner.Committed += committed;
                var router = owner.GetComponent<UniTextPointerRouter>() ?? owner.gameObject.AddComponent<UniTextPointerRouter>();
                router.enabled = true;
            }
        }

        public void Unregister(InteractiveModifierBase modifier)
        {
            if (!modifiers.Remove(modifier)) return;
            // A removed modifier's hover or press is dropped silently; no Exit or Release is sent
            // to it.
            if (ReferenceEquals(hovered.modifier, modifier)) hovered = default;
            if (ReferenceEquals(pressed.modifier, modifier)) pressed = default;
            if (modifiers.Count == 0) owner.Committed -= committed;
        }

        /// <summary>The modifiers' ranges are being made again; once the pass commits they are told.</summary>
        public void MarkRangesDirty() => rangesDirty = true;

        public RangeState GetState(InteractiveModifierBase modifier, in InteractiveRange range)
        {
            RangeState state = RangeState.Normal;
            if (hovered.Is(modifier, in range)) state |= RangeState.Hovered;
            if (pressed.Is(modifier, in range)) state |= RangeState.Pressed;
            // Disabled is added on its own, so a disabled range can still report Hovered.
            if (!modifier.RouterIsEnabled(in range)) state |= RangeState.Disabled;
            return state;
        }

        /// <summary>The range's progress signals now: a held press's long-press progress, 0 for the rest.</summary>
        internal float[] GetScalars(InteractiveModifierBase modifier, in InteractiveRange range)
        {
            // Example: a press held 0.25 s gives 0.25 / 0.5 = 0.5; any press held 0.5 s or longer
            // clamps to 1.
            Array.Clear(scalars, 0, scalars.Length);
            if (pressed.Is(modifier, in range))
                scalars[(int)BuiltInScalarSignal.LongPress] = Mathf.Clamp01((Time.unscaledTime - pressedAt) / LongPressSeconds);
            return scalars;
        }

        private void OnCommitted(UniTextCommitChanges changes)
        {
            // Commits that did not follow MarkRangesDirty leave the ranges and targets as they
            // are.
            if (!rangesDirty) return;
            rangesDirty = false;
            // Iterates a copy so a modifier may register or unregister from inside its callback.
            foreach (InteractiveModifierBase modifier in modifiers.ToArray()) modifier.RouterRangesRebuilt();
            // A hovered or pressed range the new pass no longer has is let go.
            if (hovered.IsSet && !Find(hovered.modifier, hovered.range.identity, out hovered.range)) Leave();
            if (pressed.IsSet && !Find(pressed.modifier, pressed.range.identity, out pressed.range)) pressed = default;
        }

        private static bool Find(InteractiveModifierBase modifier, RangeIdentity identity, out InteractiveRange range)
        {
            // Linear search over the modifier's current ranges, comparing identity only.
            foreach (InteractiveRange candidate in modifier.InteractiveRanges)
                if (candidate.identity == identity) { range = candidate; return true; }
            range = default;
            return false;
        }

        // ------------------------------------------------------------------ pointer input

        internal void PointerMoved(PointerEventData data)
        {
            Target target = HitTest(data);
            // Moving within the same range sends nothing; moving to another range sends Exit for
            // the old one before Enter for the new one.
            if (target.IsSet && hovered.Is(target.modifier, in target.range)) return;
            Leave();
            if (!target.IsSet) return;
            hovered = target;
            target.modifier.RouterRefreshCursor(true);
            Dispatch(RangeInteractionKind.Enter, in target);
        }

        internal void PointerExited() => Leave();

        internal void PointerDown(PointerEventData data)
        {
            Target target = HitTest(data);
            // A press on a disabled range, or on nothing, is ignored and leaves any earlier
            // pressed target as it is.
            if (!target.IsSet || !target.modifier.RouterIsEnabled(in target.range)) return;
            pressed = target;
            pressedAt = Time.unscaledTime;
            Dispatch(RangeInteractionKind.Press, in target);
        }

        internal void PointerUp(PointerEventData data)
        {
            if (!pressed.IsSet) return;
            Target released = pressed;
            pressed = default;
            // Release always reaches the pressed range, even when the pointer has moved off it.
            Dispatch(RangeInteractionKind.Release, in released);
            Target over = HitTest(data);
            // Activate needs the release to land on the same modifier and range identity that took
            // the press; releasing elsewhere only ends the press.
            if (!over.IsSet || !over.Is(released.modifier, in released.range)) return;
            var activation = new RangeInteraction(RangeInteractionKind.Activate, released.modifier, in released.range);
            released.modifier.RouterDispatch(activation);
            // The modifier's default action runs only when no handler marked the activation
            // handled.
            if (!activation.Handled) released.modifier.RouterDefaultAction(activation);
            // Range rules hear of the activation after the modifier has handled it.
            if (UniTextRanges.TryGet(owner, out UniTextRanges ranges)) ranges.Fire(released.modifier, in released.range, RangeRuleEvent.Activation);
        }

        private void Leave()
        {
            if (!hovered.IsSet) return;
            Target left = hovered;
            hovered = default;
            left.modifier.RouterRefreshCursor(false);
            Dispatch(RangeInteractionKind.Exit, in left);
        }

        private static void Dispatch(RangeInteractionKind kind, in Target target) =>
            target.modifier.RouterDispatch(new RangeInteraction(kind, target.modifier, in target.range));

        // The glyph under the point (its pen box on its line), then the range holding its cluster of the
        // modifier with the highest interaction priority, the earlier registered on a tie.
        private Target HitTest(PointerEventData data)
        {
            RectTransform rect = owner.rectTransform;
            Canvas canvas = owner.canvas;
            Camera camera = canvas != null ? CanvasUtil.GetCanvasCamera(canvas.rootCanvas) : null;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rect, data.position, camera, out Vector2 local)) return default;
            UniTextMeshGenerator mesh = owner.MeshGenerator;
            // Turns the local point into layout coordinates, with y growing downward to match
            // line.top and line.bottom. Example: offsetY 100 and local.y 80 give y 20.
            float x = local.x - mesh.offsetX, y = mesh.offsetY - local.y;
            UniTextBuffers buffers = owner.Buffers;
            int cluster = -1;
            // The first glyph whose advance box on its line holds the point wins, and the loop
            // stops there; points in gaps between lines or past a line's end hit nothing.
            for (int g = 0; g < buffers.positionedGlyphs.count && cluster < 0; g++)
            {
                ref PositionedGlyph glyph = ref buffers.positionedGlyphs.data[g];
                TextLine line = buffers.lines[glyph.line];
                if (x >= glyph.left && x < glyph.left + glyph.advance && y >= line.top && y < line.bottom) cluster = glyph.cluster;
            }
            if (cluster < 0) return default;
            Target best = default;
            int bestPriority = int.MinValue;
            foreach (InteractiveModifierBase modifier in modifiers)
            {
                // The first modifier with a range is taken whatever its priority, since best is
                // unset. After that only a strictly higher priority replaces it, so on a tie the
                // earlier registered modifier stays.
                if (!modifier.TryGetRange(cluster, out InteractiveRange range) || range.settings.priority <= bestPriority && best.IsSet) continue;
                best = new Target { modifier = modifier, range = range };
                bestPriority = range.settings.priority;
            }
            return best;
        }
    }
}

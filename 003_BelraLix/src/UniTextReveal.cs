using System;
using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// Reveals the glyphs of the <see cref="UniTextBase"/> beside it one after another: glyph k starts
    /// appearing k / <see cref="GlyphsPerSecond"/> seconds into the reveal and settles
    /// <see cref="GlyphDuration"/> seconds later. Glyphs not yet started are hidden; while a glyph
    /// appears its quad goes through the handler's <see cref="RevealHandler.Apply"/> with its progress,
    /// or, without a handler, it simply shows. Time runs on <see cref="Clock"/> while playing.
    /// </summary>
    [DisallowMultipleComponent]
    [AddComponentMenu("BelraLix/UniText/UniTextReveal")]
    public sealed class UniTextReveal : MonoBehaviour
    {
        // Applied after the glyph effects, so the reveal moves the glyph where they put it.
        private const int GlyphOrder = 1000;

        [SerializeReference] private IRevealHandlerProvider handler;
        [SerializeField, Min(0.01f)] private float glyphsPerSecond = 30f;
        [SerializeField, Min(0f)] private float glyphDuration = 0.25f;
        [SerializeField] private PlaybackClock clock = PlaybackClock.Scaled;
        [SerializeField] private bool playOnEnable = true;

        [NonSerialized] private UniTextBase text;
        [NonSerialized] private RevealHandler subscribed;
        [NonSerialized] private float elapsed;
        [NonSerialized] private bool playing;
        [NonSerialized] private int ordinal;
        [NonSerialized] private int glyphCount;
        [NonSerialized] private Action onGlyph, onRebuildStart, onPassComplete, onFrame;
        [NonSerialized] private StateChangedHandler onHandlerChanged;

        /// <summary>What shapes each appearing glyph; null shows glyphs without an effect.</summary>
        public IRevealHandlerProvider Handler
        {
            get => handler;
            set { handler = value; Follow(); Redraw(); }
        }

        public float GlyphsPerSecond
        {
            get => glyphsPerSecond;
            set { glyphsPerSecond = Mathf.Max(0.01f, value); Redraw(); }
        }

        public float GlyphDuration
        {
            get => glyphDuration;
            set { glyphDuration = Mathf.Max(0f, value); Redraw(); }
        }

        public PlaybackClock Clock
        {
            get => clock;
            set => clock = value;
        }

        /// <summary>Seconds from the first glyph starting to the last settling, for the glyphs of the last built mesh.</summary>
        public float Duration => glyphCount > 0 ? (glyphCount - 1) / glyphsPerSecond + glyphDuration : 0f;

        /// <summary>How far the reveal is, 0 to 1, over <see cref="Duration"/>; a text without glyphs is revealed.</summary>
        public float Progress
        {
            get => Duration > 0f ? Mathf.Clamp01(elapsed / Duration) : 1f;
            set { elapsed = Mathf.Clamp01(value) * Duration; Redraw(); }
        }

        public bool IsComplete => elapsed >= Duration;

        /// <summary>Starts the reveal over: every glyph hidden, then appearing on the clock.</summary>
        public void Play()
        {
            elapsed = 0f;
            playing = true;
            Redraw();
        }

        /// <summary>Holds the reveal where it is; <see cref="Resume"/> goes on from there.</summary>
        public void Pause() => playing = false;

        public void Resume() => playing = true;

        private void OnEnable()
        {
            text = GetComponent<UniTextBase>();
            if (text == null)
            {
                Debug.LogError($"{nameof(UniTextReveal)} on '{name}' needs a UniText beside it.", this);
                return;
            }
            UniTextMeshGenerator generator = text.MeshGenerator;
            generator.onRebuildStart.Subscribe(onRebuildStart ??= () => ordinal = 0);
            generator.onGlyph.Subscribe(onGlyph ??= RevealGlyph, GlyphOrder);
            generator.onMainPassComplete.Subscribe(onPassComplete ??= () => glyphCount = ordinal);
            text.FrameUpdated += onFrame ??= Advance;
            Follow();
            if (playOnEnable) Play();
            else Redraw();
        }

        private void OnDisable()
        {
            if (text == null) return;
            UniTextMeshGenerator generator = text.MeshGenerator;
            generator.onRebuildStart.Unsubscribe(onRebuildStart);
            generator.onGlyph.Unsubscribe(onGlyph);
            generator.onMainPassComplete.Unsubscribe(onPassComplete);
            text.FrameUpdated -= onFrame;
            if (subscribed != null) subscribed.Changed -= onHandlerChanged;
            subscribed = null;
            // The text shows whole again without the reveal.
            text.SetDirty(UniTextDirty.Mesh);
            text = null;
        }

        // A change of the handler's state redraws the glyphs it is shaping.
        private void Follow()
        {
            RevealHandler next = isActiveAndEnabled ? handler?.Handler : null;
            if (ReferenceEquals(next, subscribed)) return;
            if (subscribed != null) subscribed.Changed -= onHandlerChanged;
            subscribed = next;
            if (next != null) next.Changed += onHandlerChanged ??= (IStateChangeSource _, in StateChange _) => Redraw();
        }

        private void Redraw()
        {
            if (text != null) text.SetDirty(UniTextDirty.Mesh);
        }

        private void Advance()
        {
            if (!playing || IsComplete) return;
            elapsed += PlaybackTime.Delta(clock);
            Redraw();
        }

        private void RevealGlyph()
        {
            UniTextMeshGenerator generator = text.MeshGenerator;
            int k = ordinal++;
            float start = k / glyphsPerSecond;
            float progress = glyphDuration > 0f ? (elapsed - start) / glyphDuration : elapsed >= start ? 1f : 0f;
            if (progress >= 1f) return;
            if (progress <= 0f)
            {
                Color32[] colors = generator.ColorData;
                for (int i = generator.faceBaseIdx; i < generator.faceBaseIdx + 4; i++) colors[i].a = 0;
                return;
            }
            handler?.Handler?.Apply(new RevealGlyphInfo(k, generator.currentCluster, progress, generator, generator.faceBaseIdx));
        }
    }
}

/*
 * Computes Time.timeScale, fixedDeltaTime and maximumDeltaTime from pause, debug freeze, hitstop,
 * a default scale and eight slow-motion slots, and drives a global sky-clock shader value. Every
 * mutator ends in Apply, which recomputes from scratch: pause, freeze or remaining hitstop give
 * zero; otherwise the slowest active slot multiplies DefaultTimeScale. Tick advances the sky
 * clock, reads the F2–F4 debug keys, then ages hitstop and slots. Dispose restores the timing
 * values captured at construction.
 */
namespace Mirarix;

using System;
using UnityEngine;
using UnityEngine.InputSystem;
using VContainer.Unity;

/// <summary>ポーズ・デバッグ停止・スロー・ヒットストップから Time.timeScale を決める。</summary>
public sealed class TimeManager : ITickable, IDisposable
{
    static readonly int SkyClockId = Shader.PropertyToID("_MirarixSkyClock");

    /// <summary>
    /// Slots are reused and never reallocated; a Handle of 0 marks a slot as free.
    /// </summary>
    readonly TimeManager.Slowmo[] Slots = new TimeManager.Slowmo[8];
    /// <summary>
    /// Captured at construction so that Dispose can restore them.
    /// </summary>
    readonly float OriginalScale = Time.timeScale;
    readonly float OriginalFixedDelta = Time.fixedDeltaTime;
    readonly float OriginalMaxDelta = Time.maximumDeltaTime;
    /// <summary>
    /// Handles are pre-incremented, so the first is 1 and 0 stays free to mean "none".
    /// </summary>
    uint NextHandle;
    uint DebugSlowmo;
    float HitstopRemaining;
    bool Paused;
    bool DebugFrozen;
    bool AnimateMenuSky;
    float SkyTime = Time.time;

    public bool IsPausedOrDebugFrozen => Paused || DebugFrozen;

    public bool AcceptsGameplayFeedback => !IsPausedOrDebugFrozen;

    public float PauseAwareUnscaledDelta => IsPausedOrDebugFrozen ? 0f : Time.unscaledDeltaTime;

    public float DefaultTimeScale { get; private set; } = 1f;

    public GlobalTimeState CurrentTimeState { get; private set; }

    public TimeManager()
    {
        for (int i = 0; i < Slots.Length; i++) Slots[i] = new TimeManager.Slowmo();
        Shader.SetGlobalVector(SkyClockId, new Vector4(SkyTime, 1f, 0f, 0f));
    }

    public void SetPauseOverride(bool active, bool animateMenuSky = false)
    {
        Paused = active;
        // The menu sky animates only while paused.
        AnimateMenuSky = active & animateMenuSky;
        Apply();
    }

    public void SetDebugFreeze(bool active)
    {
        DebugFrozen = active;
        Apply();
    }

    public void SetDefaultTimeScale(float scale)
    {
        // Negative values clamp to zero. A default of 0 freezes time but still reports Regular or
        // Slowed.
        DefaultTimeScale = Mathf.Max(0f, scale);
        Apply();
    }

    public void PlaySlowmo(AnimationCurve scale, float duration, FeedbackClock clock = FeedbackClock.PauseAwareUnscaled)
    {
        // A non-positive duration is rejected, which also keeps Sample from dividing by zero.
        if (!AcceptsGameplayFeedback || scale == null || duration <= 0f) return;
        var slot = Acquire();
        slot.Curve = scale;
        slot.Duration = duration;
        slot.Clock = clock;
        // Stores the curve's first value as a floor-limited scale; Sample re-evaluates the curve
        // on every Apply anyway.
        slot.Scale = Mathf.Max(0.01f, scale.Evaluate(0f));
        Apply();
    }

    /// <summary>持続スローの開始。返す番号を EndSlowmo に渡して解除する。</summary>
    public uint BeginSlowmo(float scale, float fadeInDuration = 0f, float fadeOutDuration = 0f)
    {
        // Returns 0 while paused, and EndSlowmo(0) does nothing, so callers can always hand back
        // what they got.
        if (!AcceptsGameplayFeedback) return 0;
        var slot = Acquire();
        slot.Sustained = true;
        slot.Scale = Mathf.Max(0.01f, scale);
        slot.FadeIn = Mathf.Max(0f, fadeInDuration);
        slot.FadeOut = Mathf.Max(0f, fadeOutDuration);
        Apply();
        return slot.Handle;
    }

    /// <summary>持続スローの解除。該当がなければ何もしない。</summary>
    public void EndSlowmo(uint handle)
    {
        if (handle == 0) return;
        foreach (var slot in Slots)
        {
            if (slot.Handle != handle || !slot.Sustained || slot.Releasing) continue;
            // ReleaseStart is sampled before Releasing is set, so fade-out starts from the current
            // value. For example, scale 0.5 with a 1 s fade-in, ended at 0.5 s, starts at 0.75 and
            // rises to 1.
            slot.ReleaseStart = Sample(slot);
            slot.Releasing = true;
            slot.Elapsed = 0f;
            if (slot.FadeOut <= 0f) slot.Handle = 0;     // フェードなしは即終了
            Apply();
            return;
        }
    }

    public void Hitstop(float duration)
    {
        if (!AcceptsGameplayFeedback) return;
        // Overlapping hitstops take the longer remaining time: 0.1 s left plus Hitstop(0.05) stays
        // 0.1 s.
        HitstopRemaining = Mathf.Max(HitstopRemaining, duration);
        Apply();
    }

    /// <summary>すべてのスローとヒットストップを即時終了する。</summary>
    public void ClearFeedback()
    {
        // Zeroing handles frees every slot, and clearing DebugSlowmo makes the next F3 start a new
        // slow motion.
        foreach (var slot in Slots) slot.Handle = 0;
        HitstopRemaining = 0f;
        DebugSlowmo = 0;
        Apply();
    }

    public void ResetTimeState()
    {
        Paused = DebugFrozen = false;
        ClearFeedback();
    }

    public void DebugStopTime()
    {
        SetDebugFreeze(!DebugFrozen);
    }

    public void DebugEnterSlowMotion()
    {
        // F3 toggles: a second press releases the debug slow motion it started.
        if (DebugSlowmo != 0)
        {
            EndSlowmo(DebugSlowmo);
            DebugSlowmo = 0;
            return;
        }
        DebugSlowmo = BeginSlowmo(0.37f, 0f, 0f);
    }

    public void DebugResume()
    {
        DebugFrozen = false;
        ClearFeedback();
    }

    public void Tick()
    {
        // The sky uses unscaled time only in the menu pause; otherwise it follows scaled time,
        // stopping during gameplay pause and slowing with slow motion.
        SkyTime += AnimateMenuSky && !DebugFrozen
            ? Time.unscaledDeltaTime
            : Time.deltaTime;
        Shader.SetGlobalVector(SkyClockId, new Vector4(SkyTime, 1f, 0f, 0f));

        // デバッグ用キー
        var keyboard = Keyboard.current;
        if (keyboard != null)
        {
            if (keyboard.f2Key.wasPressedThisFrame) DebugStopTime();
            if (keyboard.f3Key.wasPressedThisFrame) DebugEnterSlowMotion();
            if (keyboard.f4Key.wasPressedThisFrame) DebugResume();
        }

        // While paused or frozen nothing ages, so hitstop and slow motion resume where they
        // stopped.
        if (IsPausedOrDebugFrozen) return;

        // Hitstop ages on unscaled time because timeScale is 0 during it, and scaled time would
        // never advance.
        HitstopRemaining = Mathf.Max(0f, HitstopRemaining - Time.unscaledDeltaTime);
        foreach (var slot in Slots)
        {
            if (slot.Handle == 0) continue;
            slot.Elapsed += slot.Clock == FeedbackClock.Scaled
                ? Time.deltaTime : Time.unscaledDeltaTime;
            // Sustained slots expire only after release, once the fade-out time has passed;
            // one-shot slots expire after Duration.
            if ((!slot.Sustained && slot.Elapsed >= slot.Duration)
                || (slot.Releasing && slot.Elapsed >= slot.FadeOut))
                slot.Handle = 0;
        }
        Apply();
    }

    /// <summary>空きスロットを返す。無ければ最古のスロットを譲る。</summary>
    TimeManager.Slowmo Acquire()
    {
        // The first free slot wins; otherwise the lowest handle, the oldest, is evicted.
        var free = Slots[0];
        foreach (var candidate in Slots)
        {
            if (candidate.Handle == 0) { free = candidate; break; }
            if (candidate.Handle < free.Handle) free = candidate;
        }
        free.Handle = ++NextHandle;
        free.Elapsed = 0f;
        free.Curve = null;
        free.Sustained = free.Releasing = false;
        free.FadeIn = free.FadeOut = 0f;
        free.Clock = FeedbackClock.PauseAwareUnscaled;
        return free;
    }

    static float Sample(TimeManager.Slowmo slot)
    {
        // Lerp clamps its t, so past the fade the value holds at its end: a release rises from
        // ReleaseStart to 1, and a sustained slot falls from 1 to Scale. One-shot curve values are
        // floored at 0.01.
        if (slot.Releasing) return Mathf.Lerp(slot.ReleaseStart, 1f, slot.FadeOut > 0f ? slot.Elapsed / slot.FadeOut : 1f);
        if (slot.Sustained) return Mathf.Lerp(1f, slot.Scale, slot.FadeIn > 0f ? slot.Elapsed / slot.FadeIn : 1f);
        return Mathf.Max(0.01f, slot.Curve.Evaluate(Mathf.Clamp01(slot.Elapsed / slot.Duration)));
    }

    void Apply()
    {
        // The strongest slow motion wins: with slots sampling 0.5 and 0.3, activeScale is 0.3.
        float activeScale = float.PositiveInfinity;
        foreach (var slot in Slots)
            if (slot.Handle != 0) activeScale = Mathf.Min(activeScale, Sample(slot));
        bool feedback = !float.IsPositiveInfinity(activeScale);
        bool zero = IsPausedOrDebugFrozen || HitstopRemaining > 0f;
        CurrentTimeState = zero ? GlobalTimeState.Stopped : feedback ? GlobalTimeState.Slowed : GlobalTimeState.Regular;

        // For example, DefaultTimeScale 1 with the debug slow motion gives 0.37.
        float scale = zero ? 0f : DefaultTimeScale * (feedback ? activeScale : 1f);
        Time.timeScale = scale;

        // Physics steps scale with time, so 0.02 becomes 0.0074 at 0.37. When time is stopped the
        // originals are kept, and the 0.01 floor avoids a near-zero step.
        Time.fixedDeltaTime = OriginalFixedDelta * (zero ? 1f : Mathf.Max(0.01f, scale));
        Time.maximumDeltaTime = OriginalMaxDelta * (zero ? 1f : Mathf.Max(0.01f, scale));
    }

    public void Dispose()
    {
        Shader.SetGlobalVector(SkyClockId, Vector4.zero);
        Time.timeScale = OriginalScale;
        Time.fixedDeltaTime = OriginalFixedDelta;
        Time.maximumDeltaTime = OriginalMaxDelta;
    }

    /// <summary>
    /// Mutable state for one slot; Handle 0 means unused, and the other fields are reset in
    /// Acquire.
    /// </summary>
    sealed class Slowmo
    {
        public uint Handle;
        public float Scale;
        public float Elapsed;
        public float Duration;
        public float FadeIn;
        public float FadeOut;
        public float ReleaseStart;
        public bool Sustained;
        public bool Releasing;
        public FeedbackClock Clock;
        public AnimationCurve Curve;
    }
}

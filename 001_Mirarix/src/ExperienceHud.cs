/*
 * Drives the experience bar and its feedback from the injected progression's events. It updates a
 * slider, starts a scale pop and a shake on each gain, and flashes an image on level-up. Construct
 * registers the slider's RectTransform with the shake manager and keeps the uint handles that
 * AddShake returns, so those shakes can be stopped later; a handle of 0 means none is held.
 * LateUpdate re-syncs every frame and advances the pop and flash timers unless the clock is paused
 * or debug-frozen.
 */
using UnityEngine;
using UnityEngine.UI;
using VContainer;

namespace Mirarix
{
    public sealed class ExperienceHud : MonoBehaviour
    {
        public Slider Experience;
        public Image LevelUpFlash;
        PlayerProgression progression;
        PlayerSettings settings;
        ShakeManager shake;
        TimeManager clock;
        RectTransform target;
        Vector3 baselineScale;
        uint gainShake, maxShake;
        /// <summary>
        /// Both timers start at infinity, so the first sample gives t ≥ 1: there is no pop and the
        /// flash alpha is zero until an event resets them to 0.
        /// </summary>
        float popElapsed = float.PositiveInfinity, flashElapsed = float.PositiveInfinity;

        [Inject]
        public void Construct(PlayerProgression progression, PlayerSettings settings, ShakeManager shake, TimeManager clock)
        {
            // Detaches from a previously injected progression first, so a second injection leaves
            // no duplicate handlers or stale shake registration.
            Unsubscribe();
            this.progression = progression;
            this.settings = settings;
            this.shake = shake;
            this.clock = clock;
            if (Experience)
            {
                target = (RectTransform)Experience.transform;
                baselineScale = target.localScale;
                shake.RegisterTarget(target, target.localPosition, target.localRotation);
            }
            progression.Changed += Refresh;
            progression.ExperienceGained += OnExperience;
            progression.LevelGained += OnLevel;
            Refresh();
        }

        void OnEnable()
        {
            if (progression != null) Refresh();
        }

        void OnDisable() => ClearFeedback();

        void OnExperience()
        {
            if (!isActiveAndEnabled || !target) return;
            popElapsed = 0f;
            shake.StopShake(target, gainShake);
            // Stopping the previous gain shake before adding a new one keeps at most one gain
            // shake per target, so rapid gains restart it instead of stacking.
            gainShake = shake.AddShake(target, settings.ExperienceFeedback.GainShake, false);
        }

        void OnLevel(int level)
        {
            if (!isActiveAndEnabled || !LevelUpFlash) return;
            flashElapsed = 0f;
            ApplyFlash();
        }

        void Refresh()
        {
            if (Experience) Experience.SetValueWithoutNotify(progression.NormalizedExperience);
            if (!isActiveAndEnabled || !target) return;
            // The maxShake == 0 check starts the max-level shake only once; the handle is cleared
            // only when progression drops below max level.
            if (progression.IsMaxLevel && maxShake == 0)
                maxShake = shake.AddShake(target, settings.ExperienceFeedback.MaxLevelShake, true);
            else if (!progression.IsMaxLevel)
            {
                shake.StopShake(target, maxShake);
                maxShake = 0;
                if (progression.Level == 1 && progression.Experience == 0f) ClearFeedback();
            }
        }

        void LateUpdate()
        {
            if (progression == null || clock.IsPausedOrDebugFrozen) return;
            Refresh();
            var curves = settings.ExperienceFeedback;
            popElapsed += Time.deltaTime;
            flashElapsed += Time.deltaTime;
            if (target)
            {
                // Example: PopDuration 0.2 and popElapsed 0.1 give t = 0.5. The 0.001 floor avoids
                // dividing by zero when the duration is 0.
                var t = popElapsed / Mathf.Max(.001f, curves.PopDuration);
                var pop = t < 1f && curves.PopCurve != null ? curves.PopCurve.Evaluate(t) : 0f;
                // A negative PopScale is clamped to 0; with PopScale 0.3 and a curve value of 0.5,
                // the scale is baseline × 1.15.
                target.localScale = baselineScale * (1f + Mathf.Max(0f, curves.PopScale) * pop);
            }
            ApplyFlash();
        }

        void ApplyFlash()
        {
            if (!LevelUpFlash || settings == null) return;
            var curves = settings.ExperienceFeedback;
            var t = flashElapsed / Mathf.Max(.001f, curves.LevelFlashDuration);
            var alpha = t < 1f && curves.LevelFlashAlpha != null ? Mathf.Clamp01(curves.LevelFlashAlpha.Evaluate(t)) : 0f;
            LevelUpFlash.color = new(1f, 1f, 1f, alpha);
            // The flash object is deactivated whenever alpha is 0, which includes after the
            // duration ends and when no alpha curve is set.
            LevelUpFlash.gameObject.SetActive(alpha > 0f);
        }

        void ClearFeedback()
        {
            if (shake != null && target)
            {
                shake.StopShake(target, gainShake);
                shake.StopShake(target, maxShake);
                target.localScale = baselineScale;
            }
            gainShake = maxShake = 0;
            popElapsed = flashElapsed = float.PositiveInfinity;
            if (LevelUpFlash)
            {
                LevelUpFlash.color = new(1f, 1f, 1f, 0f);
                LevelUpFlash.gameObject.SetActive(false);
            }
        }

        void Unsubscribe()
        {
            if (progression == null) return;
            progression.Changed -= Refresh;
            progression.ExperienceGained -= OnExperience;
            progression.LevelGained -= OnLevel;
            ClearFeedback();
            if (shake != null && target) shake.UnregisterTarget(target);
        }

        void OnDestroy() => Unsubscribe();
    }
}

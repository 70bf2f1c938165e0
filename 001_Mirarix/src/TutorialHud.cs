/*
 * Shows the tutorial message and dismiss hint unless the player hid them, which persists in
 * PlayerPrefs, or the tutorial planet was destroyed this run. The toggle input flips the
 * persistent flag, a game reset clears the per-run dismissal, and OnDestroy removes all three
 * subscriptions.
 */
using BelraLix;
using UnityEngine;
using VContainer;

namespace Mirarix
{
    public sealed class TutorialHud : MonoBehaviour
    {
        public UniText Message;
        public UniText DismissHint;

        /// <summary>
        /// Stored as 1 when hidden and 0 otherwise; absent means shown.
        /// </summary>
        const string PreferenceKey = "MIRARIX.TutorialHidden";
        InputManager input;
        GameManager game;
        PlanetManager planets;
        bool hidden;
        /// <summary>
        /// Set when a tutorial planet is destroyed and cleared on reset or when the toggle makes
        /// the tutorial visible again.
        /// </summary>
        bool dismissedForRun;

        [Inject]
        public void Construct(InputManager input, GameManager game, PlanetManager planets)
        {
            Unsubscribe();
            this.input = input;
            this.game = game;
            this.planets = planets;
            hidden = PlayerPrefs.GetInt(PreferenceKey, 0) != 0;
            dismissedForRun = false;
            input.TutorialTogglePerformed += Toggle;
            game.Resetting += ResetRun;
            planets.PlanetDestroyed += OnPlanetDestroyed;
            Refresh();
        }

        void OnEnable()
        {
            if (input != null)
                Refresh();
        }

        void ResetRun()
        {
            dismissedForRun = false;
            Refresh();
        }

        void OnPlanetDestroyed(PlanetActor planet)
        {
            if (!planet.IsTutorial)
                return;
            dismissedForRun = true;
            Refresh();
        }

        /// <summary>
        /// Turning it back on also clears the run dismissal so the text reappears at once; the
        /// preference is saved immediately.
        /// </summary>
        void Toggle()
        {
            hidden = !hidden;
            if (!hidden)
                dismissedForRun = false;
            PlayerPrefs.SetInt(PreferenceKey, hidden ? 1 : 0);
            PlayerPrefs.Save();
            Refresh();
        }

        /// <summary>
        /// Visible only when neither flag is set; missing text objects are skipped.
        /// </summary>
        void Refresh()
        {
            var visible = !hidden && !dismissedForRun;
            if (Message)
                Message.gameObject.SetActive(visible);
            if (DismissHint)
                DismissHint.gameObject.SetActive(visible);
        }

        void Unsubscribe()
        {
            if (input != null)
                input.TutorialTogglePerformed -= Toggle;
            if (game != null)
                game.Resetting -= ResetRun;
            if (planets)
                planets.PlanetDestroyed -= OnPlanetDestroyed;
        }

        void OnDestroy()
        {
            Unsubscribe();
        }
    }
}

/*
 * Runs the menu screens (main, pause, death, options) and a yes/no popup. Button clicks become
 * GameManager calls, and the options controls edit settings through a draft. Injection supplies
 * settings and timer, and Bind supplies the game. Start wires every listener, fills the resolution
 * dropdown and shows the screen for the current state, and Dispose removes those same listeners.
 * Show stores the state it was opened for in origin, which CloseOptions later uses to return to
 * the right menu. The refreshing flag stops values pushed into controls from being written back
 * into the draft.
 */
using System.Collections.Generic;
using System.Globalization;
using FMODUnity;
using BelraLix;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using VContainer;
using VContainer.Unity;

namespace Mirarix
{
    public sealed class MenuManager : MonoBehaviour, IStartable, System.IDisposable
    {
        public GameObject ScreenRoot;
        public GameObject MainMenu, PauseMenu, Options, DeathMenu;
        public Button Play, Resume, PauseRestart, Restart, MainOptions, PauseOptions, MainQuit, PauseQuit, DeathQuit, PauseMainMenu, DeathMainMenu, Back, Cancel, Save;
        public Slider Sensitivity;
        public UniText SensitivityValue;
        public UniText FinalTime;
        public Toggle Fullscreen;
        public UniTextDropdown Resolution;
        public MessagePopup Popup;
        public EventReference OpenSound, CloseSound, ClickSound;

        /// <summary>
        /// Each button is paired with its game handler so Dispose can remove the exact delegate
        /// instances that were added; a fresh lambda would not match in RemoveListener.
        /// </summary>
        private readonly List<(Button button, UnityEngine.Events.UnityAction handler)> bindings = new();
        private SettingsManager settings;
        private RunTimer timer;
        private GameManager game;
        /// <summary>
        /// State the screen was last shown for; CloseOptions uses it to decide whether the main or
        /// the pause menu reappears.
        /// </summary>
        private GameState origin = GameState.MainMenu;
        /// <summary>
        /// True only while RefreshOptions writes draft values into the controls, so the change
        /// handlers ignore those writes.
        /// </summary>
        private bool refreshing;

        [Inject]
        public void Construct(SettingsManager settings, RunTimer timer)
        {
            this.settings = settings;
            this.timer = timer;
        }

        /// <summary>
        /// Game may still be unset when Start runs; Start then skips Show, and the button lambdas
        /// read this field only at click time.
        /// </summary>
        public void Bind(GameManager value)
        {
            game = value;
        }

        /// <summary>
        /// The handler is added before the shared click sound, so it runs first on each click; the
        /// pair is recorded for Dispose.
        /// </summary>
        void Listen(Button button, UnityEngine.Events.UnityAction handler)
        {
            button.onClick.AddListener(handler);
            button.onClick.AddListener(Click);
            bindings.Add((button, handler));
        }

        void IStartable.Start()
        {
            Listen(Play, () => game.Play());
            Listen(Resume, () => game.Play());
            Listen(PauseRestart, () => game.Restart());
            Listen(Restart, () => game.Restart());
            Listen(PauseMainMenu, () => game.ReturnToMenu());
            Listen(DeathMainMenu, () => game.ReturnToMenu());
            Listen(MainOptions, OpenOptions);
            Listen(PauseOptions, OpenOptions);
            Listen(MainQuit, Quit);
            Listen(PauseQuit, Quit);
            Listen(DeathQuit, Quit);
            Listen(Back, BackFromOptions);
            Listen(Cancel, CancelOptions);
            Listen(Save, SaveOptions);

            Sensitivity.onValueChanged.AddListener(SetSensitivity);
            Fullscreen.onValueChanged.AddListener(SetFullscreen);
            Resolution.OnValueChanged.AddListener(SetResolution);

            // Labels keep the order of settings.Resolutions, so a dropdown index is also a list
            // index in SetResolution; an entry of 1920 by 1080 reads "1920 × 1080".
            var labels = new List<string>();
            foreach (var item in settings.Resolutions)
                labels.Add($"{item.x} × {item.y}");
            Resolution.ClearOptions();
            Resolution.AddOptions(labels);
            Popup.Hide();

            // Controls are synced to the draft before the first Show so options open with current
            // values.
            RefreshOptions();
            if (game != null)
                Show(game.State);
        }

        /// <summary>
        /// Only the panel matching the state is left active, and the whole root is hidden while
        /// Playing. wasOpen is read before the root changes, so the close sound plays only when
        /// leaving an open screen for play. On death the elapsed time is truncated to whole
        /// seconds, so 125.7 becomes "02:05". Focus goes to Restart, Resume or Play; any other
        /// state clears the selection.
        /// </summary>
        public void Show(GameState state)
        {
            var wasOpen = ScreenRoot.activeSelf;
            origin = state;
            Resolution.Hide();
            Popup.Hide();
            Options.SetActive(false);
            MainMenu.SetActive(state == GameState.MainMenu);
            PauseMenu.SetActive(state == GameState.Paused);
            DeathMenu.SetActive(state == GameState.Dead);
            ScreenRoot.SetActive(state != GameState.Playing);
            if (state == GameState.Dead)
            {
                var seconds = (int)timer.Elapsed;
                FinalTime.Text = $"Время: {seconds / 60:00}:{seconds % 60:00}";
            }
            if (state == GameState.Paused)
                PlayUI(OpenSound);
            else if (state == GameState.Playing && wasOpen)
                PlayUI(CloseSound);
            Select(state == GameState.Dead ? Restart : state == GameState.Paused ? Resume : state == GameState.MainMenu ? Play : null);
        }

        /// <summary>
        /// Returns true when the back action was consumed here. While the popup is open, back is
        /// swallowed without closing it, so the question must be answered. Outside options it
        /// returns false and leaves the action to the caller. An expanded dropdown is collapsed
        /// before options are left.
        /// </summary>
        public bool HandleBack()
        {
            if (Popup.IsOpen)
                return true;
            if (!Options.activeSelf)
                return false;
            if (Resolution.IsExpanded)
            {
                Resolution.Hide();
                return true;
            }
            BackFromOptions();
            return true;
        }

        /// <summary>
        /// The draft is reset with settings.Cancel and the controls are refreshed before the page
        /// appears; focus starts on Back.
        /// </summary>
        void OpenOptions()
        {
            settings.Cancel();
            RefreshOptions();
            MainMenu.SetActive(false);
            PauseMenu.SetActive(false);
            Options.SetActive(true);
            PlayUI(OpenSound);
            Select(Back);
        }

        /// <summary>
        /// With no pending changes options close at once. Otherwise the popup asks, and its
        /// callback saves or cancels before closing, so the draft is never left dirty after
        /// leaving.
        /// </summary>
        void BackFromOptions()
        {
            Resolution.Hide();
            if (!settings.HasChanges)
            {
                CloseOptions();
                return;
            }
            PlayUI(OpenSound);
            Popup.Show("Сохранить изменения?", save =>
            {
                if (save)
                    settings.Save();
                else
                    settings.Cancel();
                CloseOptions();
            });
        }

        /// <summary>
        /// Focus returns to whichever Options button matches origin, so keyboard or gamepad
        /// navigation resumes where it left.
        /// </summary>
        void CloseOptions()
        {
            Options.SetActive(false);
            MainMenu.SetActive(origin == GameState.MainMenu);
            PauseMenu.SetActive(origin == GameState.Paused);
            PlayUI(CloseSound);
            Select(origin == GameState.MainMenu ? MainOptions : PauseOptions);
        }

        /// <summary>
        /// Refreshing after the save resyncs the controls and hides the Save and Cancel buttons
        /// once HasChanges clears.
        /// </summary>
        void SaveOptions()
        {
            settings.Save();
            RefreshOptions();
        }

        void CancelOptions()
        {
            settings.Cancel();
            RefreshOptions();
        }

        /// <summary>
        /// The label is updated here only for user changes; RefreshOptions updates it itself after
        /// the flag is cleared.
        /// </summary>
        void SetSensitivity(float value)
        {
            if (refreshing)
                return;
            settings.Draft.MouseSensitivity = value;
            UpdateDirty();
            UpdateSensitivityLabel();
        }

        void SetFullscreen(bool value)
        {
            if (!refreshing)
            {
                settings.Draft.Fullscreen = value;
                UpdateDirty();
            }
        }

        /// <summary>
        /// IndexOf in RefreshOptions yields -1 when the draft size is not in the list, and that
        /// index or any out-of-range one is ignored here.
        /// </summary>
        void SetResolution(int index)
        {
            if (refreshing || index < 0 || index >= settings.Resolutions.Count)
                return;
            var value = settings.Resolutions[index];
            settings.Draft.Width = value.x;
            settings.Draft.Height = value.y;
            UpdateDirty();
        }

        void RefreshOptions()
        {
            refreshing = true;
            Sensitivity.SetValueWithoutNotify(settings.Draft.MouseSensitivity);
            Fullscreen.SetIsOnWithoutNotify(settings.Draft.Fullscreen);
            Resolution.SetValueWithoutNotify(settings.Resolutions.IndexOf(new Vector2Int(settings.Draft.Width, settings.Draft.Height)));
            refreshing = false;
            UpdateSensitivityLabel();
            UpdateDirty();
        }

        void UpdateSensitivityLabel()
        {
            // Formatted in ru-RU, so 1.5 shows as "1,50" with a comma separator.
            SensitivityValue.Text = settings.Draft.MouseSensitivity.ToString("0.00", CultureInfo.GetCultureInfo("ru-RU"));
        }

        /// <summary>
        /// Save and Cancel are visible only while the draft differs from the stored settings.
        /// </summary>
        void UpdateDirty()
        {
            Save.gameObject.SetActive(settings.HasChanges);
            Cancel.gameObject.SetActive(settings.HasChanges);
        }

        /// <summary>
        /// The Unity bool test treats a destroyed target as null, and the null-conditional skips
        /// scenes with no EventSystem.
        /// </summary>
        static void Select(Selectable target)
        {
            EventSystem.current?.SetSelectedGameObject(target ? target.gameObject : null);
        }

        void Click()
        {
            PlayUI(ClickSound);
        }

        /// <summary>
        /// Fire-and-forget: the instance is released right after start so FMOD frees it when
        /// playback ends; unassigned references are skipped.
        /// </summary>
        static void PlayUI(EventReference sound)
        {
            if (sound.IsNull)
                return;
            var instance = RuntimeManager.CreateInstance(sound);
            instance.start();
            instance.release();
        }

        static void Quit()
        {
            Application.Quit();
        }

        /// <summary>
        /// After Clear, a second call finds no button pairs left to remove.
        /// </summary>
        public void Dispose()
        {
            foreach (var binding in bindings)
            {
                binding.button.onClick.RemoveListener(binding.handler);
                binding.button.onClick.RemoveListener(Click);
            }
            bindings.Clear();
            Sensitivity.onValueChanged.RemoveListener(SetSensitivity);
            Fullscreen.onValueChanged.RemoveListener(SetFullscreen);
            Resolution.OnValueChanged.RemoveListener(SetResolution);
        }
    }

    /// <summary>
    /// Yes/no dialog holding one pending callback at a time.
    /// </summary>
    public sealed class MessagePopup : MonoBehaviour
    {
        public UniText Label;
        public Button Yes;
        public Button No;
        System.Action<bool> answer;

        public bool IsOpen => gameObject.activeSelf;

        /// <summary>
        /// Removing before adding keeps exactly one listener per button across repeated Show calls;
        /// SetAsLastSibling draws the popup above its siblings and Yes gets focus.
        /// </summary>
        public void Show(string message, System.Action<bool> callback)
        {
            answer = callback;
            Label.Text = message;
            Yes.onClick.RemoveListener(Save);
            No.onClick.RemoveListener(Discard);
            Yes.onClick.AddListener(Save);
            No.onClick.AddListener(Discard);
            gameObject.SetActive(true);
            transform.SetAsLastSibling();
            EventSystem.current?.SetSelectedGameObject(Yes.gameObject);
        }

        /// <summary>
        /// Dropping the callback means hiding from outside, as Show in MenuManager does, abandons
        /// the question without answering it.
        /// </summary>
        public void Hide()
        {
            answer = null;
            gameObject.SetActive(false);
        }

        void Save() { Close(true); }
        void Discard() { Close(false); }

        /// <summary>
        /// The callback is copied because Hide clears it, and it is invoked after Hide so it can
        /// call Show again without its new callback being wiped.
        /// </summary>
        void Close(bool save)
        {
            var handler = answer;
            Hide();
            handler?.Invoke(save);
        }
    }
}

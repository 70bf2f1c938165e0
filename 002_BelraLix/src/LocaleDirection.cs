using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace BelraLix
{
    /// <summary>
    /// Applies <see cref="InlineDirection.InterfaceRightToLeft"/> from the locale selected in the
    /// Localization package once the first scene has loaded, and again whenever the selected locale
    /// changes.
    /// </summary>
    internal static class LocaleDirection
    {
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        internal static void Follow()
        {
            if (!InlineDirection.FollowLocale || !Application.isPlaying || !LocalizationSettings.HasSettings) {
                return;
            }
            // Removing the handler first keeps a repeated Follow from subscribing Apply twice.
            LocalizationSettings.SelectedLocaleChanged -= Apply;
            LocalizationSettings.SelectedLocaleChanged += Apply;
            AsyncOperationHandle<UnityEngine.Localization.Locale> selected = LocalizationSettings.SelectedLocaleAsync;
            // Applies the locale already selected once loading finishes, because
            // SelectedLocaleChanged does not fire for it.
            selected.Completed += handle => Apply(handle.Result);
        }

        private static void Apply(UnityEngine.Localization.Locale locale)
        {
            if (!Application.isPlaying || !InlineDirection.FollowLocale) {
                return;
            }
            // A null locale leaves the interface left-to-right.
            InlineDirection.InterfaceRightToLeft = locale != null && InlineDirection.IsRightToLeftLanguage(locale.Identifier.Code);
        }
    }
}

// Stand-in for the Localization package's selected locale (UnityEngine.Localization: Locale, LocaleIdentifier,
// Settings.LocalizationSettings) and the Addressables handle it answers with (UnityEngine.ResourceManagement
// AsyncOperationHandle<T>); written from Unity's documentation and this project's callers, not Unity's code. A
// project has Localization settings once an instance is set; selecting a locale raises SelectedLocaleChanged, and
// SelectedLocaleAsync answers at once with the selected locale.
using System;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.Localization
{
    /// <summary>A language tag such as "ar" or "en-GB".</summary>
    public readonly struct LocaleIdentifier
    {
        public LocaleIdentifier(string code) => Code = code;

        public string Code { get; }

        public override string ToString() => Code;
    }

    public class Locale : ScriptableObject
    {
        public LocaleIdentifier Identifier { get; set; }

        public static Locale CreateLocale(string code)
        {
            var locale = CreateInstance<Locale>();
            locale.Identifier = new LocaleIdentifier(code);
            locale.name = code;
            return locale;
        }
    }
}

namespace UnityEngine.Localization.Settings
{
    public class LocalizationSettings : ScriptableObject
    {
        static LocalizationSettings s_Instance;
        Locale m_SelectedLocale;

        /// <summary>The project's settings; null where the project has none.</summary>
        public static LocalizationSettings Instance
        {
            get => s_Instance;
            set => s_Instance = value;
        }

        public static bool HasSettings => s_Instance != null;

        /// <summary>Raised after the selected locale changed, with the new one.</summary>
        public static event Action<Locale> SelectedLocaleChanged;

        public static Locale SelectedLocale
        {
            get => s_Instance != null ? s_Instance.m_SelectedLocale : null;
            set
            {
                if (s_Instance == null) throw new InvalidOperationException("The project has no Localization settings.");
                if (s_Instance.m_SelectedLocale == value) return;
                s_Instance.m_SelectedLocale = value;
                SelectedLocaleChanged?.Invoke(value);
            }
        }

        /// <summary>The selected locale, complete at once: the stand-in loads nothing.</summary>
        public static AsyncOperationHandle<Locale> SelectedLocaleAsync => new AsyncOperationHandle<Locale>(SelectedLocale);
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    /// <summary>A finished operation with its result; a handler added to Completed runs at once.</summary>
    public readonly struct AsyncOperationHandle<TObject>
    {
        public AsyncOperationHandle(TObject result) => Result = result;

        public TObject Result { get; }

        public bool IsDone => true;

        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add => value?.Invoke(this);
            remove { }
        }
    }
}

// Stand-in for the Localization package's LocalizedString and its string tables (UnityEngine.Localization); written from Unity's documentation and this project's
// callers, not Unity's code. Tables are kept in memory and filled by the host (SetEntry): an entry has a text per
// locale code. A string reads the selected locale's text; StringChanged hears the text when a handler is added,
// when the selected locale changes and when the entry is set again.
using System;
using System.Collections.Generic;
using UnityEngine.Localization.Settings;

namespace UnityEngine.Localization
{
    [Serializable]
    public class LocalizedString
    {
        public delegate void ChangeHandler(string value);

        static readonly Dictionary<(string table, string entry, string locale), string> s_Entries = new Dictionary<(string, string, string), string>();
        static event Action s_TablesChanged;

        [SerializeField] string m_TableReference;
        [SerializeField] string m_TableEntryReference;
        ChangeHandler m_StringChanged;

        public LocalizedString() { }

        public LocalizedString(string tableReference, string entryReference)
        {
            m_TableReference = tableReference;
            m_TableEntryReference = entryReference;
        }

        public string TableReference { get => m_TableReference; set { m_TableReference = value; RefreshString(); } }
        public string TableEntryReference { get => m_TableEntryReference; set { m_TableEntryReference = value; RefreshString(); } }

        /// <summary>Whether the string names no table entry.</summary>
        public bool IsEmpty => string.IsNullOrEmpty(m_TableReference) || string.IsNullOrEmpty(m_TableEntryReference);

        /// <summary>The entry's text in the selected locale; null when the table has none.</summary>
        public string GetLocalizedString()
        {
            if (IsEmpty) return null;
            string code = LocalizationSettings.SelectedLocale != null ? LocalizationSettings.SelectedLocale.Identifier.Code : null;
            return code != null && s_Entries.TryGetValue((m_TableReference, m_TableEntryReference, code), out string text) ? text : null;
        }

        public event ChangeHandler StringChanged
        {
            add
            {
                if (m_StringChanged == null)
                {
                    LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
                    s_TablesChanged += OnTablesChanged;
                }
                m_StringChanged += value;
                value(GetLocalizedString());
            }
            remove
            {
                m_StringChanged -= value;
                if (m_StringChanged != null) return;
                LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
                s_TablesChanged -= OnTablesChanged;
            }
        }

        public bool RefreshString()
        {
            m_StringChanged?.Invoke(GetLocalizedString());
            return m_StringChanged != null;
        }

        void OnLocaleChanged(Locale locale) => RefreshString();
        void OnTablesChanged() => RefreshString();

        /// <summary>Stand-in only: sets the text of a table entry in a locale ("en").</summary>
        public static void SetEntry(string table, string entry, string localeCode, string text)
        {
            s_Entries[(table, entry, localeCode)] = text;
            s_TablesChanged?.Invoke();
        }
    }
}


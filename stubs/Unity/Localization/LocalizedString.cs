// Stand-in for Unity's Localization package: LocalizedString, a reference to an entry of a string
// table. The stand-in keeps the table and entry names; nothing here looks strings up.
using System;

namespace UnityEngine.Localization
{
    [Serializable]
    public class LocalizedString
    {
        public string TableReference;
        public string TableEntryReference;

        public bool IsEmpty => string.IsNullOrEmpty(TableReference) && string.IsNullOrEmpty(TableEntryReference);
    }
}

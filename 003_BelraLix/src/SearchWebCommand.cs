using System;
using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// Open a web search — or any address the command is made for — for the selected text. The
    /// text is trimmed, cut to at most 1000 characters, URL-escaped and put into the address in
    /// place of its {0}; the address opens in the browser.
    /// </summary>
    [Serializable]
    [TypeDescription("Open a web search — or any address — for the selected text")]
    public class SearchWebCommand : TextCommand
    {
        const int MaxQueryLength = 1000;

        [SerializeField, StatePassive]
        [Tooltip("Search address; {0} stands for the selected text, URL-escaped.")]
        string searchUrl = "https://www.google.com/search?q={0}";

        public SearchWebCommand() { }

        public SearchWebCommand(string title, string searchUrl) : base(title)
        {
            // Checked here, but the default constructor and serialized values are not, so Execute
            // checks again.
            if (!HasPlaceholder(searchUrl))
                throw new ArgumentException(
                    "The search address needs a {0} placeholder for the selected text.", nameof(searchUrl));

            this.searchUrl = searchUrl;
        }

        public override bool IsApplicable(in TextCommandContext context)
            => context.CanCopy;

        public override void Execute(in TextCommandContext context)
        {
            if (!HasPlaceholder(searchUrl))
                throw new InvalidOperationException(
                    "SearchWebCommand needs a search address with a {0} placeholder; '" + searchUrl + "' has none.");

            string text = context.Selectable.GetSelectedText().Trim();
            // Cut in UTF-16 units; if unit 1000 opens a surrogate pair, 999 are kept, so a pair is
            // never split.
            if (text.Length > MaxQueryLength)
                text = text.Substring(0, char.IsHighSurrogate(text[MaxQueryLength - 1]) ? MaxQueryLength - 1 : MaxQueryLength);

            // Every {0} in the address gets the same escaped text.
            Application.OpenURL(searchUrl.Replace("{0}", Uri.EscapeDataString(text)));
        }

        public override bool Matches(TextCommand command)
            => base.Matches(command)
            && string.Equals(searchUrl, ((SearchWebCommand)command).searchUrl, StringComparison.Ordinal);

        /// <summary>
        /// A null address counts as having no placeholder; the search is ordinal.
        /// </summary>
        static bool HasPlaceholder(string url) => url != null && url.IndexOf("{0}", StringComparison.Ordinal) >= 0;

        protected override TextCommand __LS_CreateStateCopyCore() => new SearchWebCommand();
    }
}

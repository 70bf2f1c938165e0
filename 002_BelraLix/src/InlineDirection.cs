using System;
using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// Whether inline layout proceeds from left to right or right to left.
    ///
    /// Normally this follows the selected locale. Applications in which the
    /// interface direction is separate from the content language can disable
    /// locale following and set a manual interface direction.
    /// </summary>
    public static class InlineDirection
    {
        static System.Func<Transform, bool> resolver;
        static bool interfaceRightToLeft;
        static bool followLocale = true;

        static readonly string[] RightToLeftScripts =
        {
            "adlm", "arab", "aran", "armi", "hebr", "mand", "mend", "nkoo", "rohg", "samr", "syrc", "thaa", "yezi"
        };

        /// <summary>
        /// Entries in these lists must stay lowercase because tags are lowered before lookup.
        /// </summary>
        static readonly string[] RightToLeftLanguages =
        {
            "acm", "acq", "aeb", "afb", "apc", "apd", "ar", "arc", "arq", "ars", "ary", "arz", "ayl", "azb", "bal",
            "bqi", "ckb", "dv", "fa", "glk", "he", "hnd", "iw", "ji", "khw", "ks", "lah", "lrc", "mzn", "nqo", "pbt",
            "pnb", "prs", "ps", "pst", "rhg", "sd", "sdh", "skr", "syr", "ug", "ur", "yi"
        };

        static readonly string[] RightToLeftInRegion =
        {
            "az-iq", "az-ir", "ha-cm", "ha-sd", "kk-af", "kk-cn", "kk-ir", "kk-mn", "ku-iq", "ku-ir", "ku-lb",
            "ky-cn", "ms-cc", "pa-pk", "tg-pk", "uz-af"
        };

        static readonly string[] LeftToRightInRegion =
        {
            "sd-in", "ug-kz", "ug-mn"
        };

        /// <summary>
        /// Raised when the effective inline direction changes.
        /// </summary>
        public static event System.Action Changed;

        /// <summary>
        /// Effective interface direction when <see cref="FollowLocale"/> is disabled.
        /// </summary>
        public static bool InterfaceRightToLeft
        {
            get => interfaceRightToLeft;
            set
            {
                // Changed is raised only when the value actually differs.
                if (interfaceRightToLeft == value)
                {
                    return;
                }

                interfaceRightToLeft = value;
                NotifyChanged();
            }
        }

        /// <summary>
        /// Whether interface direction follows the active locale.
        /// </summary>
        public static bool FollowLocale
        {
            get => followLocale;
            set
            {
                if (followLocale == value)
                {
                    return;
                }

                followLocale = value;
                // Changed is not raised here; the switch is handed to LocaleDirection.Follow.
                LocaleDirection.Follow();
            }
        }

        /// <summary>
        /// Effective inline direction for a Transform.
        /// </summary>
        public static bool IsRightToLeft(Transform target)
        {
            // A null target is always left-to-right. Once a resolver is set, the manual interface
            // direction is no longer consulted.
            return target != null && (resolver == null ? interfaceRightToLeft : resolver(target));
        }

        /// <summary>
        /// Lets a higher layer inherit direction from detached containers.
        /// </summary>
        public static void SetResolver(System.Func<Transform, bool> value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            // Only one resolver may be registered. Passing an equal delegate again is allowed and
            // changes nothing.
            if (resolver != null && resolver != value)
            {
                throw new InvalidOperationException("Inline direction is already resolved by another layout engine.");
            }

            resolver = value;
        }

        /// <summary>
        /// Notifies layout roots after asynchronous locale activation completes.
        /// </summary>
        public static void NotifyChanged()
        {
            Changed.SafeInvoke();
        }

        /// <summary>
        /// Whether a language tag naturally proceeds from right to left.
        ///
        /// A four-letter second tag component is taken as the writing script and
        /// decides on its own; otherwise the second component is taken as the
        /// region. Comparisons are case-insensitive. A region exception can make a
        /// normally left-to-right language right-to-left or the reverse.
        /// </summary>
        public static bool IsRightToLeftLanguage(string languageTag)
        {
            if (languageTag == null)
            {
                throw new ArgumentNullException(nameof(languageTag));
            }

            // Both '-' and '_' separate components, so "ar_EG" and "ar-EG" match alike. An empty
            // tag yields "" and so false.
            string[] components = languageTag.Split('-', '_');
            // A script component decides alone and the region is never read. For example,
            // "pa-Arab-PK" is right-to-left through "arab".
            if (components.Length > 1 && components[1].Length == 4 && char.IsLetter(components[1][0]))
            {
                return Array.IndexOf(RightToLeftScripts, components[1].ToLowerInvariant()) >= 0;
            }

            string language = components[0].ToLowerInvariant();
            if (components.Length > 1)
            {
                // Region exceptions override the language list. For example, "pa-PK" is
                // right-to-left and "sd-IN" is left-to-right. Components after the second are
                // ignored.
                string region = language + "-" + components[1].ToLowerInvariant();
                if (Array.IndexOf(RightToLeftInRegion, region) >= 0)
                {
                    return true;
                }

                if (Array.IndexOf(LeftToRightInRegion, region) >= 0)
                {
                    return false;
                }
            }

            return Array.IndexOf(RightToLeftLanguages, language) >= 0;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace BelraLix
{
    /// <summary>
    /// BCP 47 language tags by one-byte slot, so a text range carries a byte per code point. Slot
    /// 0 is "no language": what a malformed tag gets, and every tag once all 255 slots are taken.
    /// Tags compare ignoring case.
    /// </summary>
    internal static class LanguageRegistry
    {
        // language (2-3 letters, optional extlang, or 4-8 letters), script, region, variants,
        // extensions and a private-use part, each after a hyphen.
        private static readonly Regex WellFormed = new Regex(
            @"^(([a-z]{2,3}(-[a-z]{3}){0,3})|[a-z]{4,8})(-[a-z]{4})?(-([a-z]{2}|[0-9]{3}))?(-([a-z0-9]{5,8}|[0-9][a-z0-9]{3}))*(-[0-9a-wy-z](-[a-z0-9]{2,8})+)*(-x(-[a-z0-9]{1,8})+)?$|^x(-[a-z0-9]{1,8})+$",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        private static readonly Dictionary<string, byte> slots = new Dictionary<string, byte>(StringComparer.OrdinalIgnoreCase);
        private static readonly List<string> tags = new List<string> { null };

        public static bool IsWellFormed(string tag) => tag != null && WellFormed.IsMatch(tag);

        public static byte Register(string tag)
        {
            if (!IsWellFormed(tag)) return 0;
            lock (slots)
            {
                if (slots.TryGetValue(tag, out byte slot)) return slot;
                if (tags.Count > byte.MaxValue) return 0;
                slot = (byte)tags.Count;
                tags.Add(tag);
                slots.Add(tag, slot);
                return slot;
            }
        }

        /// <summary>The tag of a slot, or null for slot 0 and slots never given out.</summary>
        public static string Get(byte slot)
        {
            lock (slots)
            {
                return slot < tags.Count ? tags[slot] : null;
            }
        }
    }
}

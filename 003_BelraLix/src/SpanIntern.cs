using System;
using System.Collections.Generic;

namespace BelraLix
{
    /// <summary>
    /// One string per distinct content, so markup parameters parsed again and again allocate once.
    /// Strings are found by the hash of their chars, without making one to look it up. The table
    /// only grows.
    /// </summary>
    internal static class SpanIntern
    {
        private static readonly Dictionary<int, List<string>> byHash = new Dictionary<int, List<string>>();

        public static string Get(ReadOnlySpan<char> text)
        {
            int hash = string.GetHashCode(text);
            lock (byHash)
            {
                if (!byHash.TryGetValue(hash, out List<string> strings))
                {
                    byHash.Add(hash, strings = new List<string>(1));
                }
                foreach (string existing in strings)
                {
                    if (text.SequenceEqual(existing)) return existing;
                }
                string created = text.ToString();
                strings.Add(created);
                return created;
            }
        }
    }
}

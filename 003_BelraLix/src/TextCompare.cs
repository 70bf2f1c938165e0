using System;

namespace BelraLix
{
    /// <summary>Ordinal comparisons ignoring case, for markup names and tokens.</summary>
    internal static class TextCompare
    {
        public static bool EqualsIgnoreCase(this string text, string other) => string.Equals(text, other, StringComparison.OrdinalIgnoreCase);

        public static bool EqualsIgnoreCase(this ReadOnlySpan<char> text, string other) => text.Equals(other.AsSpan(), StringComparison.OrdinalIgnoreCase);
    }
}

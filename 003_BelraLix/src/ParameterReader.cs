using System;
using System.Globalization;

namespace BelraLix
{
    /// <summary>
    /// Reads the slots of a markup parameter: slot i is the i-th ',' token of its first ';'
    /// segment. An empty or missing slot reads as absent.
    /// </summary>
    public ref struct ParameterReader
    {
        private readonly ReadOnlySpan<char> segment;
        private int next;

        public ParameterReader(string parameter)
        {
            ParameterTokenizer.Next((parameter ?? string.Empty).AsSpan(), ';', out segment);
        }

        public bool IsEmpty => segment.Trim().IsEmpty;

        /// <summary>The trimmed token of the slot; false when the slot is empty or missing.</summary>
        public bool TryGetSlot(int slot, out ReadOnlySpan<char> token)
        {
            ReadOnlySpan<char> rest = segment;
            for (int i = 0; ; i++)
            {
                int skip = ParameterTokenizer.Next(rest, ',', out token);
                token = token.Trim();
                if (i == slot) return !token.IsEmpty;
                if (skip >= rest.Length) break;
                rest = rest.Slice(skip);
            }
            token = default;
            return false;
        }

        /// <summary>A number in the invariant culture ('.' for decimals).</summary>
        /// <summary>The next slot in order, from slot 0; false when it is empty or past the last.</summary>
        public bool Next(out ReadOnlySpan<char> token) => TryGetSlot(next++, out token);

        public static bool ParseFloat(ReadOnlySpan<char> text, out float value)
        {
            return float.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }
    }
}

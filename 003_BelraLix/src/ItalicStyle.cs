using System;
using System.Globalization;
using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// Italic style request for a glyph range, written to and read from a
    /// markup token.
    /// </summary>
    /// <remarks>
    /// Token mapping:
    /// <list type="bullet">
    /// <item><c>""</c> → default (upright).</item>
    /// <item><c>"f"</c> → <c>ItalicMode.FontSlant</c>.</item>
    /// <item><c>"r"</c> → <c>ItalicMode.RealOnly</c>.</item>
    /// <item>a number → <c>ItalicMode.Synthetic</c> with <c>slant</c> rounded to an integer.</item>
    /// </list>
    /// </remarks>
    [Serializable]
    public struct ItalicStyle : IMarkupValue
    {
        public ItalicMode mode;
        public int        slant;

        /// <inheritdoc cref="IMarkupValue.ToToken"/>
        public string ToToken()
        {
            switch (mode)
            {
                // Modes without a token of their own write "", which reads back as the default
                // style.
                default: return "";
                // Invariant culture keeps the token independent of the current locale.
                case ItalicMode.Synthetic: return slant.ToString(CultureInfo.InvariantCulture);
                case ItalicMode.FontSlant: return "f";
                case ItalicMode.RealOnly:  return "r";
            }
        }

        /// <summary>
        /// A null string gives an empty span and so resets to the default.
        /// </summary>
        public void FromToken(string token) => FromToken(token.AsSpan());

        // An empty or unparsable token resets to the default style.
        internal void FromToken(ReadOnlySpan<char> token)
        {
            if (token.IsEmpty)
            {
                this = default;
                return;
            }

            // Matching ignores case, so "F" reads as FontSlant but is written back as "f".
            if (token.EqualsIgnoreCase("f"))
            {
                this = new ItalicStyle { mode = ItalicMode.FontSlant };
            }
            else if (token.EqualsIgnoreCase("r"))
            {
                this = new ItalicStyle { mode = ItalicMode.RealOnly };
            }
            else if (ParameterReader.ParseFloat(token, out var angle))
            {
                // Fractions round to an integer, e.g. "12.6" gives slant 13.
                this = new ItalicStyle { mode = ItalicMode.Synthetic, slant = Mathf.RoundToInt(angle) };
            }
            else
            {
                this = default;
            }
        }
    }
}

/*
 * Maps unit names to UnitKind values and back through one table, where both "px" and "abs" read as
 * Absolute but Absolute always writes as "px".
 */
using System;

namespace BelraLix
{
    internal static class UnitNames
    {
        internal static readonly (string name, UnitKind kind)[] All =
        {
            ("px", UnitKind.Absolute),
            ("%", UnitKind.Percent),
            ("em", UnitKind.Em),
            ("delta", UnitKind.Delta),
            ("abs", UnitKind.Absolute),
        };

        /// <summary>
        /// Absolute and any other kind not listed fall to "px".
        /// </summary>
        internal static string Name(UnitKind unit)
        {
            switch (unit)
            {
                case UnitKind.Percent:
                    return "%";
                case UnitKind.Em:
                    return "em";
                case UnitKind.Delta:
                    return "delta";
                default:
                    return "px";
            }
        }

        internal static UnitKind Kind(string name)
        {
            if (!TryKind(name, out UnitKind kind))
            {
                throw new ArgumentException($"Unknown unit name '{name}'.", nameof(name));
            }

            return kind;
        }

        /// <summary>
        /// A case-insensitive linear scan where the first match wins. A null or unknown name
        /// returns false with kind set to Absolute, and Kind turns that into an ArgumentException.
        /// </summary>
        internal static bool TryKind(string name, out UnitKind kind)
        {
            foreach ((string candidate, UnitKind candidateKind) in All)
            {
                if (string.Equals(candidate, name, StringComparison.OrdinalIgnoreCase))
                {
                    kind = candidateKind;
                    return true;
                }
            }

            kind = UnitKind.Absolute;
            return false;
        }
    }
}

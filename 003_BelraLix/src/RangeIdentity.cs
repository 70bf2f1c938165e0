/*
 * Identifies a markup range by its start and end in the source. Two applications from the same
 * source span compare and hash equal.
 */
using System;

namespace BelraLix
{
    /// <summary>Which markup range of a text a modifier application belongs to: its place in the source markup.</summary>
    public readonly struct RangeIdentity : IEquatable<RangeIdentity>
    {
        public readonly int sourceStart;
        public readonly int sourceEnd;

        public RangeIdentity(int sourceStart, int sourceEnd)
        {
            this.sourceStart = sourceStart;
            this.sourceEnd = sourceEnd;
        }

        /// <summary>
        /// Both ends must match: spans 3..10 and 3..12 are different ranges.
        /// </summary>
        public bool Equals(RangeIdentity other) => sourceStart == other.sourceStart && sourceEnd == other.sourceEnd;

        public override bool Equals(object obj) => obj is RangeIdentity other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(sourceStart, sourceEnd);

        public static bool operator ==(RangeIdentity a, RangeIdentity b) => a.Equals(b);

        public static bool operator !=(RangeIdentity a, RangeIdentity b) => !a.Equals(b);
    }
}

using System;

namespace BelraLix
{
    /// <summary>One segment of a range (a piece a wrap or a direction change cut off); the default is the whole range.</summary>
    public readonly struct RangeSegmentId : IEquatable<RangeSegmentId>
    {
        public readonly int index;

        public RangeSegmentId(int index) => this.index = index;

        public bool Equals(RangeSegmentId other) => index == other.index;

        public override bool Equals(object obj) => obj is RangeSegmentId other && Equals(other);

        public override int GetHashCode() => index;

        public static bool operator ==(RangeSegmentId a, RangeSegmentId b) => a.index == b.index;

        public static bool operator !=(RangeSegmentId a, RangeSegmentId b) => a.index != b.index;
    }
}

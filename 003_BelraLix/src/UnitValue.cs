/*
 * Serializable pair of a float and a UnitKind, with a factory helper for each kind, conversion to
 * pixels and value-based equality.
 */
using System;

namespace BelraLix
{
    [Serializable]
    public struct UnitValue : IEquatable<UnitValue>
    {
        public float value;
        public UnitKind unit;

        public UnitValue(float value, UnitKind unit)
        {
            this.value = value;
            this.unit = unit;
        }

        public static UnitValue Absolute(float value)
        {
            return new UnitValue(value, UnitKind.Absolute);
        }

        public static UnitValue Percent(float value)
        {
            return new UnitValue(value, UnitKind.Percent);
        }

        public static UnitValue Em(float value)
        {
            return new UnitValue(value, UnitKind.Em);
        }

        public static UnitValue Delta(float value)
        {
            return new UnitValue(value, UnitKind.Delta);
        }

        public float ResolvePx(float emSize)
        {
            return ResolvePx(value, unit, emSize);
        }

        /// <summary>
        /// Only Em scales by emSize, so Em(1.5) with an emSize of 16 gives 24. Absolute, Percent
        /// and Delta values pass through unchanged.
        /// </summary>
        public static float ResolvePx(float value, UnitKind unit, float emSize)
        {
            return unit == UnitKind.Em ? value * emSize : value;
        }

        /// <summary>
        /// Floats are compared exactly, and the units must match too, so 10 px and 10 % are not
        /// equal.
        /// </summary>
        public bool Equals(UnitValue other)
        {
            return value == other.value && unit == other.unit;
        }

        public override bool Equals(object obj)
        {
            return obj is UnitValue other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(value, unit);
        }
    }
}

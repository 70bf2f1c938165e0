/*
 * Serializable pair of a Unity Vector2 and a UnitKind, with value equality and no pixel conversion
 * of its own.
 */
using System;
using UnityEngine;

namespace BelraLix
{
    [Serializable]
    public struct UnitVector2 : IEquatable<UnitVector2>
    {
        public Vector2 value;
        public UnitKind unit;

        public UnitVector2(Vector2 value, UnitKind unit)
        {
            this.value = value;
            this.unit = unit;
        }

        /// <summary>
        /// Vector2.Equals compares components exactly, unlike Unity's approximate == operator, so
        /// Equals stays consistent with the hash.
        /// </summary>
        public bool Equals(UnitVector2 other)
        {
            return value.Equals(other.value) && unit == other.unit;
        }

        public override bool Equals(object obj)
        {
            return obj is UnitVector2 other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(value, unit);
        }
    }
}

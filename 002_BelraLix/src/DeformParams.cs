/*
 * Value type holding an amplitude, a scale and a 2D offset, compared field by field and hashed
 * over the same fields.
 */
using System;
using UnityEngine;

namespace BelraLix
{
	public struct DeformParams : IEquatable<DeformParams>
	{
		public float amplitude;
		public float scale;
		public Vector2 offset;

		public bool Equals(DeformParams other)
		{
			// Uses float ==, so a NaN field makes a value unequal to itself.
			return amplitude == other.amplitude
				&& scale == other.scale
				&& offset.x == other.offset.x
				&& offset.y == other.offset.y;
		}

		public override bool Equals(object obj)
		{
			return obj is DeformParams other && Equals(other);
		}

		public override int GetHashCode()
		{
			return HashCode.Combine(amplitude, scale, offset);
		}
	}
}

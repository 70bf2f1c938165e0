using System;

namespace BelraLix
{
	/// <summary>
	/// Integer replication of a laid-out content along the horizontal layout axis: copies run
	/// from <see cref="First"/> to <see cref="End"/> exclusive, spaced by <see cref="Period"/>.
	/// </summary>
	internal readonly struct ContentRepeat : IEquatable<ContentRepeat>
	{
		private readonly float period;
		private readonly int first;
		private readonly int extra;

		/// <param name="period">
		/// Layout-space distance between successive copy origins. Positive and finite.
		/// </param>
		/// <param name="first">
		/// First baked copy. Negative entries reproduce content to the left of its laid-out origin.
		/// </param>
		/// <param name="end">
		/// One past the last baked copy. The range must include copy 0, the laid-out content itself.
		/// </param>
		public ContentRepeat(float period, int first, int end)
		{
			// Written as !(period > 0) so that NaN is rejected too.
			if (!(period > 0) || float.IsInfinity(period))
				throw new ArgumentOutOfRangeException(
					nameof(period), period, "A repeat period must be positive and finite.");
			// Copy 0 must lie in [first, end), so first ≤ 0 and end ≥ 1.
			if (first > 0 || end < 1)
				throw new ArgumentOutOfRangeException(
					nameof(first), $"Copies {first}..{end} leave out the laid-out content.");
			this.period = period;
			this.first = first;
			// Counts copies beyond copy 0. With first -1 and end 2, extra is 2 and End gives back
			// 2. With exactly one copy, extra is 0 and IsActive is false.
			this.extra = end - first - 1;
		}

		/// <summary>Layout-space distance between successive copy origins.</summary>
		public float Period => period;

		/// <summary>The first baked copy; copies run to <see cref="End"/> exclusive.</summary>
		public int First => first;

		/// <summary>One past the last baked copy.</summary>
		public int End => first + extra + 1;

		/// <summary>
		/// True when the content repeats at all.
		/// </summary>
		public bool IsActive => extra > 0;

		/// <summary>
		/// The layout-space shift of a copy.
		/// </summary>
		public float Offset(int copy) => copy * period;

		/// <summary>
		/// Which copy's slice of the period a <paramref name="x"/> position falls in. Positions
		/// outside the baked range read as the nearest baked copy.
		/// </summary>
		public int CopyAt(float x, float origin)
		{
			if (!IsActive) return 0;
			// Floor rather than truncation: an offset of -0.5 periods gives copy -1, not 0.
			int copy = (int)Math.Floor((x - origin) / period);
			// The upper bound first + extra is End - 1, the last baked copy.
			return Math.Clamp(copy, first, first + extra);
		}

		public bool Equals(ContentRepeat other) =>
			period.Equals(other.period) && first == other.first && extra == other.extra;
		public override bool Equals(object obj) => obj is ContentRepeat other && Equals(other);
		public override int GetHashCode() => HashCode.Combine(period, first, extra);
	}
}

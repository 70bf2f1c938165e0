using System;
using UnityEngine;

namespace BelraLix
{
	/// <summary>
	/// One color stop on a 0..1 ramp.
	/// </summary>
	[Serializable]
	public struct GradientStop
	{
		/// <summary>
		/// Range bounds only the Inspector slider; the constructor stores any value.
		/// </summary>
		[Range(0f, 1f)]
		public float time;
		public Color color;

		public GradientStop(float time, Color color)
		{
			this.time = time;
			this.color = color;
		}
	}
}

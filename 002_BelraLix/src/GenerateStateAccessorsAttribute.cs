using System;

namespace BelraLix
{
	/// <summary>
	/// Mark an assembly for generated private state accessors.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false)]
	public sealed class GenerateStateAccessorsAttribute : Attribute
	{
		/// <summary>Accessor marker's simple name.</summary>
		public string Marker { get; set; }
	}
}

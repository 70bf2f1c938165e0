using UnityEngine;

namespace BelraLix
{
	/// <summary>
	/// Inline drawer for a shared parameter's Default field.
	/// </summary>
	public sealed class DefaultParameterAttribute : PropertyAttribute { }
}

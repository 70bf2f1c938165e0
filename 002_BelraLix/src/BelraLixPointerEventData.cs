using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;

namespace BelraLix
{
	/// <summary>Event data for a BelraLix input pointer, with that pointer's kind and physical identity.</summary>
	public sealed class BelraLixPointerEventData : ExtendedPointerEventData
	{
		public PointerKind Kind { get; internal set; }
		/// <summary>
		/// Shared by every event of one device; PointerPresence keys hover tracking by it.
		/// </summary>
		public int PhysicalPointerId { get; internal set; }
		public bool Canceled { get; internal set; }

		public BelraLixPointerEventData(EventSystem eventSystem) : base(eventSystem)
		{
		}
	}
}

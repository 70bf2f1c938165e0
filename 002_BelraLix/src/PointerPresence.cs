using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace BelraLix
{
	/// <summary>
	/// The pointers holding a component under them, keyed by their identity. A mouse and a touch and a pen are each
	/// their own entry, so one pointer's exit does not revoke what another pointer entered.
	/// </summary>
	internal sealed class PointerPresence
	{
		private readonly Dictionary<int, PointerEventData> inside = new Dictionary<int, PointerEventData>();

		/// <summary>The pointers currently inside.</summary>
		public Dictionary<int, PointerEventData>.ValueCollection Pointers => inside.Values;
		public bool Any => inside.Count > 0;

		/// <summary>The identity an event belongs to: a BelraLix pointer by its physical id, any other pointer by its own, with all mouse buttons as one.</summary>
		public static int Identity(PointerEventData pointer)
			=> pointer is BelraLixPointerEventData handle ? handle.PhysicalPointerId : pointer.pointerId >= 0 ? pointer.pointerId : PointerInputModule.kMouseLeftId;

		public bool Holds(int identity) => inside.ContainsKey(identity);
		public void Enter(PointerEventData pointer)
		{
			// Overwrites, so entering twice keeps one entry holding the latest event data.
			inside[Identity(pointer)] = pointer;
		}
		public void Exit(PointerEventData pointer)
		{
			// Exiting a pointer that never entered does nothing.
			inside.Remove(Identity(pointer));
		}

		// A component disabled mid-hover misses the Exits and Enters that happen while it is away: its entries are set
		// aside and re-checked against what the pointers still hover when it returns.
		private readonly List<PointerEventData> suspended = new List<PointerEventData>();

		public void Suspend()
		{
			// Suspending twice appends duplicates. Resume collapses them because Enter overwrites.
			suspended.AddRange(inside.Values);
			inside.Clear();
		}

		/// <summary>Re-enters what the object's hierarchy is still under; reports whether anything was, so the caller knows to announce and notify.</summary>
		public bool Resume(UnityEngine.GameObject owner)
		{
			var any = false;
			foreach (var pointer in suspended)
				// The hierarchy may have changed while the object was away: only a pointer that still hovers it counts.
				if (pointer.hovered.Contains(owner))
				{
					Enter(pointer);
					any = true;
				}
			suspended.Clear();
			return any;
		}
	}
}

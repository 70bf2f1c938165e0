using UnityEngine;
using UnityEngine.EventSystems;

namespace BelraLix
{
	/// <summary>
	/// Forwards pointer events from a component to its parent, through the BelraLix input module when that module is
	/// dispatching the event.
	/// </summary>
	internal static class PointerForward
	{
		/// <summary>Dispatches <typeparamref name="T"/> up the hierarchy from the parent of <paramref name="source"/>, returning the object that handled it.</summary>
		public static GameObject ToParent<T>(Component source, PointerEventData eventData, ExecuteEvents.EventFunction<T> handler) where T : IEventSystemHandler
		{
			var parent = source.transform.parent;
			// With no parent nothing is dispatched and null is returned, so DragToParent clears
			// the drag target.
			if (parent == null) return null;
			// When the event comes from the BelraLix module, dispatch goes through that module's
			// own ExecuteHierarchy. Otherwise it uses the standard one.
			return eventData.currentInputModule is BelraLixInputModule module
				? module.ExecuteHierarchy(parent.gameObject, eventData, handler)
				: ExecuteEvents.ExecuteHierarchy(parent.gameObject, eventData, handler);
		}

		/// <summary>Hands the begin-drag to the parent and makes whatever handled it the drag target.</summary>
		public static void DragToParent(Component source, PointerEventData eventData)
			=> eventData.pointerDrag = ToParent(source, eventData, ExecuteEvents.beginDragHandler);

		/// <summary>True when the drag is under way with <paramref name="owner"/> as its target.</summary>
		public static bool HandsOverToDrag(PointerEventData eventData, GameObject owner)
			=> eventData.dragging && eventData.pointerDrag == owner;
	}
}

/*
 * Hands out the same serialized routing profile reference for every pointer, whatever event is
 * passed in.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace BelraLix
{
	[DisallowMultipleComponent]
	[AddComponentMenu("BelraLix/Core/PointerRouting")]
	public sealed class PointerRouting : MonoBehaviour, IPointerRoutingTarget
	{
		[SerializeField] private PointerRoutingProfileRef profile;

		public PointerRoutingProfileRef Profile { get => profile; set => profile = value; }

		public PointerRoutingProfileRef GetPointerRoutingProfile(PointerEventData pointer) => profile;
	}
}

/*
 * Five serialized channels each map to a routing mode, along with a name and a hidden id. The
 * indexer picks the mode for a channel and throws for any value outside the five. EnsureIdentity
 * keeps ids unique within the set it is given.
 */
using System;
using System.Collections.Generic;
using Object = UnityEngine.Object;
using UnityEngine;
using UnityEngine.EventSystems;

namespace BelraLix
{
	[Serializable]
	public sealed class PointerRoutingProfile
	{
		[SerializeField, HideInInspector] private string id;
		[SerializeField] private string name;
		[SerializeField] private PointerRoutingMode hover;
		[SerializeField] private PointerRoutingMode primary;
		[SerializeField] private PointerRoutingMode secondary;
		[SerializeField] private PointerRoutingMode middle;
		[SerializeField] private PointerRoutingMode scroll;

		public string Id => id;
		public string Name => name;

		public PointerRoutingMode this[PointerRoutingChannel channel] => channel switch
		{
			PointerRoutingChannel.Hover => hover,
			PointerRoutingChannel.Primary => primary,
			PointerRoutingChannel.Secondary => secondary,
			PointerRoutingChannel.Middle => middle,
			PointerRoutingChannel.Scroll => scroll,
			_ => throw new ArgumentOutOfRangeException(nameof(channel))
		};

		internal static PointerRoutingProfile Create(string id, string name, PointerRoutingMode hover, PointerRoutingMode primary,
			PointerRoutingMode secondary, PointerRoutingMode middle, PointerRoutingMode scroll) => new PointerRoutingProfile
			{
				id = id,
				name = name,
				hover = hover,
				primary = primary,
				secondary = secondary,
				middle = middle,
				scroll = scroll
			};

		internal void EnsureIdentity(HashSet<string> identities)
		{
			// A non-empty id not yet in the set is kept. A duplicate id gets " Copy" added to its
			// name; for example, a second "Menu" becomes "Menu Copy". An empty id with a blank
			// name is named "Profile". Either way a new 32-hex-digit Guid is drawn until the set
			// accepts it.
			if (!string.IsNullOrEmpty(id) && identities.Add(id)) return;
			if (!string.IsNullOrEmpty(id)) name += " Copy";
			else if (string.IsNullOrWhiteSpace(name)) name = "Profile";
			do id = Guid.NewGuid().ToString("N");
			while (!identities.Add(id));
		}
	}
}

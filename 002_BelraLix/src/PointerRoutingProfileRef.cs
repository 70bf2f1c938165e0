/*
 * Refers to a routing profile by id. An unassigned or empty id reads as "default", so equality and
 * hashing compare this effective id. Resolve looks the profile up through the settings.
 */
using System;
using UnityEngine;

namespace BelraLix
{
	[Serializable]
	public struct PointerRoutingProfileRef : IEquatable<PointerRoutingProfileRef>
	{
		public const string DefaultId = "default";
		public const string ObserveId = "observe";
		public const string InteractiveId = "interactive";

		[SerializeField] private string id;

		public bool IsAssigned => !string.IsNullOrEmpty(id);
		public string Id => string.IsNullOrEmpty(id) ? DefaultId : id;

		public PointerRoutingProfileRef(string id)
		{
			this.id = id;
		}

		public PointerRoutingProfile Resolve() => BelraLixSettings.ResolvePointerProfile(Id);

		public bool Equals(PointerRoutingProfileRef other) => Id == other.Id;
		public override bool Equals(object obj) => obj is PointerRoutingProfileRef other && Equals(other);
		public override int GetHashCode() => Id.GetHashCode();
	}
}

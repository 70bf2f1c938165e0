using System;
using System.Collections.Generic;
using UnityEngine;

namespace BelraLix
{
	/// <summary>
	/// Whether a screen reader is driving the interface, the announcements made to it, and the accessible elements
	/// registered with it.
	/// </summary>
	public static class ScreenReader
	{
		private static bool active;
		public static bool IsActive => active;

		/// <summary>
		/// The format of a position announcement, index then count; replaceable for languages that word it differently.
		/// </summary>
		public static string PositionFormat { get => positionFormat; set => positionFormat = value ?? throw new ArgumentNullException(nameof(value)); }

		private static string positionFormat = "{0} of {1}";

		public static event Action ActiveChanged;

		/// <summary>
		/// Restores the default format at startup even when statics survive between play sessions.
		/// The active flag is not reset.
		/// </summary>
		[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
		private static void ResetStatics() => positionFormat = "{0} of {1}";

		public static void Announce(string text)
		{
		}

		private static readonly List<AccessibleElement> accessibleElements = new List<AccessibleElement>();

		public static void MarkStructureChanged()
		{
		}

		/// <summary>
		/// Every registration and unregistration marks the structure changed.
		/// </summary>
		internal static void Register(AccessibleElement element)
		{
			accessibleElements.Add(element);
			MarkStructureChanged();
		}

		internal static void Unregister(AccessibleElement element)
		{
			accessibleElements.Remove(element);
			MarkStructureChanged();
		}

		private static void SetActive(bool value)
		{
			// ActiveChanged is raised only on an actual change.
			if (active == value) return;
			active = value;
			UIExtensions.SafeInvoke(ActiveChanged);
		}
	}
}

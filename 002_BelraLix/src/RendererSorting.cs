/*
 * Binds by reflection, on first use, to non-public Unity members: a renderer's sorting group id
 * and its order within the group, the invalid group id, and lookup of a group by index. These are
 * cached as delegates for later calls. A missing member throws MissingMemberException or
 * MissingMethodException.
 */
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.Rendering;

namespace BelraLix
{
	internal static class RendererSorting
	{
		private static bool bound;
		private static int invalidGroup;
		private static Func<Renderer, int> groupOf;
		private static Func<Renderer, int> orderInGroup;
		private static Func<int, SortingGroup> groupAt;

		public static int InvalidGroup
		{
			get
			{
				Bind();
				return invalidGroup;
			}
		}

		public static int GroupOf(Renderer renderer)
		{
			Bind();
			return groupOf(renderer);
		}

		public static int OrderInGroup(Renderer renderer)
		{
			Bind();
			return orderInGroup(renderer);
		}

		public static SortingGroup GroupAt(int index)
		{
			Bind();
			return groupAt(index);
		}

		private static void Bind()
		{
			if (bound) return;
			const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
			invalidGroup = (int)Property(typeof(SortingGroup), "invalidSortingGroupID", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			groupOf = Getter(Property(typeof(Renderer), "sortingGroupID", flags));
			orderInGroup = Getter(Property(typeof(Renderer), "sortingGroupOrder", flags));
			groupAt = (Func<int, SortingGroup>)(typeof(SortingGroup).GetMethod("GetSortingGroupByIndex", BindingFlags.NonPublic | BindingFlags.Static, null, new[] { typeof(int) }, null)
				?? throw new MissingMethodException(typeof(SortingGroup).FullName, "GetSortingGroupByIndex")).CreateDelegate(typeof(Func<int, SortingGroup>));
			// Set last, so a bind that throws partway leaves this false and is tried again on the
			// next call.
			bound = true;
		}

		private static PropertyInfo Property(Type owner, string name, BindingFlags flags) => owner.GetProperty(name, flags) ?? throw new MissingMemberException(owner.FullName, name);
		/// <summary>
		/// Passing true lets GetGetMethod return a non-public getter.
		/// </summary>
		private static Func<Renderer, int> Getter(PropertyInfo property) => (Func<Renderer, int>)property.GetGetMethod(true).CreateDelegate(typeof(Func<Renderer, int>));
	}
}

using System.Collections.Generic;

namespace BelraLix
{
	/// <summary>
	/// The process-wide list of scene pointer targets. Targets join and leave it as they enable and disable.
	/// </summary>
	public static class WorldPointerTargets
	{
		private static readonly List<IWorldPointerTarget> active = new List<IWorldPointerTarget>(32);

		/// <summary>The registered targets, in registration order.</summary>
		public static IReadOnlyList<IWorldPointerTarget> Active => active;

		public static void Register(IWorldPointerTarget target)
		{
			// Null and targets already present are ignored, so each target appears at most once.
			if (target != null && !active.Contains(target)) active.Add(target);
		}

		public static void Unregister(IWorldPointerTarget target)
		{
			if (target != null) active.Remove(target);
		}
	}
}

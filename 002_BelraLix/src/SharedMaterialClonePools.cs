/*
 * Keeps a list of shared material clone pools and forwards each CoreLoop maintenance frame to
 * every pool, in the order they were registered.
 */
using System.Collections.Generic;

namespace BelraLix
{
    internal static class SharedMaterialClonePools
    {
        private static readonly List<ISharedMaterialClonePool> pools = new List<ISharedMaterialClonePool>();

        static SharedMaterialClonePools()
        {
            // The static constructor hooks the tick into CoreLoop once, the first time this class
            // is used.
            CoreLoop.Maintaining.Add(() => MaintenanceTick(CoreLoop.Frame));
        }

        internal static void Register(ISharedMaterialClonePool pool)
        {
            // A pool registered more than once is kept only once, compared by reference, so it is
            // not ticked twice per frame.
            for (int i = 0; i < pools.Count; i++)
                if (ReferenceEquals(pools[i], pool))
                    return;

            pools.Add(pool);
        }

        internal static void MaintenanceTick(int frame)
        {
            for (int i = 0; i < pools.Count; i++)
                pools[i].MaintenanceTick(frame);
        }
    }
}

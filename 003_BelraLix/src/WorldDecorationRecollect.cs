using System.Collections.Generic;

namespace BelraLix
{
    // Hosts ask for their batch segments to be re-collected on a later pass. The requests are
    // drained when WorldBatcher raises Preparing, and each live host refreshes its segments once.
    internal static class WorldDecorationRecollect
    {
        /// <summary>
        /// A set, so several requests from one host before a drain collapse into one refresh.
        /// </summary>
        readonly static HashSet<IWorldDecorationHost> recollectRequests = new();
        readonly static List<IWorldDecorationHost> recollectScratch = new();

        [UnityEngine.RuntimeInitializeOnLoadMethod(
            UnityEngine.RuntimeInitializeLoadType.SubsystemRegistration)]
        static void Initialize() => Hook();

        // Unsubscribe first keeps Hook idempotent across repeated subsystem registration.
        static void Hook()
        {
            WorldBatcher.Preparing -= DrainRecollectRequests;
            WorldBatcher.Preparing += DrainRecollectRequests;
        }

        // Only live Unity objects are queued.
        internal static void RequestRecollect(IWorldDecorationHost comp)
        {
            if (comp is UnityEngine.Object unityObject && unityObject != null)
            {
                recollectRequests.Add(comp);
            }
        }

        internal static void CancelRecollect(IWorldDecorationHost comp) => recollectRequests.Remove(comp);

        // The requests are copied out and cleared before refreshing, and hosts destroyed since
        // they were queued are skipped.
        static void DrainRecollectRequests()
        {
            if (recollectRequests.Count == 0)
            {
                return;
            }
            recollectScratch.Clear();
            // Clearing before any refresh means a host that requests again from inside
            // RefreshBatchSegments is kept for the next drain instead of altering the set while it
            // is read.
            recollectScratch.AddRange(recollectRequests);
            recollectRequests.Clear();
            for (int i = 0; i < recollectScratch.Count; i++)
            {
                IWorldDecorationHost comp = recollectScratch[i];
                // Unity's overloaded != treats a destroyed object as null, though the reference is
                // still held.
                if (comp is UnityEngine.Object unityObject && unityObject != null)
                {
                    comp.RefreshBatchSegments();
                }
            }
            recollectScratch.Clear();
        }
    }
}

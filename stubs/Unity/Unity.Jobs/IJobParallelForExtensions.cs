// Stand-in for Unity.Jobs.IJobParallelForExtensions (Unity engine); written from Unity's documentation and this project's callers, not Unity's code.
using System.Threading.Tasks;

namespace Unity.Jobs
{
    public static class IJobParallelForExtensions
    {
        /// <summary>
        /// Runs Execute once for every index below arrayLength, spread over threads with Parallel.For, and
        /// returns when all have run. innerloopBatchCount is not used: each index is its own work item.
        /// </summary>
        public static JobHandle Schedule<T>(this T jobData, int arrayLength, int innerloopBatchCount, JobHandle dependsOn = default)
            where T : struct, IJobParallelFor
        {
            dependsOn.Complete();
            Parallel.For(0, arrayLength, index => jobData.Execute(index));
            return default;
        }
    }
}

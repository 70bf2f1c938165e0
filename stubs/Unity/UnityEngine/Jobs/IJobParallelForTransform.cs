// Stand-in for UnityEngine.Jobs.IJobParallelForTransform and IJobParallelForTransformExtensions (Unity engine core
// module); written from Unity's documentation and this project's callers, not Unity's code. A job whose Execute runs
// once for each transform of a TransformAccessArray.
namespace UnityEngine.Jobs
{
    public interface IJobParallelForTransform
    {
        void Execute(int index, TransformAccess transform);
    }

    public static class IJobParallelForTransformExtensions
    {
        /// <summary>
        /// Runs Execute on the calling thread for every index of the array, in order, and returns when all have run.
        /// A slot whose transform is missing or destroyed is skipped.
        /// </summary>
        public static void RunReadOnly<T>(this T jobData, TransformAccessArray transforms) where T : struct, IJobParallelForTransform
        {
            for (int index = 0; index < transforms.length; index++)
            {
                Transform transform = transforms[index];
                if (transform == null) continue;
                jobData.Execute(index, new TransformAccess(transform));
            }
        }
    }
}

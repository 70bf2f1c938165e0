// Stand-in for Unity.Jobs.JobHandle (Unity engine); written from Unity's documentation and this project's callers, not Unity's code.
namespace Unity.Jobs
{
    /// <summary>
    /// The handle of a scheduled job. The stand-in runs a job while scheduling it, so every handle is
    /// already complete.
    /// </summary>
    public struct JobHandle
    {
        /// <summary>Waits until the job has run; here it has.</summary>
        public void Complete()
        {
        }
    }
}

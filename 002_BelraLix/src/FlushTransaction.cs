namespace BelraLix
{
    /// <summary>
    /// One flush of a GPU atlas: the upload target its uploads go to, and how many items it has
    /// delivered so far.
    /// </summary>
    public struct FlushTransaction
    {
        internal GpuUploadTarget target;
        internal int delivered;

        internal FlushTransaction(GpuUploadTarget target)
        {
            this.target = target;
            delivered = 0;
        }
    }
}

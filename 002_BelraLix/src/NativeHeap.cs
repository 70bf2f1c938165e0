namespace BelraLix
{
    /// <summary>
    /// Its Purge is invoked by pool maintenance, and its body is empty.
    /// </summary>
    internal static class NativeHeap
    {
        /// <summary>
        /// Purge hook invoked by pool maintenance.
        /// </summary>
        public static void Purge()
        {
        }
    }
}

namespace BelraLix
{
    /// <summary>A world-space text whose decorations go into the world batches: it gathers its batch segments again when asked.</summary>
    internal interface IWorldDecorationHost
    {
        void RefreshBatchSegments();
    }
}

namespace BelraLix
{
    /// <summary>
    /// A pool of shared material clones as <see cref="SharedMaterialClonePools"/> ticks it: once a
    /// frame, at the start of the frame, with <see cref="CoreLoop.Frame"/>.
    /// </summary>
    internal interface ISharedMaterialClonePool
    {
        /// <summary>Destroys the clones nobody has bound for long enough.</summary>
        void MaintenanceTick(int frame);
    }
}

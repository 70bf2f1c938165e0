namespace BelraLix
{
    /// <summary>
    /// A component that follows the nearest <see cref="InteractionStateHost"/>. A host that enables
    /// tells every follower on its object and below it, so a follower can bind to the host that now
    /// stands nearest.
    /// </summary>
    public interface IStateHostFollower
    {
        void OnStateHostEnabled(InteractionStateHost host);
    }
}

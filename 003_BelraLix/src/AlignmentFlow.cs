/*
 * Holds one integer depth, set once by the constructor and never changed afterwards.
 */
namespace BelraLix
{
    internal sealed class AlignmentFlow
    {
        public readonly int depth;

        public AlignmentFlow(int depth)
        {
            this.depth = depth;
        }
    }
}

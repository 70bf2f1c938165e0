namespace BelraLix
{
    public sealed partial class UniTextBuffers
    {
        /// <summary>
        /// The block that holds the frame and lies directly in the flow of parentFrame (-1 for the
        /// text's own flow): the frame's block, or the block around it nested in parentFrame.
        /// </summary>
        public int BlockInFlow(int frame, int parentFrame)
        {
            int block = layoutFrames[frame].block;
            while (true)
            {
                int parent = ParentFrame(block);
                if (parent == parentFrame || parent < 0) return block;
                block = layoutFrames[parent].block;
            }
        }

        // The innermost frame of an earlier (outer) block whose code points hold the block's; -1 for the root.
        private int ParentFrame(int block)
        {
            ref LayoutBlock inner = ref layoutBlocks[block];
            int best = -1;
            for (int f = 0; f < layoutFrames.count; f++)
            {
                ref LayoutFrame frame = ref layoutFrames[f];
                if (frame.block >= block || frame.cpStart > inner.cpStart || frame.cpEnd < inner.cpEnd) continue;
                if (best < 0 || frame.cpEnd - frame.cpStart <= layoutFrames[best].cpEnd - layoutFrames[best].cpStart) best = f;
            }
            return best;
        }
    }
}

namespace BelraLix
{
    /// <summary>
    /// What lays out a block's frames (a table lays out its cells): it measures the widths the
    /// block can take from its frames' content widths, then places its frames across the width it
    /// is given (their left and right edges) and sets the block's width.
    /// </summary>
    public interface ILayoutBlockOwner
    {
        void MeasureBlock(UniTextBuffers buffers, int blockIndex, out float minWidth, out float maxWidth);

        void ArrangeBlock(UniTextBuffers buffers, int blockIndex, float availableWidth);
        /// <summary>Once the frames' lines are laid out: sets each frame's boxY and boxHeight below the block's top, and the block's height.</summary>
        void PlaceFrames(UniTextBuffers buffers, int blockIndex);
    }
}

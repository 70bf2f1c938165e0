namespace BelraLix
{
    /// <summary>
    /// A containing block for paragraph layout: <c>width</c> is the inline measure lines wrap at,
    /// <c>marginBase</c> is the block-start edge that this scope's offsets are measured from.
    ///
    /// <c>frame</c> is the identity of the frame that established this scope,
    /// or <c>-1</c> for the document root.
    /// </summary>
    internal readonly struct ParagraphBox
    {
        /// <summary>
        /// -1 marks the document root, as built by Root.
        /// </summary>
        public readonly int frame;
        public readonly float width;
        public readonly float marginBase;

        /// <summary>
        /// Values are stored unchecked; Root passes width 0 and marginBase 0.
        /// </summary>
        public ParagraphBox(int frame, float width, float marginBase)
        {
            this.frame = frame;
            this.width = width;
            this.marginBase = marginBase;
        }

        /// <summary>The implicit initial containing block of the document root.</summary>
        public static ParagraphBox Root => new ParagraphBox(-1, 0, 0);
    }
}

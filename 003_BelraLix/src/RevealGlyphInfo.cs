namespace BelraLix
{
    /// <summary>
    /// One glyph as a reveal handler sees it: its place in the reveal order, how far it has
    /// appeared (0 not yet, 1 settled) and the quad it moves in the mesh being built.
    /// </summary>
    public readonly struct RevealGlyphInfo
    {
        /// <summary>The glyph's place in the order the text reveals in, from 0.</summary>
        public readonly int ordinal;

        /// <summary>The code point index of the glyph's cluster.</summary>
        public readonly int cluster;

        internal readonly UniTextMeshGenerator generator;
        internal readonly int baseIdx;

        internal RevealGlyphInfo(int ordinal, int cluster, float progress, UniTextMeshGenerator generator, int baseIdx)
        {
            this.ordinal = ordinal;
            this.cluster = cluster;
            Progress = progress;
            this.generator = generator;
            this.baseIdx = baseIdx;
        }

        /// <summary>0 before the glyph starts appearing, 1 once it has settled.</summary>
        public float Progress { get; }
    }
}

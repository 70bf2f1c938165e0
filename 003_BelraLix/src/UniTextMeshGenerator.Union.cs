using UnityEngine;

namespace BelraLix
{
    public sealed partial class UniTextMeshGenerator
    {
        /// <summary>The last pass's union records in GlyphUnionTable; none when no quads united.</summary>
        private GlyphUnionTable.Block unionBlock;

        /// <summary>
        /// The glyph union over the pass's quads: quads of joining letters (Arabic and the like) whose
        /// fields overlap are linked, their records go into GlyphUnionTable, and each linked quad's
        /// uv0.z names its record.
        /// </summary>
        private unsafe void Unite(UniTextBuffers buffers)
        {
            ReleaseUnion();
            int clusters = buffers.codepoints.count;
            if (QuadCount < 2) return;
            var united = new byte[clusters];
            for (int c = 0; c < clusters; c++)
            {
                JoiningType joining = UnicodeData.Provider.GetJoiningType(buffers.codepoints.data[c]);
                united[c] = joining.JoinsFollowing() || joining.JoinsPreceding() ? (byte)1 : (byte)0;
            }
            // The sequence table keeps a slot free: a power of two above the candidates.
            int tableSize = 2;
            while (tableSize <= QuadCount) tableSize *= 2;
            var candidates = new UnionCandidate[QuadCount];
            int[] links = new int[QuadCount * GlyphUnionBurst.MaxNeighbors], layerOf = new int[QuadCount], table = new int[tableSize * 2];
            fixed (Vector3* vertices = Vertices) fixed (Vector4* uv0 = Uv0) fixed (Vector4* uv1 = Uv1) fixed (Color32* colors = ColorData)
            fixed (SdfQuad* quads = Quads) fixed (byte* unitedFlags = united) fixed (UnionCandidate* gathered = candidates)
            fixed (int* linkSlots = links) fixed (int* layers = layerOf) fixed (int* sequences = table)
            {
                var mesh = new UnionMesh
                {
                    vertices = vertices, uv0 = uv0, uv1 = uv1, colors = colors, quads = quads, quadCount = QuadCount,
                    united = unitedFlags, unitedCount = clusters,
                };
                float cell;
                int count = GlyphUnionBurst.Gather(&mesh, gathered, &cell);
                var grid = new UnionGrid();
                GlyphUnionBurst.Plan(gathered, count, cell, layers, sequences, tableSize - 1, &grid);
                int[] starts = new int[grid.buckets + 1], entries = new int[grid.entries];
                fixed (int* bucketStart = starts) fixed (int* bucketEntries = entries)
                {
                    var scratch = new UnionScratch
                    {
                        candidates = gathered, links = linkSlots, layerOf = layers, bucketStart = bucketStart, bucketEntries = bucketEntries,
                    };
                    int texels = GlyphUnionBurst.Link(&mesh, &scratch, count, cell, &grid);
                    if (texels == 0) return;
                    var records = new Vector4[texels];
                    fixed (Vector4* written = records) GlyphUnionBurst.Write(&scratch, count, written);
                    unionBlock = GlyphUnionTable.Allocate(records, texels);
                    GlyphUnionBurst.Assign(&mesh, &scratch, count, unionBlock.start);
                }
            }
        }

        /// <summary>Gives the last pass's union records back to GlyphUnionTable.</summary>
        internal void ReleaseUnion()
        {
            GlyphUnionTable.Free(unionBlock);
            unionBlock = default;
        }
    }
}

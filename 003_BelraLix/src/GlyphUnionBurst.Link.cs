using System.Runtime.CompilerServices;
using Unity.Burst;
using Unity.Mathematics;
using UnityEngine;

namespace BelraLix
{
    internal static unsafe partial class GlyphUnionBurst
    {
        // ===================================================================================
        // 1b. Plan - layers and the bucket grid
        // ===================================================================================

        /// <summary>
        /// Gives every candidate the layer of its sequence (first seen, first layer) and sizes the
        /// bucket grid over the cells of size cell the candidates' bounds cover: buckets are cells
        /// merged by powers of two until neither side has more than <see cref="MaxCells"/>; the grid
        /// reports its buckets and how many candidate-bucket entries Link will store.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [BurstCompile(CompileSynchronously = true)]
        private static void PlanEntry(UnionCandidate* candidates, int count, float cell, int* layerOf, int* table, int tableMask, UnionGrid* grid)
        {
            *grid = default;
            if (count <= 0)
                return;
            int layers = 0;
            float inverseCell = 1f / cell;
            int4 span = new int4(int.MaxValue, int.MaxValue, int.MinValue, int.MinValue);
            for (int i = 0; i < count; i++)
            {
                layerOf[i] = LayerOf(table, tableMask, candidates[i].sequence, ref layers);
                int4 c = CellRange(candidates[i].bounds, inverseCell);
                span = new int4(math.min(span.x, c.x), math.min(span.y, c.y), math.max(span.z, c.z), math.max(span.w, c.w));
            }

            grid->minX = span.x;
            grid->minY = span.y;
            long width = (long)span.z - span.x, height = (long)span.w - span.y;
            int shift = 0;
            while ((width >> shift) + 1 > MaxCells || (height >> shift) + 1 > MaxCells)
                shift++;
            grid->shift = shift;
            grid->columns = (int)(width >> shift) + 1;
            grid->rows = (int)(height >> shift) + 1;
            grid->buckets = grid->columns * grid->rows;

            int entries = 0;
            for (int i = 0; i < count; i++)
            {
                int4 b = BucketRange(candidates[i].bounds, inverseCell, grid);
                entries += (b.z - b.x + 1) * (b.w - b.y + 1);
            }
            grid->entries = entries;
        }

        // ===================================================================================
        // 2b. Link - neighbours that unite, and the records they take
        // ===================================================================================

        /// <summary>
        /// Sorts the candidates into the grid's buckets and links every two of one layer that share a
        /// bucket and unite (<see cref="Unitable"/>). A candidate with more than
        /// <see cref="MaxNeighbors"/> neighbours is dropped. Every candidate left with a neighbour gets a
        /// record: <see cref="RecordHead"/> texels and <see cref="NeighborTexels"/> per neighbour,
        /// placed one after another. Returns the texels all records take.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [BurstCompile(CompileSynchronously = true)]
        private static int LinkEntry(UnionMesh* mesh, UnionScratch* scratch, int count, float cell, UnionGrid* grid)
        {
            var candidates = scratch->candidates;
            if (count <= 0 || grid->buckets <= 0)
                return 0;
            float inverseCell = 1f / cell;
            int* start = scratch->bucketStart;
            int* entries = scratch->bucketEntries;

            // Counting sort of the candidates into their buckets: bucket b holds start[b]..start[b + 1].
            for (int b = 0; b <= grid->buckets; b++)
                start[b] = 0;
            for (int i = 0; i < count; i++)
            {
                candidates[i].links = 0;
                candidates[i].dropped = 0;
                candidates[i].record = -1;
                int4 r = BucketRange(candidates[i].bounds, inverseCell, grid);
                for (int y = r.y; y <= r.w; y++)
                    for (int x = r.x; x <= r.z; x++)
                        start[y * grid->columns + x]++;
            }
            // Each count becomes the end of its bucket's run; filling backwards leaves it at the run's start.
            for (int b = 1; b <= grid->buckets; b++)
                start[b] += start[b - 1];
            for (int i = 0; i < count; i++)
            {
                int4 r = BucketRange(candidates[i].bounds, inverseCell, grid);
                for (int y = r.y; y <= r.w; y++)
                    for (int x = r.x; x <= r.z; x++)
                        entries[--start[y * grid->columns + x]] = i;
            }

            for (int b = 0; b < grid->buckets; b++)
            {
                for (int p = start[b]; p < start[b + 1]; p++)
                {
                    int i = entries[p];
                    for (int q = p + 1; q < start[b + 1]; q++)
                    {
                        int k = entries[q];
                        if (scratch->layerOf[i] != scratch->layerOf[k] || Linked(scratch, i, k))
                            continue;
                        if (!Unitable(mesh, ref candidates[i], ref candidates[k]))
                            continue;
                        AddLink(scratch, i, k);
                        AddLink(scratch, k, i);
                    }
                }
            }

            int total = 0;
            for (int i = 0; i < count; i++)
            {
                if (candidates[i].dropped != 0 || LiveLinks(scratch, i) == 0)
                    continue;
                candidates[i].record = total;
                total += RecordHead + LiveLinks(scratch, i) * NeighborTexels;
            }
            return total;
        }

        private static void AddLink(UnionScratch* s, int i, int k)
        {
            ref var c = ref s->candidates[i];
            if (c.links == MaxNeighbors)
            {
                c.dropped = 1;
                return;
            }
            s->links[i * MaxNeighbors + c.links++] = k;
        }

        private static int LiveLinks(UnionScratch* s, int i)
        {
            int live = 0;
            int links = s->candidates[i].links;
            for (int n = 0; n < links; n++)
                if (s->candidates[s->links[i * MaxNeighbors + n]].dropped == 0)
                    live++;
            return live;
        }

        // ===================================================================================
        // 2c. Write - the records
        // ===================================================================================

        /// <summary>
        /// Writes each recorded candidate's record at its offset: its origin, handle and neighbour
        /// count; its uv axes; the box of its own field the neighbours overlap; then per live
        /// neighbour the map from this candidate's uv into the neighbour's, the neighbour's handle,
        /// em scale and tap, and the neighbour's field box in this candidate's uv frame.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [BurstCompile(CompileSynchronously = true)]
        private static void WriteEntry(UnionScratch* scratch, int count, Vector4* records)
        {
            var candidates = scratch->candidates;
            for (int i = 0; i < count; i++)
            {
                ref var a = ref candidates[i];
                if (a.record < 0)
                    continue;
                Vector4* r = records + a.record;
                int live = 0;
                float4 overlap = new float4(float.MaxValue, float.MaxValue, float.MinValue, float.MinValue);
                for (int n = 0; n < a.links; n++)
                {
                    ref var b = ref candidates[scratch->links[i * MaxNeighbors + n]];
                    if (b.dropped != 0)
                        continue;
                    float4 box = BoxInto(ref b, ref a);
                    overlap = Enclose(overlap, Intersect(a.fieldBox, box));
                    Map(ref a, ref b, out var scale, out var offset);
                    Vector4* t = r + RecordHead + live * NeighborTexels;
                    t[0] = new Vector4(scale.x, scale.y, offset.x, offset.y);
                    t[1] = new Vector4(b.handle, b.emScale, b.tap.x, b.tap.y);
                    t[2] = new Vector4(box.x, box.y, box.z, box.w);
                    live++;
                }
                r[0] = new Vector4(a.origin.x, a.origin.y, a.handle, live);
                r[1] = new Vector4(a.axisU.x, a.axisU.y, a.axisV.x, a.axisV.y);
                r[2] = new Vector4(overlap.x, overlap.y, overlap.z, overlap.w);
            }
        }
    }
}

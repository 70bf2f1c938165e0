using System.Runtime.CompilerServices;
using Unity.Burst;
using Unity.Mathematics;
using UnityEngine;


namespace BelraLix
{
    [BurstCompile]
    internal static unsafe partial class GlyphUnionBurst
    {
        /// <summary>
        /// Each candidate owns this many link slots in the scratch link array, starting at its
        /// index times this.
        /// </summary>
        internal const int MaxNeighbors = 8;
        internal const int RecordHead = 3;
        internal const int NeighborTexels = 3;
        internal const int MaxCells = 64;

        internal static int Gather(UnionMesh* mesh, UnionCandidate* candidates, float* extent) => GatherEntry(mesh, candidates, extent);
        internal static void Plan(UnionCandidate* candidates, int count, float cell, int* layerOf, int* table, int tableMask, UnionGrid* grid) =>
            PlanEntry(candidates, count, cell, layerOf, table, tableMask, grid);
        internal static int Link(UnionMesh* mesh, UnionScratch* scratch, int count, float cell, UnionGrid* grid) => LinkEntry(mesh, scratch, count, cell, grid);
        internal static void Write(UnionScratch* scratch, int count, Vector4* records) => WriteEntry(scratch, count, records);
        internal static void Assign(UnionMesh* mesh, UnionScratch* scratch, int count, int blockStart) => AssignEntry(mesh, scratch, count, blockStart);

        // ===================================================================================
        // 1. Gather - one pass over the quads, friendly candidates into a packed array
        // ===================================================================================

        /// <summary>
        /// Describes every paint quad that qualifies, packs the candidates in quad order and reports
        /// their mean extent.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [BurstCompile(CompileSynchronously = true)]
        private static int GatherEntry(UnionMesh* mesh, UnionCandidate* candidates, float* extent)
        {
            var m = mesh;
            int n = 0;
            float sum = 0f;
            // Without a quad list, every primary face is read as four consecutive vertices with
            // sequence -1.
            int counted = m->quads != null ? m->quadCount : m->primaryFaces;
            for (int face = 0; face < counted; face++)
            {
                int baseIndex;
                int quadSequence;

                if (m->quads != null)
                {
                    var q = m->quads[face];
                    // Only quads with the default blend are gathered.
                    if (q.blend != default)
                        continue;
                    baseIndex = q.baseIdx;
                    quadSequence = q.sequence;
                }
                else
                {
                    baseIndex = face * 4;
                    quadSequence = -1;
                }

                if (!TryDescribe(m, baseIndex, quadSequence, out var c))
                    continue;

                candidates[n++] = c;
                // Each candidate adds the larger side of its bounds; bounds (0,0,10,4) adds 10.
                // With no candidates the extent is 0, not a division by zero.
                sum += math.max(c.bounds.z - c.bounds.x, c.bounds.w - c.bounds.y);
            }

            *extent = n > 0 ? sum / n : 0f;
            return n;
        }

        /// <summary>
        /// Turns the four corners of one axis aligned quad into its analytic form, or rejects it.
        /// </summary>
        private static bool TryDescribe(UnionMesh* m, int baseIdx, int sequence, out UnionCandidate c)
        {
            c = default;

            var e0 = m->uv1[baseIdx];
            if (e0.w >= 4f || e0.x >= 1024f)
                return false;

            var p = m->uv0[baseIdx];
            var q = m->uv0[baseIdx + 1];
            var rr = m->uv0[baseIdx + 2];
            var s = m->uv0[baseIdx + 3];
            // Corner 3 steps along u and corner 1 along v from corner 0, so w and hh are the
            // quad's uv width and height.
            float em = p.w, w = s.x - p.x, hh = q.y - p.y;
            // The negated tests also reject NaN. A negative uv0.z is rejected here, and
            // AssignEntry writes only negative values there, so assigned quads are not gathered
            // again.
            if (!(em > 1e-6f) || p.z < 0f || !(w > 1e-6f) || !(hh > 1e-6f))
                return false;

            // The quad's uv edges must be axis aligned.
            float ex = math.abs(q.x - p.x), ey = math.abs(s.y - p.y);
            if (ex > 1e-5f * w || math.abs(rr.x - s.x) > 1e-5f * w ||
                ey > 1e-5f * hh || math.abs(rr.y - q.y) > 1e-5f * hh)
                return false;

            // The unsigned compare also rejects negative records.
            int record = (int)e0.z;
            if ((uint)record >= (uint)m->unitedCount || m->united[record] == 0)
                return false;

            // The paint order is consulted only when the record is within its range.
            if (m->paintOrders != null && (uint)record < (uint)m->paintOrderCount && (m->paintOrders[record] & 1) != 0)
                return false;

            // The local-to-uv linear map, recovered from three corners; the fourth corner must satisfy
            // the parallelogram law.
            var v = m->vertices;
            float2 o = new float2(v[baseIdx].x, v[baseIdx].y);
            float2 dq = new float2(v[baseIdx + 1].x, v[baseIdx + 1].y);
            float2 dr = new float2(v[baseIdx + 2].x, v[baseIdx + 2].y);
            float2 ds = new float2(v[baseIdx + 3].x, v[baseIdx + 3].y);
            float2 d1 = ds - o, d2 = dq - o;
            // u and vv are local displacement per uv unit; a uv width of 0.5 over 10 local units
            // gives u of length 20.
            float2 u = d1 / w, vv = d2 / hh;
            float det = u.x * vv.y - u.y * vv.x;
            // det squared over the product of squared lengths is the squared sine of the angle
            // between the axes, so near-parallel axes and NaN fail.
            if (!(det * det > 1e-12f * math.lengthsq(u) * math.lengthsq(vv)))
                return false;
            // Corner 2 must lie within a relative 1e-4 of corner 1 plus corner 3 minus corner 0.
            if (math.lengthsq(dr - dq - ds + o) > 1e-8f * math.max(math.lengthsq(d1), math.lengthsq(d2)))
                return false;

            float2 tap = float2.zero;
            if (m->uv2 != null)
            {
                float rounded = math.floor(m->uv2[baseIdx].x + 0.5f);
                // form is the rounded uv2.x modulo 4; 6.4 rounds to 6 and gives 6 - 4 = 2, and -1
                // gives 3.
                float form = rounded - 16f * (math.floor(rounded * 0.25f) * 0.25f);
                if (form > 3f)
                    return false;
                // Only form 3 carries a tap, taken from uv2.yz and divided by em.
                if (form == 3f)
                    tap = new float2(m->uv2[baseIdx].y, m->uv2[baseIdx].z) / em;
            }

            // reach is the smallest overhang among the sides that extend past [0, uv1.x] by [0,
            // 1], or 0 if none do.
            float reach = float.MaxValue;
            if (-p.x >= 0f) reach = math.min(reach, -p.x);
            if (s.x - e0.x >= 0f) reach = math.min(reach, s.x - e0.x);
            if (-p.y >= 0f) reach = math.min(reach, -p.y);
            if (q.y - 1f >= 0f) reach = math.min(reach, q.y - 1f);
            if (reach == float.MaxValue)
                reach = 0f;
            // Each side is clamped to that box widened by reach; with p.x -0.2, s.x uv1.x + 0.5
            // and y inside 0..1, x runs -0.2 to uv1.x + 0.2.
            float4 fieldBox = new float4(math.max(p.x, -reach), math.max(p.y, -reach),
                                         math.min(s.x, e0.x + reach), math.min(q.y, 1f + reach));
            // An empty or NaN field box is rejected.
            if (!(fieldBox.x < fieldBox.z) || !(fieldBox.y < fieldBox.w))
                return false;

            // origin is the local position of uv (0,0).
            float2 origin = o - u * p.x - vv * p.y;
            float2 a0 = origin + u * fieldBox.x + vv * fieldBox.y;
            float2 a1 = origin + u * fieldBox.z + vv * fieldBox.y;
            float2 a2 = origin + u * fieldBox.x + vv * fieldBox.w;
            float2 a3 = origin + u * fieldBox.z + vv * fieldBox.w;
            // All four mapped corners are needed because the axes may be rotated.
            float2 boundsMin = math.min(math.min(a0, a1), math.min(a2, a3));
            float2 boundsMax = math.max(math.max(a0, a1), math.max(a2, a3));

            // One paint for the whole quad when its vertices agree in colour and uv3.
            var col = m->colors;
            var col0 = col[baseIdx];
            bool uniform = SameColor(col0, col[baseIdx + 1]) && SameColor(col0, col[baseIdx + 2]) && SameColor(col0, col[baseIdx + 3]);
            if (uniform && m->uv3 != null)
            {
                var h = m->uv3[baseIdx];
                uniform = Same(h, m->uv3[baseIdx + 1]) && Same(h, m->uv3[baseIdx + 2]) && Same(h, m->uv3[baseIdx + 3]);
            }

            // Inverse of the matrix whose columns are u and vv; UvOf applies it to displacements.
            float4 inverse = new float4(vv.y, -vv.x, -u.y, u.x) / det;

            c = new UnionCandidate
            {
                baseIdx = baseIdx,
                sequence = sequence,
                record = -1,
                handle = p.z,
                emScale = math.length(vv) / em,
                origin = origin,
                axisU = u,
                axisV = vv,
                inverse = inverse,
                fieldBox = fieldBox,
                bounds = new float4(boundsMin, boundsMax),
                tap = tap,
                color = col0,
                uniformPaint = uniform ? (byte)1 : (byte)0,
            };
            return true;
        }

        /// <summary>
        /// The layer of a sequence, handed out in first-seen order from an open-addressed table.
        /// </summary>
        private static int LayerOf(int* table, int mask, int sequence, ref int layers)
        {
            // Fibonacci hashing; the table is a power of two.
            int cursor = (int)((uint)(sequence * unchecked((int)0x9E3779B1)) >> 8) & mask;
            // Slots are (sequence, layer + 1) pairs and a zero stamp marks a free slot. The probe
            // ends only on the sequence or a free slot, so the table must keep one free.
            for (; ; )
            {
                int stamp = table[cursor * 2 + 1];
                if (stamp == 0)
                {
                    table[cursor * 2] = sequence;
                    // The first new sequence stores stamp 1 and gets layer 0.
                    return (table[cursor * 2 + 1] = ++layers) - 1;
                }
                if (table[cursor * 2] == sequence)
                    return stamp - 1;
                cursor = (cursor + 1) & mask;
            }
        }

        /// <summary>The cells a bounds box overlaps, inclusive; a box always straddles at least one.</summary>
        private static int4 CellRange(float4 bounds, float inverseCell) => new int4(
            (int)math.floor(bounds.x * inverseCell), (int)math.floor(bounds.y * inverseCell),
            (int)math.floor(bounds.z * inverseCell), (int)math.floor(bounds.w * inverseCell));

        /// <summary>A cell coordinate's bucket, relative to the grid's minimum.</summary>
        private static int BucketOf(int cell, int min, int shift) => (int)(((long)cell - min) >> shift);

        /// <summary>The bucket rectangle a bounds box's cells touch.</summary>
        private static int4 BucketRange(float4 bounds, float inverseCell, UnionGrid* grid)
        {
            var c = CellRange(bounds, inverseCell);
            // The subtraction is done in long so it cannot overflow before the shift; cell 70,
            // minimum 6 and shift 3 give bucket 8.
            return new int4(BucketOf(c.x, grid->minX, grid->shift), BucketOf(c.y, grid->minY, grid->shift),
                            BucketOf(c.z, grid->minX, grid->shift), BucketOf(c.w, grid->minY, grid->shift));
        }

        // ===================================================================================
        // 2. The rule
        // ===================================================================================

        /// <summary>
        /// Two quads may share one layer only if they agree in beat, em scale, axes, coverage and paint,
        /// and their field boxes overlap.
        /// </summary>
        private static bool Unitable(UnionMesh* m, ref UnionCandidate a, ref UnionCandidate b)
        {
            var ea = m->uv1[a.baseIdx];
            var eb = m->uv1[b.baseIdx];

            // uv1.w is compared in pairs: 0 and 1 agree, 1 and 2 do not.
            if (math.floor(ea.w * 0.5f) != math.floor(eb.w * 0.5f))
                return false;
            if (math.abs(ea.y - eb.y) > 1e-5f)
                return false;

            // The same em scale, agreed to a relative 1e-4.
            if (math.abs(a.emScale - b.emScale) > 1e-4f * a.emScale)
                return false;

            // A's axes in B's uv frame: positive along the diagonal and free of skew.
            float2 su = UvOf(in b, a.axisU), sv = UvOf(in b, a.axisV);
            float diag = 1e-4f * math.max(math.abs(su.x), math.abs(sv.y));
            // Positive diagonals rule out mirrored frames; NaN fails as well.
            if (!(su.x > 0f) || !(sv.y > 0f) || math.abs(su.y) > diag || math.abs(sv.x) > diag)
                return false;

            if (m->uv2 != null && !NearCoverage(m->uv2[a.baseIdx], m->uv2[b.baseIdx]))
                return false;

            // B's field box mapped into A's uv frame must overlap A's own.
            float2 scale = new float2(su.x, sv.y);
            float2 shift = UvOf(in b, a.origin - b.origin);
            // A uv point t of A lands at shift + scale * t in B, so B's box is inverted; scale 2,
            // shift 1 and B's x span 3..5 give 1..2.
            float4 mapped = new float4((b.fieldBox.xy - shift) / scale,
                                       (b.fieldBox.zw - shift) / scale);
            // Strict overlap: boxes that only touch are not united.
            if (!(math.max(a.fieldBox.x, mapped.x) < math.min(a.fieldBox.z, mapped.z)) ||
                !(math.max(a.fieldBox.y, mapped.y) < math.min(a.fieldBox.w, mapped.w)))
                return false;

            // Two uniform quads compare one colour and one uv3; otherwise each corner is checked.
            if (a.uniformPaint != 0 && b.uniformPaint != 0)
                return SameColor(a.color, b.color) && (m->uv3 == null || Same(m->uv3[a.baseIdx], m->uv3[b.baseIdx]));
            return PaintAgrees(m, a.baseIdx, b.baseIdx);
        }

        /// <summary>A local vector, into the uv frame of a candidate.</summary>
        private static float2 UvOf(in UnionCandidate c, float2 local) =>
            new float2(c.inverse.x * local.x + c.inverse.y * local.y, c.inverse.z * local.x + c.inverse.w * local.y);

        private static bool NearCoverage(Vector4 a, Vector4 b) =>
            math.abs(a.x - b.x) <= 1e-5f * (1f + math.abs(a.x)) && math.abs(a.y - b.y) <= 1e-5f * (1f + math.abs(a.y)) &&
            math.abs(a.z - b.z) <= 1e-5f * (1f + math.abs(a.z)) && math.abs(a.w - b.w) <= 1e-5f * (1f + math.abs(a.w));

        private static bool SameColor(Color32 a, Color32 b) => a.r == b.r && a.g == b.g && a.b == b.b && a.a == b.a;

        private static bool Same(Vector4 a, Vector4 b) => a.x == b.x && a.y == b.y && a.z == b.z && a.w == b.w;

        /// <summary>
        /// Whether quad b's paint continues quad a's, channel by channel: b's corners are put into a's
        /// frame and every channel of a is extended affinely to them.
        /// </summary>
        private static bool PaintAgrees(UnionMesh* m, int a, int b)
        {
            var v = m->vertices;
            float2 o = new float2(v[a].x, v[a].y);
            float2 d1 = new float2(v[a + 3].x, v[a + 3].y) - o;
            float2 d2 = new float2(v[a + 1].x, v[a + 1].y) - o;
            float det = d1.x * d2.y - d1.y * d2.x;

            // In a's frame a's corner 3 sits at (1,0) and corner 1 at (0,1).
            float2 fb0 = Frame(v[b], o, d1, d2, det), fb1 = Frame(v[b + 1], o, d1, d2, det);
            float2 fb2 = Frame(v[b + 2], o, d1, d2, det), fb3 = Frame(v[b + 3], o, d1, d2, det);

            var ca = m->colors;
            for (int ch = 0; ch < 4; ch++)
            {
                // Colour channels are compared as 0..255 values with an absolute tolerance of 1.5.
                if (!Affine(fb0, fb1, fb2, fb3, Channel(ca[a], ch), Channel(ca[a + 1], ch), Channel(ca[a + 2], ch), Channel(ca[a + 3], ch),
                                                Channel(ca[b], ch), Channel(ca[b + 1], ch), Channel(ca[b + 2], ch), Channel(ca[b + 3], ch), 1.5f))
                    return false;
            }

            var masks = m->uv3;
            if (masks == null)
                return true;

            // uv3.z and uv3.w must match exactly, while x and y may vary affinely.
            if (masks[a].z != masks[b].z || masks[a].w != masks[b].w)
                return false;

            // A negative tolerance is taken relative to the channel's own magnitude.
            if (!Affine(fb0, fb1, fb2, fb3, masks[a].x, masks[a + 1].x, masks[a + 2].x, masks[a + 3].x,
                                            masks[b].x, masks[b + 1].x, masks[b + 2].x, masks[b + 3].x, -1f))
                return false;
            return Affine(fb0, fb1, fb2, fb3, masks[a].y, masks[a + 1].y, masks[a + 2].y, masks[a + 3].y,
                                              masks[b].y, masks[b + 1].y, masks[b + 2].y, masks[b + 3].y, -1f);
        }

        /// <summary>A quad's corners in another quad's frame.</summary>
        private static float2 Frame(Vector3 p, float2 o, float2 d1, float2 d2, float det)
        {
            float2 d = new float2(p.x, p.y) - o;
            return new float2((d.x * d2.y - d.y * d2.x) / det, (d1.x * d.y - d1.y * d.x) / det);
        }

        private static float Channel(Color32 c, int ch) => ch == 0 ? c.r : ch == 1 ? c.g : ch == 2 ? c.b : c.a;

        /// <summary>
        /// Whether a0..a3 form an affine field whose values at the frame positions at0..at3 match
        /// b0..b3. A negative tolerance becomes 1e-3 relative to the largest magnitude involved.
        /// </summary>
        private static bool Affine(float2 at0, float2 at1, float2 at2, float2 at3, float a0, float a1, float a2, float a3,
                                   float b0, float b1, float b2, float b3, float tolerance)
        {
            if (tolerance < 0f)
            {
                float magnitude = math.max(
                    math.max(math.max(math.abs(a0), math.abs(a1)), math.max(math.abs(a2), math.abs(a3))),
                    math.max(math.max(math.abs(b0), math.abs(b1)), math.max(math.abs(b2), math.abs(b3))));
                // A largest magnitude of 100 gives a tolerance of 0.101.
                tolerance = 1e-3f * (1f + magnitude);
            }

            float along = a3 - a0;
            float across = a1 - a0;
            // a itself must be affine, a1 + a3 = a0 + a2. With a0 0, a3 10 and a1 4, a2 must be
            // 14, and a b corner at (2,0) must be 20.
            return math.abs(a1 + a3 - a0 - a2) <= tolerance &&
                   math.abs(a0 + at0.x * along + at0.y * across - b0) <= tolerance &&
                   math.abs(a0 + at1.x * along + at1.y * across - b1) <= tolerance &&
                   math.abs(a0 + at2.x * along + at2.y * across - b2) <= tolerance &&
                   math.abs(a0 + at3.x * along + at3.y * across - b3) <= tolerance;
        }

        /// <summary>Whether candidate i already lists k among its links.</summary>
        private static bool Linked(UnionScratch* s, int i, int k)
        {
            // Only the first links slots of a candidate's run are filled.
            int start = i * MaxNeighbors;
            int links = s->candidates[i].links;
            for (int n = 0; n < links; n++)
            {
                if (s->links[start + n] == k)
                    return true;
            }
            return false;
        }

        /// <summary>The scale and offset that take one candidate's uv coordinates into another's.</summary>
        private static void Map(ref UnionCandidate from, ref UnionCandidate to, out float2 scale, out float2 offset)
        {
            // Only the diagonal terms are kept, as Unitable does in its own overlap test.
            scale = new float2(UvOf(in to, from.axisU).x, UvOf(in to, from.axisV).y);
            offset = UvOf(in to, from.origin - to.origin);
        }

        /// <summary>A candidate's field box, expressed in another candidate's uv frame.</summary>
        private static float4 BoxInto(ref UnionCandidate of, ref UnionCandidate into)
        {
            // Mapping into's frame into of's and inverting gives the box Unitable builds.
            Map(ref into, ref of, out var scale, out var offset);
            return new float4((of.fieldBox.xy - offset) / scale, (of.fieldBox.zw - offset) / scale);
        }

        private static float4 Intersect(float4 a, float4 b) => new float4(math.max(a.xy, b.xy), math.min(a.zw, b.zw));

        /// <summary>Grows a box to enclose another, unless the other is empty.</summary>
        private static float4 Enclose(float4 a, float4 b)
        {
            // An empty or NaN box leaves a unchanged, so an empty intersection never grows the
            // union.
            if (!(b.x < b.z) || !(b.y < b.w))
                return a;
            return new float4(math.min(a.xy, b.xy), math.max(a.zw, b.zw));
        }

        // ===================================================================================
        // 3. Assign - record indices into the mesh
        // ===================================================================================

        /// <summary>
        /// Writes each recorded candidate's negated table index into the uv0.z of its four vertices.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [BurstCompile(CompileSynchronously = true)]
        private static void AssignEntry(UnionMesh* mesh, UnionScratch* scratch, int count, int blockStart)
        {
            var uv0 = mesh->uv0;
            var candidates = scratch->candidates;
            for (int i = 0; i < count; i++)
            {
                int record = candidates[i].record;
                if (record < 0)
                    continue;

                // Offset by one so every value is negative; block start 64 and record 2 give -67.
                float r = -(blockStart + record + 1f);
                int q = candidates[i].baseIdx;
                for (int k = 0; k < 4; k++)
                    uv0[q + k].z = r;
            }
        }
    }
}

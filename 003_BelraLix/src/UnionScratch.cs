/*
 * Plain data structs used by the union code: per-candidate placement and paint data, outcome
 * counters, a grid's extent and bucket sizes, scratch buffers, and mesh output buffers. Every
 * field is a value type or a raw pointer, so each struct is unmanaged and can sit in native
 * memory.
 */
using Unity.Mathematics;
using UnityEngine;

namespace BelraLix
{
    internal struct UnionCandidate
    {
        public int baseIdx;
        public int sequence;
        public int links;
        public int record;
        public float handle;
        public float emScale;
        public float2 origin;
        public float2 axisU;
        public float2 axisV;
        public float4 inverse;
        public float4 fieldBox;
        public float4 bounds;
        public float2 tap;
        public Color32 color;
        public byte dropped;
        public byte uniformPaint;
    }

    internal struct UnionResult
    {
        public int outcome;
        public int total;
        public int contourCount;
        public int promoted;
        public int bailCaps;
        public int bailBudget;
    }

    internal struct UnionGrid
    {
        public int minX;
        public int minY;
        public int columns;
        public int rows;
        public int shift;
        public int buckets;
        public int entries;
    }

    internal struct UnionScratch
    {
        /// <summary>
        /// None of these pointers carries a length; buffer sizes are kept outside this struct.
        /// </summary>
        public unsafe UnionCandidate* candidates;
        public unsafe int* links;
        public unsafe int* layerOf;
        public unsafe int* bucketStart;
        public unsafe int* bucketEntries;
    }

    internal struct UnionMesh
    {
        public unsafe Vector3* vertices;
        public unsafe Vector4* uv0;
        public unsafe Vector4* uv1;
        public unsafe Vector4* uv2;
        public unsafe Vector4* uv3;
        public unsafe Color32* colors;
        public unsafe UniTextMeshGenerator.SdfQuad* quads;
        /// <summary>
        /// Counts sit only beside quads, paintOrders and united; the vertex, UV and color pointers
        /// have none of their own.
        /// </summary>
        public int quadCount;
        public int primaryFaces;
        public unsafe byte* paintOrders;
        public int paintOrderCount;
        public unsafe byte* united;
        public int unitedCount;
    }
}

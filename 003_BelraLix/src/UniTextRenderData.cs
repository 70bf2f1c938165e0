/*
 * Describes one slice of render output: its overrides, paint texture, ordering and blend settings,
 * plus raw buffer pointers with offsets and counts.
 */
using UnityEngine;

namespace BelraLix
{
    public struct UniTextRenderData
    {
        public int fontId;
        public Material materialOverride;
        public GlyphAtlas atlasOverride;
        public Texture paintTexture;
        public int sequence;
        public int sortIndex;
        public LayerBlend blend;
        public BelraLixSurfaceTier surfaceTier;
        public bool rampDither;
        /// <summary>
        /// Pointer fields are read or written only in an unsafe context and carry no length, so the
        /// offset and count fields below are the only size information held here.
        /// </summary>
        public unsafe Vector3* vertices;
        public unsafe Vector4* uvs0;
        public unsafe Vector4* uvs1;
        public unsafe Vector4* uvs2;
        public unsafe Vector4* uvs3;
        public unsafe Color32* colors;
        public unsafe int* triangles;
        public int vertexOffset;
        public int vertexCount;
        public int triangleOffset;
        public int triangleCount;
        public bool hasUv1;
        public bool hasUv2;
        public bool hasUv3;
        public bool tinted;
    }
}

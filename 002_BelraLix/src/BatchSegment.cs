using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// One run of a source's geometry inside a <see cref="WorldBatcher"/> batch: the batch's buffers and where in
    /// them the run lies. Vertex arrays are indexed from <see cref="vertexOffset"/>, the triangle array from
    /// <see cref="triangleOffset"/>; triangle indices count from the run's first vertex. A channel the source did
    /// not write is null. The pointers stay valid only while the visit that handed the segment out runs.
    /// </summary>
    public unsafe struct BatchSegment
    {
        public Material material;
        public int vertexCount;
        public int vertexOffset;
        public int triangleCount;
        public int triangleOffset;
        public Vector3* vertices;
        public Color* colors;
        /// <summary>Whether the source's tint applies to these vertices.</summary>
        public bool tinted;
        public Vector4* uvs0;
        public Vector4* uvs1;
        public Vector4* uvs2;
        public Vector4* uvs3;
        public Vector4* tangents;
        public int* triangles;
    }
}

// Stand-in for UnityEngine.Mesh, MeshFilter, Renderer, MeshRenderer, SpriteRenderer and MeshTopology, and the mesh
// buffer types of UnityEngine.Rendering (Unity engine core module); written from Unity's documentation and this
// project's callers, not Unity's code. Meshes keep the data they are given (vertices and colours read back out of a
// vertex buffer); renderers keep their settings and draw nothing.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

    public sealed class Mesh : Object
    {
        int[] m_Indices = new int[0];
        MeshTopology m_Topology;
        Vector3[] m_Vertices = new Vector3[0];
        VertexAttributeDescriptor[] m_Layout = new VertexAttributeDescriptor[0];
        byte[] m_VertexData = new byte[0];
        int m_VertexCount;
        SubMeshDescriptor[] m_SubMeshes = { new SubMeshDescriptor(0, 0) };

        public IndexFormat indexFormat { get; set; } = IndexFormat.UInt16;
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Bounds bounds { get; set; }
        public int vertexCount => m_Layout.Length > 0 ? m_VertexCount : m_Vertices.Length;

        /// <summary>The positions: those set here, or read out of a vertex buffer given with SetVertexBufferData.</summary>
        public Vector3[] vertices
        {
            get => m_Layout.Length > 0 ? ReadAttribute(VertexAttribute.Position, (data, at) => new Vector3(
                System.BitConverter.ToSingle(data, at), System.BitConverter.ToSingle(data, at + 4), System.BitConverter.ToSingle(data, at + 8))) : (Vector3[])m_Vertices.Clone();
            set
            {
                m_Vertices = (Vector3[])value.Clone();
                m_Layout = new VertexAttributeDescriptor[0];
            }
        }

        /// <summary>The colours read out of a vertex buffer whose colour attribute is four UNorm8 bytes.</summary>
        public Color32[] colors32 => ReadAttribute(VertexAttribute.Color, (data, at) => new Color32(data[at], data[at + 1], data[at + 2], data[at + 3]));

        public int subMeshCount
        {
            get => m_SubMeshes.Length;
            set => System.Array.Resize(ref m_SubMeshes, value);
        }

        public void SetIndices(int[] indices, MeshTopology topology, int submesh)
        {
            m_Indices = (int[])indices.Clone();
            m_Topology = topology;
        }

        public int[] GetIndices(int submesh)
        {
            SubMeshDescriptor sub = m_SubMeshes[submesh];
            return System.MemoryExtensions.AsSpan(m_Indices, sub.indexStart, sub.indexCount == 0 && submesh == 0 && m_SubMeshes.Length == 1 ? m_Indices.Length : sub.indexCount).ToArray();
        }

        public void Clear()
        {
            m_Indices = new int[0];
            m_Vertices = new Vector3[0];
            m_Layout = new VertexAttributeDescriptor[0];
            m_VertexData = new byte[0];
            m_VertexCount = 0;
            m_SubMeshes = new[] { new SubMeshDescriptor(0, 0) };
        }

        public void SetVertexBufferParams(int vertexCount, params VertexAttributeDescriptor[] attributes)
        {
            m_VertexCount = vertexCount;
            m_Layout = (VertexAttributeDescriptor[])attributes.Clone();
            m_VertexData = new byte[vertexCount * Stride];
        }

        public unsafe void SetVertexBufferData<T>(Unity.Collections.NativeArray<T> data, int dataStart, int meshBufferStart, int count, int stream = 0, MeshUpdateFlags flags = MeshUpdateFlags.Default) where T : struct
        {
            int size = Unity.Collections.LowLevel.Unsafe.UnsafeUtility.SizeOf<T>();
            fixed (byte* target = m_VertexData)
                Unity.Collections.LowLevel.Unsafe.UnsafeUtility.MemCpy(target + meshBufferStart * size,
                    (byte*)Unity.Collections.LowLevel.Unsafe.NativeArrayUnsafeUtility.GetUnsafeReadOnlyPtr(data) + dataStart * size, (long)count * size);
        }

        public void SetIndexBufferParams(int indexCount, IndexFormat format)
        {
            indexFormat = format;
            m_Indices = new int[indexCount];
        }

        public void SetIndexBufferData<T>(T[] data, int dataStart, int meshBufferStart, int count, MeshUpdateFlags flags = MeshUpdateFlags.Default) where T : struct
        {
            for (int i = 0; i < count; i++) m_Indices[meshBufferStart + i] = System.Convert.ToInt32(data[dataStart + i]);
        }

        public void SetSubMesh(int index, SubMeshDescriptor desc, MeshUpdateFlags flags = MeshUpdateFlags.Default)
        {
            m_SubMeshes[index] = desc;
            m_Topology = desc.topology;
        }

        int Stride
        {
            get
            {
                int stride = 0;
                foreach (VertexAttributeDescriptor attribute in m_Layout) stride += attribute.Size;
                return stride;
            }
        }

        T[] ReadAttribute<T>(VertexAttribute attribute, System.Func<byte[], int, T> read)
        {
            int offset = 0;
            foreach (VertexAttributeDescriptor descriptor in m_Layout)
            {
                if (descriptor.attribute == attribute)
                {
                    var values = new T[m_VertexCount];
                    for (int i = 0; i < m_VertexCount; i++) values[i] = read(m_VertexData, i * Stride + offset);
                    return values;
                }
                offset += descriptor.Size;
            }
            return new T[0];
        }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public int sortingLayerID { get; set; }
        public int sortingOrder { get; set; }

        /// <summary>The id of the nearest enabled sorting group above the renderer (SortingGroup), or the invalid id.</summary>
        internal int sortingGroupID
        {
            get
            {
                Rendering.SortingGroup group = Rendering.SortingGroup.Above(transform);
                return group != null ? group.index : Rendering.SortingGroup.invalidSortingGroupID;
            }
        }

        /// <summary>The renderer's place among the renderers of its sorting group, in hierarchy order; 0 outside a group.</summary>
        internal int sortingGroupOrder
        {
            get
            {
                Rendering.SortingGroup group = Rendering.SortingGroup.Above(transform);
                return group != null ? System.Array.IndexOf(group.GetComponentsInChildren<Renderer>(), this) : 0;
            }
        }
    }

    /// <summary>Stand-in for UnityEngine.SpriteRenderer: the renderer of a sprite; it draws nothing.</summary>
    public sealed class SpriteRenderer : Renderer { }

    public sealed class MeshRenderer : Renderer { }

    /// <summary>Stand-in for UnityEngine.RenderSettings: the scene's skybox material.</summary>
    public static class RenderSettings
    {
        public static Material skybox { get; set; }
    }
}

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16 = 0, UInt32 = 1 }

    [System.Flags]
    public enum MeshUpdateFlags { Default = 0, DontValidateIndices = 1, DontResetBoneBounds = 2, DontNotifyMeshUsers = 4, DontRecalculateBounds = 8 }

    public enum VertexAttribute { Position = 0, Normal, Tangent, Color, TexCoord0, TexCoord1, TexCoord2, TexCoord3, TexCoord4, TexCoord5, TexCoord6, TexCoord7, BlendWeight, BlendIndices }

    public enum VertexAttributeFormat { Float32 = 0, Float16, UNorm8, SNorm8, UNorm16, SNorm16, UInt8, SInt8, UInt16, SInt16, UInt32, SInt32 }

    public struct VertexAttributeDescriptor
    {
        public VertexAttribute attribute;
        public VertexAttributeFormat format;
        public int dimension;
        public int stream;

        public VertexAttributeDescriptor(VertexAttribute attribute = VertexAttribute.Position, VertexAttributeFormat format = VertexAttributeFormat.Float32, int dimension = 3, int stream = 0)
        {
            this.attribute = attribute;
            this.format = format;
            this.dimension = dimension;
            this.stream = stream;
        }

        internal int Size => dimension * (format == VertexAttributeFormat.Float32 || format == VertexAttributeFormat.UInt32 || format == VertexAttributeFormat.SInt32 ? 4
            : format == VertexAttributeFormat.Float16 || format == VertexAttributeFormat.UNorm16 || format == VertexAttributeFormat.SNorm16 || format == VertexAttributeFormat.UInt16 || format == VertexAttributeFormat.SInt16 ? 2 : 1);
    }

    public struct SubMeshDescriptor
    {
        public int indexStart;
        public int indexCount;
        public MeshTopology topology;
        public Bounds bounds;
        public int baseVertex;
        public int firstVertex;
        public int vertexCount;

        public SubMeshDescriptor(int indexStart, int indexCount, MeshTopology topology = MeshTopology.Triangles)
        {
            this.indexStart = indexStart;
            this.indexCount = indexCount;
            this.topology = topology;
            bounds = default;
            baseVertex = 0;
            firstVertex = 0;
            vertexCount = 0;
        }
    }
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
}

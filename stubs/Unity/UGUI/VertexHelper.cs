// Stand-in for UnityEngine.UI.VertexHelper and IMeshModifier (Unity UI package); written from Unity's documentation
// and this project's callers, not Unity's code. The helper keeps the vertices, colours and triangles a graphic and
// its mesh modifiers give, and fills a Mesh with them.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class VertexHelper
    {
        readonly List<Vector3> m_Positions = new List<Vector3>();
        readonly List<Color32> m_Colors = new List<Color32>();
        readonly List<int> m_Indices = new List<int>();

        public int currentVertCount => m_Positions.Count;
        public int currentIndexCount => m_Indices.Count;

        public void Clear()
        {
            m_Positions.Clear();
            m_Colors.Clear();
            m_Indices.Clear();
        }

        public void AddVert(Vector3 position, Color32 color, Vector4 uv0)
        {
            m_Positions.Add(position);
            m_Colors.Add(color);
        }

        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            m_Indices.Add(idx0);
            m_Indices.Add(idx1);
            m_Indices.Add(idx2);
        }

        public void FillMesh(Mesh mesh)
        {
            mesh.Clear();
            mesh.SetVertices(m_Positions);
            mesh.SetColors(m_Colors.ConvertAll(c => (Color)c));
            mesh.SetTriangles(m_Indices.ToArray(), 0);
        }
    }

    /// <summary>A component that changes the mesh of the graphic beside it when the graphic rebuilds.</summary>
    public interface IMeshModifier
    {
        void ModifyMesh(VertexHelper verts);
    }
}

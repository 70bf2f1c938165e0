// Stand-in for UnityEngine.CanvasRenderer (Unity UI module); written from Unity's documentation and this project's
// callers, not Unity's code. It keeps the mesh, materials, colour and clip rect it is given and draws nothing.
namespace UnityEngine
{
    public sealed class CanvasRenderer : Component
    {
        Mesh m_Mesh;
        Material[] m_Materials = new Material[0];
        Color m_Color = Color.white;

        public int materialCount
        {
            get => m_Materials.Length;
            set => System.Array.Resize(ref m_Materials, value);
        }

        public bool cull { get; set; }
        public bool hasRectClipping { get; private set; }
        public Rect clipRect { get; private set; }
        public Vector2 clippingSoftness { get; set; }

        public void SetMesh(Mesh mesh) => m_Mesh = mesh;

        public Mesh GetMesh() => m_Mesh;

        public void SetMaterial(Material material, int index)
        {
            if (index >= m_Materials.Length) materialCount = index + 1;
            m_Materials[index] = material;
        }

        public Material GetMaterial(int index = 0) => index < m_Materials.Length ? m_Materials[index] : null;

        public void SetColor(Color color) => m_Color = color;

        public Color GetColor() => m_Color;

        public void EnableRectClipping(Rect rect)
        {
            hasRectClipping = true;
            clipRect = rect;
        }

        public void DisableRectClipping() => hasRectClipping = false;

        public void Clear()
        {
            m_Mesh = null;
            m_Materials = new Material[0];
        }
    }
}

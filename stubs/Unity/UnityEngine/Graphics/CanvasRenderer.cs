// Stand-in for UnityEngine.CanvasRenderer (Unity UI module); written from Unity's documentation and this project's
// callers, not Unity's code. It keeps the mesh, materials (main and pop), colour and clip rect it is given and draws
// nothing. Its
// depth is its place in the drawing order of its root canvas: hierarchy order over the renderers drawn there.
namespace UnityEngine
{
    public sealed class CanvasRenderer : Component
    {
        Mesh m_Mesh;
        Material[] m_Materials = new Material[0];
        Material[] m_PopMaterials = new Material[0];
        Color m_Color = Color.white;

        public int materialCount
        {
            get => m_Materials.Length;
            set => System.Array.Resize(ref m_Materials, value);
        }

        public bool cull { get; set; }

        /// <summary>Whether the renderer draws its pop materials after its children (a stencil mask's undo).</summary>
        public bool hasPopInstruction { get; set; }

        public int popMaterialCount
        {
            get => m_PopMaterials.Length;
            set => System.Array.Resize(ref m_PopMaterials, value);
        }

        public void SetPopMaterial(Material material, int index)
        {
            if (index >= m_PopMaterials.Length) popMaterialCount = index + 1;
            m_PopMaterials[index] = material;
        }

        public Material GetPopMaterial(int index) => index < m_PopMaterials.Length ? m_PopMaterials[index] : null;

        /// <summary>
        /// The renderer's place in the drawing order of its root canvas: the renderers under it that are drawn, in
        /// hierarchy order, counted from 0. A renderer is drawn while its object is active under an enabled canvas
        /// and the Graphic on its object, if there is one, is active. -1 while this one is not drawn.
        /// </summary>
        public int absoluteDepth
        {
            get
            {
                if (!Drawn(this)) return -1;
                Canvas canvas = GetComponentInParent<Canvas>();
                if (canvas == null || !canvas.isActiveAndEnabled) return -1;
                int index = 0;
                foreach (CanvasRenderer renderer in canvas.rootCanvas.GetComponentsInChildren<CanvasRenderer>())
                {
                    if (renderer == this) return index;
                    if (Drawn(renderer)) index++;
                }
                return -1;
            }
        }

        static bool Drawn(CanvasRenderer renderer)
            => renderer.gameObject.activeInHierarchy
               && (!renderer.TryGetComponent(out UI.Graphic graphic) || graphic.IsActive());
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
            m_PopMaterials = new Material[0];
            hasPopInstruction = false;
        }
    }
}

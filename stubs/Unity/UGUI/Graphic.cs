// Stand-in for UnityEngine.UI.Graphic, MaskableGraphic and Image (Unity UI package); written from Unity's
// documentation and this project's callers, not Unity's code. A graphic keeps what is set on it; a change marks it
// dirty, which queues it with CanvasUpdateRegistry to rebuild before the canvases render. The base rebuild hands
// an empty mesh to its CanvasRenderer; nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour, ICanvasElement
    {
        static Mesh s_Mesh;
        Color m_Color = Color.white;
        CanvasRenderer m_CanvasRenderer;
        bool m_VertsDirty;
        bool m_MaterialDirty;

        public virtual Color color
        {
            get => m_Color;
            set
            {
                if (m_Color == value) return;
                m_Color = value;
                SetVerticesDirty();
            }
        }

        public virtual bool raycastTarget { get; set; } = true;
        public virtual Material material { get; set; }
        public RectTransform rectTransform => transform as RectTransform;

        public CanvasRenderer canvasRenderer => m_CanvasRenderer ? m_CanvasRenderer : m_CanvasRenderer = GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>();

        /// <summary>The nearest canvas up the hierarchy.</summary>
        public Canvas canvas => GetComponentInParent<Canvas>();

        protected override void OnEnable()
        {
            base.OnEnable();
            SetAllDirty();
        }

        protected override void OnDisable()
        {
            CanvasUpdateRegistry.UnRegisterCanvasElementForRebuild(this);
            if (m_CanvasRenderer) m_CanvasRenderer.Clear();
            base.OnDisable();
        }

        public virtual void SetAllDirty()
        {
            SetVerticesDirty();
            SetMaterialDirty();
        }

        public virtual void SetVerticesDirty()
        {
            if (!IsActive()) return;
            m_VertsDirty = true;
            CanvasUpdateRegistry.RegisterCanvasElementForGraphicRebuild(this);
        }

        public virtual void SetMaterialDirty()
        {
            if (!IsActive()) return;
            m_MaterialDirty = true;
            CanvasUpdateRegistry.RegisterCanvasElementForGraphicRebuild(this);
        }

        public virtual void SetLayoutDirty() => CanvasUpdateRegistry.RegisterCanvasElementForLayoutRebuild(this);

        public virtual void Rebuild(CanvasUpdate update)
        {
            if (update != CanvasUpdate.PreRender) return;
            if (m_VertsDirty) UpdateGeometry();
            if (m_MaterialDirty) canvasRenderer.SetMaterial(material, 0);
            m_VertsDirty = m_MaterialDirty = false;
        }

        protected virtual void UpdateGeometry()
        {
            if (s_Mesh == null) s_Mesh = new Mesh();
            s_Mesh.Clear();
            canvasRenderer.SetMesh(s_Mesh);
        }

        public virtual void LayoutComplete() { }

        public virtual void GraphicUpdateComplete() { }

        public bool IsDestroyed() => this == null;
    }

    public abstract class MaskableGraphic : Graphic
    {
        public bool maskable { get; set; } = true;
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
        public bool preserveAspect { get; set; }
    }
}

namespace UnityEngine.UI
{
    /// <summary>Stand-in for the raycaster of a canvas's graphics; it finds nothing, as no pointer moves here.</summary>
    public class GraphicRaycaster : EventSystems.BaseRaycaster { }
}

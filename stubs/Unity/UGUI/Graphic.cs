// Stand-in for UnityEngine.UI.Graphic, MaskableGraphic, Image and GraphicRegistry (Unity UI package); written from
// Unity's documentation and this project's callers, not Unity's code. A graphic keeps what is set on it; a change marks
// it dirty, which queues it with CanvasUpdateRegistry to rebuild before the canvases render. The base rebuild hands
// an empty mesh to its CanvasRenderer; nothing is drawn. While enabled a graphic is registered with the canvas above
// it; its depth is its place in the drawing order of its root canvas (hierarchy order), and a raycast asks the
// raycast filters up the hierarchy. Callbacks registered for dirty vertices run when its vertices are dirtied. The
// stand-in has no default white texture: a graphic's main texture is the one it has, or none.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract partial class Graphic : UIBehaviour, ICanvasElement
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
        /// <summary>Shrinks the area that takes raycasts: x left, y bottom, z right, w top.</summary>
        public Vector4 raycastPadding { get; set; }
        static Material s_DefaultGraphicMaterial;
        Material m_Material;

        /// <summary>The material of graphics that set none: the canvas's default UI material.</summary>
        public static Material defaultGraphicMaterial
        {
            get
            {
                if (s_DefaultGraphicMaterial == null) s_DefaultGraphicMaterial = Canvas.GetDefaultCanvasMaterial();
                return s_DefaultGraphicMaterial;
            }
        }

        public virtual Material defaultMaterial => defaultGraphicMaterial;

        /// <summary>The material set, else the default one, as Unity's graphics draw.</summary>
        public virtual Material material
        {
            get => m_Material != null ? m_Material : defaultMaterial;
            set
            {
                if (m_Material == value) return;
                m_Material = value;
                SetMaterialDirty();
            }
        }

        /// <summary>The texture the graphic hands its renderer; none unless a subclass has one.</summary>
        public virtual Texture mainTexture => null;
        public RectTransform rectTransform => transform as RectTransform;

        public CanvasRenderer canvasRenderer => m_CanvasRenderer ? m_CanvasRenderer : m_CanvasRenderer = GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>();

        /// <summary>The nearest canvas up the hierarchy.</summary>
        public Canvas canvas => GetComponentInParent<Canvas>();

        Canvas m_RegisteredCanvas;

        /// <summary>The graphic's place in the drawing order of its root canvas: its renderer's absolute depth. -1
        /// while the graphic is not drawn (inactive, or under no canvas).</summary>
        public int depth => IsActive() && canvas != null ? canvasRenderer.absoluteDepth : -1;

        /// <summary>
        /// Whether a raycast at the screen point hits this graphic, the rect test aside: it is active and enabled, and
        /// no enabled raycast filter from here up rejects the point. The walk skips canvas groups above one that ignores
        /// parent groups, and stops after a canvas that overrides sorting.
        /// </summary>
        public virtual bool Raycast(Vector2 sp, Camera eventCamera)
        {
            if (!isActiveAndEnabled) return false;
            bool ignoreParentGroups = false;
            for (Transform t = transform; t != null; t = t.parent)
            {
                bool stop = false;
                foreach (Component component in t.GetComponents<Component>())
                {
                    if (component is Canvas c && c.isActiveAndEnabled && c.overrideSorting) stop = true;
                    if (component is not ICanvasRaycastFilter filter) continue;
                    if (component is Behaviour behaviour && !behaviour.isActiveAndEnabled) continue;
                    if (component is CanvasGroup group)
                    {
                        if (ignoreParentGroups) continue;
                        if (group.ignoreParentGroups) ignoreParentGroups = true;
                    }
                    if (!filter.IsRaycastLocationValid(sp, eventCamera)) return false;
                }
                if (stop) break;
            }
            return true;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            Register();
            SetAllDirty();
        }

        protected override void OnTransformParentChanged()
        {
            base.OnTransformParentChanged();
            if (!IsActive()) return;
            Unregister();
            Register();
        }

        void Register()
        {
            m_RegisteredCanvas = canvas;
            if (m_RegisteredCanvas != null) GraphicRegistry.RegisterGraphicForCanvas(m_RegisteredCanvas, this);
        }

        void Unregister()
        {
            if (!ReferenceEquals(m_RegisteredCanvas, null)) GraphicRegistry.UnregisterGraphicForCanvas(m_RegisteredCanvas, this);
            m_RegisteredCanvas = null;
        }

        protected override void OnDisable()
        {
            Unregister();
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
            m_OnDirtyVertsCallback?.Invoke();
        }

        Events.UnityAction m_OnDirtyVertsCallback;

        public void RegisterDirtyVerticesCallback(Events.UnityAction action) => m_OnDirtyVertsCallback += action;

        public void UnregisterDirtyVerticesCallback(Events.UnityAction action) => m_OnDirtyVertsCallback -= action;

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
            PopulateAndModify(s_Mesh);
            canvasRenderer.SetMesh(s_Mesh);
        }

        public virtual void LayoutComplete() { }

        public virtual void GraphicUpdateComplete() { }

        public bool IsDestroyed() => this == null;
    }

    public abstract partial class MaskableGraphic : Graphic
    {
        public bool maskable { get; set; } = true;
    }

    public class Image : MaskableGraphic
    {
        Sprite m_OverrideSprite;

        public Sprite sprite { get; set; }
        public bool preserveAspect { get; set; }

        /// <summary>The sprite shown instead of <see cref="sprite"/> while set; reading it gives the sprite shown.</summary>
        public Sprite overrideSprite
        {
            get => m_OverrideSprite != null ? m_OverrideSprite : sprite;
            set
            {
                m_OverrideSprite = value;
                SetAllDirty();
            }
        }

        public override Texture mainTexture => overrideSprite != null ? overrideSprite.texture : null;
    }
}

namespace UnityEngine.UI
{
    /// <summary>The graphics registered with each canvas: those enabled under it.</summary>
    public class GraphicRegistry
    {
        static readonly Dictionary<Canvas, List<Graphic>> s_Graphics = new Dictionary<Canvas, List<Graphic>>(ReferenceEqualityComparer.Instance);

        internal static void RegisterGraphicForCanvas(Canvas c, Graphic graphic)
        {
            if (!s_Graphics.TryGetValue(c, out List<Graphic> graphics)) s_Graphics[c] = graphics = new List<Graphic>();
            if (!graphics.Contains(graphic)) graphics.Add(graphic);
        }

        internal static void UnregisterGraphicForCanvas(Canvas c, Graphic graphic)
        {
            if (!s_Graphics.TryGetValue(c, out List<Graphic> graphics)) return;
            graphics.Remove(graphic);
            if (graphics.Count == 0) s_Graphics.Remove(c);
        }

        /// <summary>The canvas's registered graphics that are raycast targets, in registration order.</summary>
        public static IList<Graphic> GetRaycastableGraphicsForCanvas(Canvas canvas)
            => canvas != null && s_Graphics.TryGetValue(canvas, out List<Graphic> graphics)
                ? graphics.FindAll(g => g != null && g.raycastTarget)
                : new List<Graphic>();
    }
}

namespace UnityEngine.UI
{
    /// <summary>Stand-in for the UI text graphic: it keeps its font; a new font marks it dirty.</summary>
    public class Text : MaskableGraphic
    {
        Font m_Font;

        public Font font
        {
            get => m_Font;
            set
            {
                if (m_Font == value) return;
                m_Font = value;
                SetAllDirty();
            }
        }
    }
}

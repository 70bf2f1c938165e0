// Stand-in for the mesh and clipping members of UnityEngine.UI.Graphic and MaskableGraphic (Unity UI package); written
// from Unity's documentation and this project's callers, not Unity's code. A rebuild populates a vertex helper (empty
// for the base graphic), lets the mesh modifiers beside the graphic change it, and hands the result to the renderer.
// A clip rect and softness go to the canvas renderer; a cull hides the renderer when the rect is invalid or misses it.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public abstract partial class Graphic
    {
        static readonly VertexHelper s_VertexHelper = new VertexHelper();

        /// <summary>The mesh the last rebuild filled.</summary>
        protected static Mesh workerMesh => s_Mesh ??= new Mesh();

        protected virtual void OnPopulateMesh(VertexHelper vh) => vh.Clear();

        void PopulateAndModify(Mesh mesh)
        {
            s_VertexHelper.Clear();
            OnPopulateMesh(s_VertexHelper);
            foreach (IMeshModifier modifier in GetComponents<IMeshModifier>()) modifier.ModifyMesh(s_VertexHelper);
            s_VertexHelper.FillMesh(mesh);
        }

        protected virtual void UpdateMaterial()
        {
            if (IsActive()) canvasRenderer.SetMaterial(material, 0);
        }
    }

    public abstract partial class MaskableGraphic
    {
        public class CullStateChangedEvent : UnityEvent<bool>
        {
        }

        public CullStateChangedEvent onCullStateChanged { get; set; } = new CullStateChangedEvent();

        public virtual void SetClipRect(Rect clipRect, bool validRect)
        {
            if (validRect) canvasRenderer.EnableRectClipping(clipRect);
            else canvasRenderer.DisableRectClipping();
        }

        public virtual void SetClipSoftness(Vector2 clipSoftness) => canvasRenderer.clippingSoftness = clipSoftness;

        public virtual void Cull(Rect clipRect, bool validRect)
        {
            bool cull = !validRect || clipRect.width <= 0f || clipRect.height <= 0f;
            if (canvasRenderer.cull == cull) return;
            canvasRenderer.cull = cull;
            onCullStateChanged.Invoke(cull);
            OnCullingChanged();
        }

        protected virtual void OnCullingChanged()
        {
        }
    }
}

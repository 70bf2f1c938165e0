// Stand-in for UnityEngine.UI.RectMask2D (Unity UI package); written from Unity's documentation and this project's
// callers, not Unity's code. A rectangular mask without stencil: the clippables it tracks get its clip rect — its own
// rect shrunk by the padding, overlapped with the RectMask2Ds above it, in the root canvas's space — its softness,
// and a cull against the rect. It clips each canvas update through ClipperRegistry; a clippable is told again when
// the rect, its validity or the softness change, and when it is new. Enabling or disabling the mask makes the
// clippables under it look for their clipper again; a clippable it lets go of gets an empty, invalid rect.
// Softness is a Vector2 here (Unity's is a Vector2Int, which converts to the Vector2 the callers read).
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [DisallowMultipleComponent]
    [ExecuteAlways]
    [RequireComponent(typeof(RectTransform))]
    public class RectMask2D : UIBehaviour, IClipper, ICanvasRaycastFilter
    {
        readonly List<IClippable> m_Clippables = new List<IClippable>();
        readonly HashSet<IClippable> m_Fresh = new HashSet<IClippable>();
        readonly List<RectMask2D> m_Clippers = new List<RectMask2D>();
        Rect m_LastClipRect;
        bool m_LastValid;
        Vector2 m_LastSoftness;
        Vector4 m_Padding;
        Vector2 m_Softness;

        protected RectMask2D() { }

        /// <summary>Inset of the clip from each edge: x left, y bottom, z right, w top.</summary>
        public Vector4 padding
        {
            get => m_Padding;
            set { m_Padding = value; }
        }

        /// <summary>Width of the fade inside each edge, horizontal and vertical.</summary>
        public Vector2 softness
        {
            get => m_Softness;
            set { m_Softness = new Vector2(Mathf.Max(0f, value.x), Mathf.Max(0f, value.y)); }
        }

        public RectTransform rectTransform => (RectTransform)transform;

        /// <summary>The padded rect in the space of the root canvas above (its own space when there is none).</summary>
        public Rect canvasRect
        {
            get
            {
                Canvas canvas = GetComponentInParent<Canvas>();
                Transform root = canvas != null ? canvas.rootCanvas.transform : null;
                Matrix4x4 toRoot = root != null ? root.worldToLocalMatrix * transform.localToWorldMatrix : Matrix4x4.identity;
                Rect r = rectTransform.rect;
                float x0 = r.xMin + m_Padding.x, y0 = r.yMin + m_Padding.y, x1 = r.xMax - m_Padding.z, y1 = r.yMax - m_Padding.w;
                if (x1 < x0) x1 = x0;
                if (y1 < y0) y1 = y0;
                Vector3 a = toRoot.MultiplyPoint3x4(new Vector3(x0, y0, 0f));
                Vector3 b = toRoot.MultiplyPoint3x4(new Vector3(x0, y1, 0f));
                Vector3 c = toRoot.MultiplyPoint3x4(new Vector3(x1, y1, 0f));
                Vector3 d = toRoot.MultiplyPoint3x4(new Vector3(x1, y0, 0f));
                return Rect.MinMaxRect(
                    Mathf.Min(Mathf.Min(a.x, b.x), Mathf.Min(c.x, d.x)), Mathf.Min(Mathf.Min(a.y, b.y), Mathf.Min(c.y, d.y)),
                    Mathf.Max(Mathf.Max(a.x, b.x), Mathf.Max(c.x, d.x)), Mathf.Max(Mathf.Max(a.y, b.y), Mathf.Max(c.y, d.y)));
            }
        }

        public void AddClippable(IClippable clippable)
        {
            if (clippable == null || m_Clippables.Contains(clippable)) return;
            m_Clippables.Add(clippable);
            m_Fresh.Add(clippable);
        }

        public void RemoveClippable(IClippable clippable)
        {
            if (clippable == null || !m_Clippables.Remove(clippable)) return;
            m_Fresh.Remove(clippable);
            clippable.SetClipRect(new Rect(), false);
        }

        public virtual void PerformClipping()
        {
            if (!isActiveAndEnabled) return;
            MaskUtilities.GetRectMasksForClip(this, m_Clippers);
            Rect clipRect = Clipping.FindCullAndClipWorldRect(m_Clippers, out bool validRect);
            bool rectChanged = clipRect != m_LastClipRect || validRect != m_LastValid;
            bool softnessChanged = m_Softness != m_LastSoftness;
            m_LastClipRect = clipRect;
            m_LastValid = validRect;
            m_LastSoftness = m_Softness;
            foreach (IClippable clippable in m_Clippables.ToArray())
            {
                if (clippable is Object o && o == null) continue;
                bool fresh = m_Fresh.Remove(clippable);
                if (rectChanged || fresh) clippable.SetClipRect(clipRect, validRect);
                if (softnessChanged || fresh) clippable.SetClipSoftness(m_Softness);
                if (rectChanged || fresh) clippable.Cull(clipRect, validRect);
            }
        }

        public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
            => !isActiveAndEnabled || RectTransformUtility.RectangleContainsScreenPoint(rectTransform, sp, eventCamera, m_Padding);

        protected override void OnEnable()
        {
            base.OnEnable();
            m_LastClipRect = new Rect();
            m_LastValid = false;
            m_LastSoftness = Vector2.zero;
            ClipperRegistry.Register(this);
            MaskUtilities.Notify2DMaskStateChanged(this);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            foreach (IClippable clippable in m_Clippables.ToArray()) RemoveClippable(clippable);
            ClipperRegistry.Unregister(this);
            MaskUtilities.Notify2DMaskStateChanged(this);
        }

        protected override void OnTransformParentChanged()
        {
            base.OnTransformParentChanged();
            foreach (IClippable clippable in m_Clippables) m_Fresh.Add(clippable);
        }
    }
}

using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BelraLix
{
    /// <summary>
    /// Draws the decoration layers of one order of a text through the graphic beside it: when marked
    /// dirty the graphic rebuilds, and this, as its mesh modifier, gives it the layers' quads. It keeps
    /// the text's local space: the same place, rotation and scale as the text.
    /// </summary>
    [AddComponentMenu("")]
    internal sealed class RangeDecorationRenderer : MonoBehaviour, IMeshModifier
    {
        private readonly List<RangeDecorationHandle> layers = new List<RangeDecorationHandle>();
        private RangeDecorationHost host;
        private RangeDecorationOrder order;
        private RangeDecorationGraphic graphic;
        private UniTextBase text;

        internal void Attach(RangeDecorationHost host, RangeDecorationOrder order, RangeDecorationGraphic graphic, UniTextBase text)
        {
            this.host = host;
            this.order = order;
            this.graphic = graphic;
            this.text = text;
            text.RenderPositionChanged += Follow;
            Follow();
        }

        private void OnDestroy()
        {
            if (text != null) text.RenderPositionChanged -= Follow;
        }

        public void MarkDirty()
        {
            if (graphic != null && graphic.isActiveAndEnabled) graphic.Rebuild();
        }

        public void ModifyMesh(VertexHelper vertices)
        {
            vertices.Clear();
            if (host == null) return;
            layers.Clear();
            host.Collect(order, layers);
            foreach (RangeDecorationHandle layer in layers) layer.Mesh.WriteTo(vertices);
        }

        private void Follow()
        {
            var rect = (RectTransform)transform;
            RectTransform source = text.rectTransform;
            if (order == RangeDecorationOrder.Above)
            {
                rect.anchorMin = rect.anchorMax = source.pivot;
                rect.pivot = source.pivot;
                rect.sizeDelta = source.rect.size;
                rect.anchoredPosition = Vector2.zero;
                return;
            }
            rect.anchorMin = source.anchorMin;
            rect.anchorMax = source.anchorMax;
            rect.pivot = source.pivot;
            rect.sizeDelta = source.sizeDelta;
            rect.anchoredPosition = source.anchoredPosition;
            rect.localRotation = source.localRotation;
            rect.localScale = source.localScale;
        }
    }
}

/*
 * Keeps, per text, the decoration layers users acquire and creates on demand the two renderers
 * that draw them. Acquire adds handles and Remove takes them out. MarkDirty reaches the renderer
 * of an order, creating its GameObject the first time, and that renderer reads the handles of its
 * order back through Collect.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// The decoration layers of one text and the renderers that draw them: one for the layers above the
    /// glyphs (a child of the text, drawn after it) and one for those below (a sibling just before it).
    /// </summary>
    internal sealed class RangeDecorationHost
    {
        /// <summary>
        /// Keyed weakly by the text, so each text gets at most one host, created by the first For
        /// call, and the host lives only as long as the text does.
        /// </summary>
        private static readonly ConditionalWeakTable<UniTextBase, RangeDecorationHost> registry = new ConditionalWeakTable<UniTextBase, RangeDecorationHost>();

        private readonly UniTextBase text;
        private readonly List<RangeDecorationHandle> handles = new List<RangeDecorationHandle>();
        private RangeDecorationRenderer below, above;

        private RangeDecorationHost(UniTextBase text) => this.text = text;

        public static RangeDecorationHost For(UniTextBase text) => registry.GetValue(text ?? throw new ArgumentNullException(nameof(text)), static t => new RangeDecorationHost(t));

        public RangeDecorationHandle Acquire(RangeDecorationOrder order, int renderOrder)
        {
            var handle = new RangeDecorationHandle(this, order, renderOrder);
            handles.Add(handle);
            return handle;
        }

        internal void Remove(RangeDecorationHandle handle)
        {
            // A handle removed twice, or never added, changes nothing and triggers no redraw.
            if (handles.Remove(handle)) MarkDirty(handle.Order);
        }

        /// <summary>
        /// Asking for a redraw is also what first builds the renderer of that order.
        /// </summary>
        internal void MarkDirty(RangeDecorationOrder order) => Renderer(order)?.MarkDirty();

        /// <summary>The layers of the order, lowest render order first.</summary>
        internal void Collect(RangeDecorationOrder order, List<RangeDecorationHandle> into)
        {
            foreach (RangeDecorationHandle handle in handles)
                if (handle.Order == order) into.Add(handle);
            // List.Sort is not stable, so layers with equal render orders may come out in either
            // order.
            into.Sort((a, b) => a.RenderOrder.CompareTo(b.RenderOrder));
        }

        private RangeDecorationRenderer Renderer(RangeDecorationOrder order)
        {
            if (text == null) return null;
            // A ref to whichever field matches the order, so the assignment below stores the new
            // renderer into above or below.
            ref RangeDecorationRenderer renderer = ref order == RangeDecorationOrder.Above ? ref above : ref below;
            if (renderer != null) return renderer;
            var go = new GameObject("Decorations " + order, typeof(RectTransform));
            go.transform.SetParent(order == RangeDecorationOrder.Above ? text.transform : text.transform.parent, false);
            // Taking the text's own sibling index moves the text up by one, so this renderer draws
            // just before it.
            if (order == RangeDecorationOrder.Below) go.transform.SetSiblingIndex(text.transform.GetSiblingIndex());
            var graphic = go.AddComponent<RangeDecorationGraphic>();
            renderer = go.AddComponent<RangeDecorationRenderer>();
            renderer.Attach(this, order, graphic, text);
            graphic.Bind(renderer, 0, (UniText)text);
            return renderer;
        }
    }
}

using System;

namespace BelraLix
{
    /// <summary>
    /// A modifier that changes glyphs as the mesh is built: its ranges fill a value per code point
    /// (<see cref="DoApply"/>), and its callback runs for every glyph the generator emits, in
    /// <see cref="GlyphCallbackOrder"/> (lower first), reading the current cluster's value.
    /// </summary>
    [Serializable]
    public abstract class GlyphModifier<T> : PooledAttributeModifier<T>
    {
        [NonSerialized] private Action callback;

        protected virtual int GlyphCallbackOrder => 0;

        /// <summary>What runs for every glyph; it reads the generator's current glyph.</summary>
        protected abstract Action GetOnGlyphCallback();

        protected abstract void DoApply(in RangeApplyContext context);

        protected sealed override void OnApply(in RangeApplyContext context) => DoApply(in context);

        protected override void OnEnable()
        {
            base.OnEnable();
            callback ??= GetOnGlyphCallback();
            uniText.MeshGenerator.onGlyph.Subscribe(callback, GlyphCallbackOrder);
        }

        protected override void OnDisable()
        {
            if (callback != null) uniText.MeshGenerator.onGlyph.Unsubscribe(callback);
            base.OnDisable();
        }
    }
}

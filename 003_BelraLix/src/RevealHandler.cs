using System;
using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// How a glyph appears during a reveal: <see cref="Apply"/> runs for every glyph that has
    /// started but not yet settled, and moves, turns, scales, shears, tints or fades its quad
    /// through the helpers here. A change of a handler's state is published, so the text showing it
    /// draws again.
    /// </summary>
    [Serializable]
    [StateHierarchy]
    [StateSource]
    public abstract partial class RevealHandler : IStateChangeSource, IRevealHandlerProvider
    {
        [field: NonSerialized]
        public event StateChangedHandler Changed;

        RevealHandler IRevealHandlerProvider.Handler => this;

        /// <summary>Shapes the glyph at info.Progress of its appearance.</summary>
        public abstract void Apply(in RevealGlyphInfo info);

        protected void PublishStateChange(StateMember member)
        {
            var change = new StateChange(member);
            Changed?.Invoke(this, in change);
        }

        /// <summary>The point at pivot's fraction of the glyph's box: 0,0 bottom-left, 1,1 top-right.</summary>
        protected static Vector2 ResolvePivot(in RevealGlyphInfo info, Vector2 pivot)
        {
            Vector3[] v = info.generator.Vertices;
            int i = info.baseIdx;
            float xMin = Mathf.Min(Mathf.Min(v[i].x, v[i + 1].x), Mathf.Min(v[i + 2].x, v[i + 3].x));
            float xMax = Mathf.Max(Mathf.Max(v[i].x, v[i + 1].x), Mathf.Max(v[i + 2].x, v[i + 3].x));
            float yMin = Mathf.Min(Mathf.Min(v[i].y, v[i + 1].y), Mathf.Min(v[i + 2].y, v[i + 3].y));
            float yMax = Mathf.Max(Mathf.Max(v[i].y, v[i + 1].y), Mathf.Max(v[i + 2].y, v[i + 3].y));
            return new Vector2(xMin + (xMax - xMin) * pivot.x, yMin + (yMax - yMin) * pivot.y);
        }

        /// <summary>Multiplies the glyph's opacity by alpha, clamped to 0..1.</summary>
        protected static void ApplyFade(in RevealGlyphInfo info, float alpha)
        {
            alpha = Mathf.Clamp01(alpha);
            Color32[] colors = info.generator.ColorData;
            for (int k = info.baseIdx; k < info.baseIdx + 4; k++)
                colors[k].a = (byte)Mathf.RoundToInt(colors[k].a * alpha);
        }

        protected static void ApplyOffset(in RevealGlyphInfo info, float dx, float dy) =>
            info.generator.OffsetQuad(info.baseIdx, dx, dy);

        /// <summary>Turns the glyph by degrees (counter-clockwise) about the pivot.</summary>
        protected static void ApplyRotation(in RevealGlyphInfo info, float degrees, Vector2 pivot)
        {
            Vector2 p = ResolvePivot(in info, pivot);
            UniText.Glyph.Rotate(info.generator.Vertices, info.baseIdx, p.x, p.y, degrees * Mathf.Deg2Rad);
        }

        protected static void ApplyScale(in RevealGlyphInfo info, float x, float y, Vector2 pivot)
        {
            Vector2 p = ResolvePivot(in info, pivot);
            UniText.Glyph.Scale(info.generator.Vertices, info.baseIdx, p.x, p.y, x, y);
        }

        /// <summary>Shears the glyph along x: each vertex moves by shear times its height above the pivot.</summary>
        protected static void ApplySkewX(in RevealGlyphInfo info, float shear, Vector2 pivot)
        {
            Vector2 p = ResolvePivot(in info, pivot);
            Vector3[] v = info.generator.Vertices;
            for (int k = info.baseIdx; k < info.baseIdx + 4; k++)
                v[k].x += (v[k].y - p.y) * shear;
        }

        /// <summary>Blends the glyph's colour towards tint by weight (0 keeps it, 1 is the tint), keeping its opacity.</summary>
        protected static void ApplyTint(in RevealGlyphInfo info, Color32 tint, float weight)
        {
            weight = Mathf.Clamp01(weight);
            Color32[] colors = info.generator.ColorData;
            for (int k = info.baseIdx; k < info.baseIdx + 4; k++)
            {
                Color32 c = colors[k];
                colors[k] = new Color32((byte)Mathf.RoundToInt(c.r + (tint.r - c.r) * weight),
                    (byte)Mathf.RoundToInt(c.g + (tint.g - c.g) * weight),
                    (byte)Mathf.RoundToInt(c.b + (tint.b - c.b) * weight), c.a);
            }
        }
    }
}

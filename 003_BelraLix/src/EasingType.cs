using UnityEngine;

namespace BelraLix
{
    /// <summary>The shape an <see cref="Ease"/> maps progress through; <see cref="Curve"/> follows the ease's own curve.</summary>
    public enum EasingType : byte
    {
        Linear,
        InOutQuad,
        InOutQubic,
        OutBounce,
        Curve,
    }

    public static class EasingTypeExtensions
    {
        /// <summary>The eased value of t (clamped to 0..1): 0 at 0 and 1 at 1.</summary>
        public static float Evaluate(this EasingType type, float t)
        {
            t = Mathf.Clamp01(t);
            switch (type)
            {
                case EasingType.InOutQuad:
                    return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
                case EasingType.InOutQubic:
                    return t < 0.5f ? 4f * t * t * t : 1f - 4f * (1f - t) * (1f - t) * (1f - t);
                case EasingType.OutBounce:
                    return OutBounce(t);
                default:
                    return t;
            }
        }

        // Four falling arcs of shrinking height, the standard bounce-out.
        private static float OutBounce(float t)
        {
            const float n = 7.5625f, d = 2.75f;
            if (t < 1f / d) return n * t * t;
            if (t < 2f / d) { t -= 1.5f / d; return n * t * t + 0.75f; }
            if (t < 2.5f / d) { t -= 2.25f / d; return n * t * t + 0.9375f; }
            t -= 2.625f / d;
            return n * t * t + 0.984375f;
        }
    }
}

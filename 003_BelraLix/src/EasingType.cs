using UnityEngine;

namespace BelraLix
{
    /// <summary>The shape an <see cref="Ease"/> maps progress through.</summary>
    public enum EasingType : byte
    {
        Linear,
        InOutQuad,
    }

    public static class EasingTypeExtensions
    {
        /// <summary>The eased value of t (clamped to 0..1): 0 at 0 and 1 at 1.</summary>
        public static float Evaluate(this EasingType type, float t)
        {
            t = Mathf.Clamp01(t);
            return type == EasingType.InOutQuad ? (t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t)) : t;
        }
    }
}

using UnityEngine;

namespace BelraLix
{
    /// <summary>Authored eases that are no <see cref="EasingType"/> of their own.</summary>
    public static class EaseProfiles
    {
        /// <summary>0 at both ends and 1 in the middle, flat at the top: an arch.</summary>
        public static Ease Bulge => Ease.Of(new AnimationCurve(new Keyframe(0f, 0f, 4f, 4f), new Keyframe(0.5f, 1f, 0f, 0f), new Keyframe(1f, 0f, -4f, -4f)));
    }
}

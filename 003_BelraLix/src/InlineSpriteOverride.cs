using System;

namespace BelraLix
{
    /// <summary>
    /// A sprite override. Color and aspect layer onto what the media entry says;
    /// leaving the aspect on Inherit keeps the entry's own setting.
    /// </summary>
    [Serializable]
    public sealed partial class InlineSpriteOverride : InlineMediaOverride
    {
        /// <summary>
        /// Here Inherit means the text color, and the entry's own color is Original; on
        /// preserveAspect, Inherit means the entry's setting instead.
        /// </summary>
        [UnityEngine.Tooltip("Color of this sprite: Original keeps the entry's own, Inherit takes the text color, Override sets one here.")]
        [UnityEngine.SerializeField]
        [Variant("Original|Inherit=i|Override=color:#FFFFFFFF", Discriminator = "source")]
        [Parameter]
        [StateProperty]
        private SpriteColorRef color;

        [UnityEngine.Tooltip("Whether the sprite keeps its native aspect ratio; Inherit uses the entry's setting.")]
        [UnityEngine.SerializeField]
        [Parameter]
        [StateProperty]
        private InheritBool preserveAspect;
    }
}

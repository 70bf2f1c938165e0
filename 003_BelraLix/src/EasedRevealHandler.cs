using System;
using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// A reveal handler that follows an Ease curve: the effects read their progress through a curve rather
    /// than as a raw fraction.
    /// </summary>
    [Serializable]
    public abstract partial class EasedRevealHandler : RevealHandler, IStateAccessSource, IPropertySource
    {
        /// <summary>
        /// Marked StateProperty: writes through Easing publish the change and restore the previous
        /// curve if publishing throws.
        /// </summary>
        [Tooltip("Progress curve the effect follows from its starting state to the settled glyph.")]
        [SerializeField, StateProperty] Ease easing = Ease.Of(EasingType.InOutQubic);

        /// <summary>
        /// The eased progress (0 at the effect's starting state, 1 at the settled glyph) for a glyph at
        /// <paramref name="info"/>.
        /// </summary>
        protected float Progress(in RevealGlyphInfo info)
        {
            // Effects see the curve's output, not the glyph's raw progress fraction.
            return easing.Evaluate(info.Progress);
        }
    }
}

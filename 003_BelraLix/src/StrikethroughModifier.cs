/*
 * Draws a strikethrough by supplying the base line modifier with a vertical offset taken from the
 * font's face metrics, with a fallback when the font gives none.
 */
using UnityEngine;
using BelraLix;

namespace BelraLix
{
    /// <summary>
    /// The modifier that draws a strikethrough line through the middle of the text.
    /// </summary>
    [System.Serializable]
    [TypeGroup("Decoration", 1)]
    [TypeDescription("Draws a line through the middle of the text.")]
    public class StrikethroughModifier : BaseLineModifier
    {
        #region Protected Methods

        protected override float GetLineOffset(FaceInfo faceInfo, float scale)
        {
            // A nonzero font strikethrough offset always wins.
            if (faceInfo.strikethroughOffset != 0) return faceInfo.strikethroughOffset * scale;
            // Fallback is half the mean line, or 35% of the ascent when no mean line is set; for
            // example meanLine 500 at scale 0.02 gives 5.
            return (faceInfo.meanLine > 0 ? faceInfo.meanLine * 0.5f : faceInfo.ascentLine * 0.35f) * scale;
        }

        protected override BaseModifier __LS_CreateStateCopyCore()
        {
            return new StrikethroughModifier();
        }

        #endregion
    }
}

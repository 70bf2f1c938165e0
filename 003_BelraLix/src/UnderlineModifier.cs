/*
 * Draws an underline by supplying the base line modifier with the font's underline offset scaled
 * to the text size.
 */
using UnityEngine;
using BelraLix;

namespace BelraLix
{
    /// <summary>
    /// The modifier that draws an underline beneath the text.
    /// </summary>
    [System.Serializable]
    [TypeGroup("Decoration", 1)]
    [TypeDescription("Draws a line beneath the text.")]
    public class UnderlineModifier : BaseLineModifier
    {
        #region Protected Methods

        protected override float GetLineOffset(FaceInfo faceInfo, float scale)
        {
            // There is no fallback: a font with a zero underline offset puts the line on the
            // baseline.
            return faceInfo.underlineOffset * scale;
        }

        protected override BaseModifier __LS_CreateStateCopyCore()
        {
            return new UnderlineModifier();
        }

        #endregion
    }
}

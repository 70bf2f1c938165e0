using System;

namespace BelraLix
{
    /// <summary>
    /// A font face's vertical metrics in design units: lines measured up from the baseline
    /// (descentLine and the underline offset are negative below it) and the thickness of the
    /// decoration strokes.
    /// </summary>
    [Serializable]
    public struct FaceInfo
    {
        public int unitsPerEm;
        public float ascentLine;
        public float descentLine;
        /// <summary>Baseline to baseline: ascent, descent and the line gap.</summary>
        public float lineHeight;
        public float capLine;
        /// <summary>The x-height.</summary>
        public float meanLine;
        public float underlineOffset;
        public float underlineThickness;
        public float strikethroughOffset;
        public float strikethroughThickness;
    }
}

namespace BelraLix
{
    /// <summary>Screen measures that follow the display's density.</summary>
    public static class GestureMetrics
    {
        /// <summary>
        /// The canvas scale at which one unit of a physical length (1/unitsPerInch inch) covers the
        /// display pixels it spans: its pixels per unit, the display's dpi over unitsPerInch.
        /// </summary>
        public static float DpiScale(float pixelsPerUnit, float unitsPerInch) => pixelsPerUnit;
    }
}

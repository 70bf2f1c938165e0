namespace BelraLix
{
    /// <summary>
    /// Glyph outlines as the distance-field jobs read them: closed contours of quadratic segments
    /// in glyph units, where the outline's box spans x 0..aspect and y 0..1 (aspect = box width
    /// over box height, both in design units).
    /// </summary>
    internal sealed partial class GlyphCurveCache
    {
        /// <summary>
        /// One quadratic segment p0 → p2 with control point p1; a straight edge has p1 at the
        /// midpoint. channelMask holds the MSDF channels the edge seeds (bits 1, 2, 4).
        /// cornerFlags: bit 0 = p0 is a corner, bit 1 = p2 is a corner, bits 2-4 = the channels of
        /// the edge before p0, bits 5-7 = the channels of the edge after p2. rasterFlags bit 2 on a
        /// glyph's first segment: its contours do not overlap, so no sample is judged internal.
        /// </summary>
        public struct Segment
        {
            public float p0x, p0y, p1x, p1y, p2x, p2y;
            public byte channelMask;
            public byte cornerFlags;
            public byte rasterFlags;
        }

        /// <summary>
        /// A glyph's outline box and advance in glyph units (box height 1), and the box's size in
        /// design units. isEmpty marks a glyph without outline, such as a space.
        /// </summary>
        public struct GlyphCurveData
        {
            public float bboxMinX, bboxMinY, bboxMaxX, bboxMaxY;
            public float advanceX;
            public int designWidth, designHeight;
            public bool isEmpty;
        }
    }
}

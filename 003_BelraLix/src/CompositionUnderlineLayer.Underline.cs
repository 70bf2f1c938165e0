using System.Collections.Generic;

namespace BelraLix
{
    internal sealed partial class CompositionUnderlineLayer
    {
        private readonly List<(float left, float right, float baseline)> segments = new List<(float, float, float)>();

        // One bar per line the code points start..end lie on, thickness high, its top OffsetEm of the font
        // size plus offset below the baseline; false when the range shows on no line.
        private bool Underline(ref RangeMeshWriter writer, in RangeDecorationPaint paint, int start, int end, float thickness, float offset, float fontSize)
        {
            if (end <= start) return false;
            segments.Clear();
            geometry.Segments(start, end, segments);
            foreach ((float left, float right, float baseline) in segments)
            {
                float top = baseline + fontSize * OffsetEm + offset;
                writer.Rect(RangeDecorationOrder.Above, left, top, right, top + thickness, in paint);
            }
            return segments.Count > 0;
        }
    }
}

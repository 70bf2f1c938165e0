using System;
using UnityEngine;

namespace BelraLix
{
    /// <summary>The last pass's glyph positions and the object inline media are placed in.</summary>
    public abstract partial class UniTextBase
    {
        /// <summary>A laid-out glyph: its cluster, its pen x and its baseline y, measured right and down from the content box's top-left corner.</summary>
        public struct ResultGlyph
        {
            public int cluster;
            public float x;
            public float y;
        }

        [NonSerialized] private ResultGlyph[] resultGlyphs = Array.Empty<ResultGlyph>();

        /// <summary>The object media instances are made under and positioned in.</summary>
        public RectTransform RenderRoot => rectTransform;

        /// <summary>The positioned glyphs of the last layout, in the order the lines hold them.</summary>
        public ReadOnlySpan<ResultGlyph> ResultGlyphs
        {
            get
            {
                UniTextBuffers b = Buffers;
                int count = b.positionedGlyphs.count;
                if (resultGlyphs.Length < count) resultGlyphs = new ResultGlyph[count];
                for (int i = 0; i < count; i++)
                {
                    ref PositionedGlyph glyph = ref b.positionedGlyphs.data[i];
                    resultGlyphs[i] = new ResultGlyph { cluster = glyph.cluster, x = glyph.left, y = glyph.baseline };
                }
                return new ReadOnlySpan<ResultGlyph>(resultGlyphs, 0, count);
            }
        }
    }
}

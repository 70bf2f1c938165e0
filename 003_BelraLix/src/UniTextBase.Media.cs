using System;
using UnityEngine;

namespace BelraLix
{
    /// <summary>The last pass's glyph positions and the transform data that inline media and effects place by.</summary>
    public abstract partial class UniTextBase
    {
        /// <summary>A laid-out glyph: its cluster, its pen x and its baseline y, measured right and down from the content box's top-left corner.</summary>
        public struct ResultGlyph
        {
            public int cluster;
            public float x;
            public float y;
        }

        /// <summary>The copies a repeating text draws, First to End; copy j sits Offset(j) to the right. A plain text draws copy 0 only.</summary>
        public struct RepeatCopies
        {
            public int First;
            public int End;
            public float Period;

            public float Offset(int copy) => copy * Period;
        }

        /// <summary>What the text's transform was when the pass ran.</summary>
        public struct TransformData
        {
            public string name;
            public Rect rect;
            public RepeatCopies repeat;
        }

        [NonSerialized] private ResultGlyph[] resultGlyphs = Array.Empty<ResultGlyph>();

        /// <summary>The object media instances are made under and positioned in.</summary>
        public RectTransform RenderRoot => rectTransform;

        public TransformData cachedTransformData => new TransformData
        {
            name = name,
            rect = rectTransform != null ? rectTransform.rect : default,
            repeat = new RepeatCopies { First = 0, End = 1 },
        };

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

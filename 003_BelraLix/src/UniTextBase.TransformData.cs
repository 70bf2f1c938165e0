using UnityEngine;

namespace BelraLix
{
    // The transform data inline objects place their copies by: the text's name and rect, and copy 0 only
    // (no part here repeats the content).
    public abstract partial class UniTextBase
    {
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

        public TransformData cachedTransformData => new TransformData
        {
            name = name,
            rect = rectTransform != null ? rectTransform.rect : default,
            repeat = new RepeatCopies { First = 0, End = 1 },
        };
    }
}

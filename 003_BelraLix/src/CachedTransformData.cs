using UnityEngine;

namespace BelraLix
{
    /// <summary>A text's name, rect and presented copies, read on the main thread for passes that run off it.</summary>
    internal readonly struct CachedTransformData
    {
        public readonly string name;
        public readonly Rect rect;
        public readonly ContentRepeat repeat;

        public CachedTransformData(string name, Rect rect, ContentRepeat repeat)
        {
            this.name = name;
            this.rect = rect;
            this.repeat = repeat;
        }
    }
}

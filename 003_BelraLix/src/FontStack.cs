using System;

namespace BelraLix
{
    /// <summary>
    /// A text's fonts: its families in fallback order (the first is the text's own), and a system
    /// font asked last for a code point none of them has.
    /// </summary>
    [Serializable]
    public sealed class FontStack
    {
        public FontFamily[] families;
        public UniTextSystemFont systemFallback;
    }
}

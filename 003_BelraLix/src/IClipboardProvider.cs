using System.Collections.Generic;

namespace BelraLix
{
    /// <summary>Where <see cref="UniTextClipboard"/> reads and writes: the platform's clipboard or a replacement.</summary>
    public interface IClipboardProvider
    {
        /// <summary>The clipboard's text in the format, null when it holds none.</summary>
        string GetText(ClipboardFormat format);
        void SetItems(IReadOnlyList<ClipboardItem> items);
        bool HasFormat(ClipboardFormat format);
        bool HasContent();
    }
}

using System.Collections.Generic;

namespace BelraLix
{
    /// <summary>
    /// Where <see cref="UniTextClipboard"/> reads and writes: the platform's clipboard, or a host's own.
    /// </summary>
    public interface IClipboardProvider
    {
        /// <summary>The text of that format on the clipboard, or null when it holds none.</summary>
        string GetText(ClipboardFormat format);

        /// <summary>Replaces the clipboard's content with the renderings given.</summary>
        void SetItems(IReadOnlyList<ClipboardItem> items);

        bool HasFormat(ClipboardFormat format);

        bool HasContent();
    }
}

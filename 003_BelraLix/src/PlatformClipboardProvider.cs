using System.Collections.Generic;
using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// The platform's clipboard. Its plain text is the system's copy buffer; the other renderings of the last write
    /// stay in the process and are offered while the system buffer still holds that write's plain text, so a copy
    /// keeps its formatting for a paste within the application until another application copies.
    /// </summary>
    internal sealed class PlatformClipboardProvider : IClipboardProvider
    {
        private ClipboardWrite last;
        private string lastPlain;

        public string GetText(ClipboardFormat format)
        {
            if (format == ClipboardFormat.PlainText)
            {
                string text = GUIUtility.systemCopyBuffer;
                return string.IsNullOrEmpty(text) ? null : text;
            }
            if (!Current) return null;
            foreach (ClipboardItem item in last.Texts)
                if (item.Format == format) return item.Text;
            return null;
        }

        public void SetItems(IReadOnlyList<ClipboardItem> items)
        {
            last = ClipboardWrite.Partition(items);
            lastPlain = last.HasPlain ? last.Plain.Text : string.Empty;
            GUIUtility.systemCopyBuffer = lastPlain;
        }

        public bool HasFormat(ClipboardFormat format) => GetText(format) != null;

        public bool HasContent() => HasFormat(ClipboardFormat.PlainText) || (Current && last.HasImage);

        // Whether the last write is still what the system buffer holds.
        private bool Current => last.Texts != null && GUIUtility.systemCopyBuffer == lastPlain;
    }
}

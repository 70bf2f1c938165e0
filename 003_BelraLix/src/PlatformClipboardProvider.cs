using System.Collections.Generic;
using UnityEngine;

namespace BelraLix
{
    /// <summary>The engine's system clipboard, which carries plain text only.</summary>
    public sealed class PlatformClipboardProvider : IClipboardProvider
    {
        public string GetText(ClipboardFormat format) => format == ClipboardFormat.PlainText ? GUIUtility.systemCopyBuffer : null;

        public void SetItems(IReadOnlyList<ClipboardItem> items)
        {
            ClipboardWrite write = ClipboardWrite.Partition(items);
            GUIUtility.systemCopyBuffer = write.HasPlain ? write.Plain.Text : string.Empty;
        }

        public bool HasFormat(ClipboardFormat format) => format == ClipboardFormat.PlainText && HasContent();

        public bool HasContent() => !string.IsNullOrEmpty(GUIUtility.systemCopyBuffer);
    }
}

using System;
using System.Text;

namespace BelraLix
{
    /// <summary>
    /// One rendering of a clipboard write: its format and its bytes, text as UTF-8.
    /// </summary>
    public readonly struct ClipboardItem
    {
        public readonly ClipboardFormat Format;
        public readonly byte[] Data;

        public ClipboardItem(ClipboardFormat format, byte[] data)
        {
            Format = format;
            Data = data ?? Array.Empty<byte>();
        }

        public ClipboardItem(ClipboardFormat format, string text) : this(format, Encoding.UTF8.GetBytes(text ?? string.Empty)) { }

        /// <summary>The data read as UTF-8 text.</summary>
        public string Text => Data == null ? string.Empty : Encoding.UTF8.GetString(Data);
    }
}

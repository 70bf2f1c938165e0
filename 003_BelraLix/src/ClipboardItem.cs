using System;
using System.Text;

namespace BelraLix
{
    /// <summary>One rendering of clipboard content: its format and its bytes (UTF-8 for texts).</summary>
    public readonly struct ClipboardItem
    {
        public ClipboardFormat Format { get; }
        public byte[] Data { get; }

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

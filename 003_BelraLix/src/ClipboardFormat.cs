using System;

namespace BelraLix
{
    /// <summary>
    /// The kind of one rendering on the clipboard, named by its MIME type.
    /// </summary>
    public readonly struct ClipboardFormat : IEquatable<ClipboardFormat>
    {
        public static readonly ClipboardFormat PlainText = new ClipboardFormat("text/plain");
        public static readonly ClipboardFormat Html = new ClipboardFormat("text/html");
        public static readonly ClipboardFormat Markdown = new ClipboardFormat("text/markdown");
        /// <summary>A field's copy with the markup of its styles, which a field's rich paste takes as it is.</summary>
        public static readonly ClipboardFormat UniText = new ClipboardFormat("application/x-unitext");

        public readonly string MimeType;

        public ClipboardFormat(string mimeType) => MimeType = mimeType ?? throw new ArgumentNullException(nameof(mimeType));

        /// <summary>An image rendering (image/png, image/jpeg, ...) rather than text.</summary>
        public bool IsImage => MimeType != null && MimeType.StartsWith("image/", StringComparison.OrdinalIgnoreCase);

        public bool Equals(ClipboardFormat other) => string.Equals(MimeType, other.MimeType, StringComparison.OrdinalIgnoreCase);
        public override bool Equals(object obj) => obj is ClipboardFormat other && Equals(other);
        public override int GetHashCode() => MimeType == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(MimeType);
        public static bool operator ==(ClipboardFormat a, ClipboardFormat b) => a.Equals(b);
        public static bool operator !=(ClipboardFormat a, ClipboardFormat b) => !a.Equals(b);
        public override string ToString() => MimeType;
    }
}

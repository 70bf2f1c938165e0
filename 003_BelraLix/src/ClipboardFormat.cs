using System;

namespace BelraLix
{
    /// <summary>A kind of clipboard data, named by its media type; images are kept apart from texts.</summary>
    public readonly struct ClipboardFormat : IEquatable<ClipboardFormat>
    {
        public static readonly ClipboardFormat PlainText = new ClipboardFormat("text/plain", false);
        public static readonly ClipboardFormat Html = new ClipboardFormat("text/html", false);
        public static readonly ClipboardFormat Markdown = new ClipboardFormat("text/markdown", false);

        public string MediaType { get; }
        public bool IsImage { get; }

        public ClipboardFormat(string mediaType, bool isImage)
        {
            MediaType = mediaType ?? throw new ArgumentNullException(nameof(mediaType));
            IsImage = isImage;
        }

        public bool Equals(ClipboardFormat other) => string.Equals(MediaType, other.MediaType, StringComparison.OrdinalIgnoreCase);
        public override bool Equals(object obj) => obj is ClipboardFormat other && Equals(other);
        public override int GetHashCode() => MediaType == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(MediaType);
        public static bool operator ==(ClipboardFormat a, ClipboardFormat b) => a.Equals(b);
        public static bool operator !=(ClipboardFormat a, ClipboardFormat b) => !a.Equals(b);
        public override string ToString() => MediaType;
    }
}

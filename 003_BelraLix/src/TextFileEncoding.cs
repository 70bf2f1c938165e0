namespace BelraLix
{
    /// <summary>How a text file's bytes encode its text. Auto reads a byte order mark, and UTF-8 without one.</summary>
    public enum TextFileEncoding : byte
    {
        Auto = 0,
        Utf8 = 1,
        Utf16LittleEndian = 2,
        Utf16BigEndian = 3,
        Utf32LittleEndian = 4,
        Utf32BigEndian = 5,
    }
}

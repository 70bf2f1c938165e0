using System;
using System.IO;

namespace BelraLix
{
    /// <summary>
    /// Where a font file comes from: its bytes held in memory, as a font asset keeps them, or a
    /// file on disk, as a system font is found. A file is read once, when its bytes are first
    /// wanted.
    /// </summary>
    public sealed class FontSource
    {
        private byte[] data;
        private int hash;

        private FontSource(byte[] data, string filePath)
        {
            this.data = data;
            FilePath = filePath;
        }

        /// <summary>The file the font was found in, or null for bytes in memory.</summary>
        public string FilePath { get; }

        public static FontSource FromBytes(byte[] data) => new FontSource(data ?? throw new ArgumentNullException(nameof(data)), null);

        public static FontSource FromFile(string path) => new FontSource(null, path ?? throw new ArgumentNullException(nameof(path)));

        /// <summary>The font file's bytes. The caller must not change them.</summary>
        public byte[] Data => data ??= File.ReadAllBytes(FilePath);

        /// <summary>
        /// FNV-1a over the bytes: the same file gives the same value in every run, so keys built
        /// from it (glyph tiles, shaped runs) stay comparable. Never 0.
        /// </summary>
        public int DataHash
        {
            get
            {
                if (hash != 0) return hash;
                uint value = 2166136261;
                foreach (byte b in Data) value = (value ^ b) * 16777619;
                hash = value == 0 ? 1 : (int)value;
                return hash;
            }
        }
    }
}

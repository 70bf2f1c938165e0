/*
 * Turns a text file or byte buffer into a Rope. A byte-order mark, or the caller's choice, picks
 * the encoding: UTF-8 bytes are cut into slices and scanned into blocks, while UTF-16 and UTF-32
 * content is first decoded to chars. Load maps the whole file read-only when it can, and otherwise
 * streams it in chunks, holding back a partial UTF-8 sequence or a trailing CR at each chunk's
 * end. Every path fills one RopeBuilder, which the new Rope then adopts. A mapping is kept as the
 * builder's SourceHandle only when its UTF-8 bytes became blocks; otherwise it is disposed at
 * once.
 */
using System;
using System.Buffers;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.CompilerServices;
using System.Text;

namespace BelraLix
{
    /// <summary>
    /// Builds a document from a UTF-8 or BOM-marked text file. Map the file once,
    /// then every rope block scans in place and shares that same mapping as its owner.
    /// </summary>
    public static class FileTextSource
    {
        /// <summary>
        /// Read size for each chunk after the first in the chunked backend: 1 MiB.
        /// </summary>
        const int ChunkBytes = 1024 * 1024;

        public static Rope Load(string path,
                                ScanProfile profile = null,
                                TextFileEncoding encoding = TextFileEncoding.Auto,
                                FileTextBackend backend = FileTextBackend.Auto)
        {
            // An empty path is reported as ArgumentNullException too, not only null.
            if (string.IsNullOrEmpty(path)) throw new ArgumentNullException(nameof(path));
            if (!File.Exists(path)) throw new FileNotFoundException("Text file not found.", path);
            // A missing profile gets a default one, shared by the rope, the builder and every
            // scan.
            if (profile == null) profile = new ScanProfile();
            var rope = new Rope(profile);
            var info = new FileInfo(path);
            // A zero-length file returns an empty rope before either backend runs, so neither maps
            // nor reads zero bytes.
            if (info.Length == 0) return rope;
            // This bound keeps the (int) casts of the length below exact.
            if (info.Length > int.MaxValue) throw new NotSupportedException("Files above 2 GB are not supported.");

            var builder = new RopeBuilder(profile);
            if (backend == FileTextBackend.ChunkedRead)
            {
                LoadChunked(path, encoding, profile, builder);
            }
            else if (backend == FileTextBackend.MemoryMapped)
            {
                // An explicit MemoryMapped choice lets mapping errors propagate, unlike Auto.
                LoadMapped(path, (int)info.Length, encoding, profile, builder);
            }
            else if (!TryLoadMapped(path, (int)info.Length, encoding, profile, builder))
            {
                LoadChunked(path, encoding, profile, builder);
            }
            // Blocks are handed over only after one backend has finished.
            rope.AdoptBlocks(builder);
            return rope;
        }

        public static Rope FromBytes(ReadOnlyMemory<byte> bytes,
                                     ScanProfile profile = null,
                                     TextFileEncoding encoding = TextFileEncoding.Auto)
        {
            // Same flow as Load, without file checks or a mapping: the caller's memory is used as
            // given, and AddMemory's return value is not needed.
            if (profile == null) profile = new ScanProfile();
            var rope = new Rope(profile);
            if (bytes.IsEmpty) return rope;
            var builder = new RopeBuilder(profile);
            AddMemory(bytes, encoding, profile, builder);
            rope.AdoptBlocks(builder);
            return rope;
        }

        static bool TryLoadMapped(string path,
                                  int length,
                                  TextFileEncoding encoding,
                                  ScanProfile profile,
                                  RopeBuilder builder)
        {
            // Only the five exception types in the filter turn into false; any other exception
            // propagates to Load's caller.
            try
            {
                LoadMapped(path, length, encoding, profile, builder);
                return true;
            }
            catch (Exception exception) when (exception is PlatformNotSupportedException ||
                                              exception is NotSupportedException ||
                                              exception is TypeLoadException ||
                                              exception is IOException ||
                                              exception is UnauthorizedAccessException)
            {
                return false;
            }
        }

        static void LoadMapped(string path,
                               int length,
                               TextFileEncoding encoding,
                               ScanProfile profile,
                               RopeBuilder builder)
        {
            // The constructor maps the file and acquires the view pointer, so the mapping must be
            // either handed on or disposed on every path below.
            var mapping = new MappedFileMemory(path, length);
            if (AddMemory(mapping.Memory, encoding, profile, builder))
            {
                // UTF-8 blocks were built over the mapped bytes, so the mapping is kept as the
                // builder's SourceHandle.
                builder.SourceHandle = mapping;
            }
            else ((IDisposable)mapping).Dispose();
        }

        /// <returns>true when the memory becomes a mapping-backed block.</returns>
        static bool AddMemory(ReadOnlyMemory<byte> memory,
                              TextFileEncoding encoding,
                              ScanProfile profile,
                              RopeBuilder builder)
        {
            var head    = memory.Span;
            // DetectBom may replace Auto with a concrete encoding through the ref parameter, so
            // the check below sees the resolved value.
            int preamble = DetectBom(head, ref encoding);
            if (encoding != TextFileEncoding.Utf8)
            {
                // Non-UTF-8 content is decoded into a separate char array, so the caller's memory
                // is not needed afterwards.
                AddDecodedChars(head.Slice(preamble), encoding, builder);
                return false;
            }
            // The preamble is skipped by slicing, so the BOM never reaches a block.
            AddUtf8(memory.Slice(preamble), profile, builder);
            return true;
        }

        static void LoadChunked(string path,
                                TextFileEncoding encoding,
                                ScanProfile profile,
                                RopeBuilder builder)
        {
            using (var stream = new FileStream(path,
                                               FileMode.Open,
                                               FileAccess.Read,
                                               FileShare.Read,
                                               64 * 1024,
                                               FileOptions.SequentialScan))
            {
                // The first read covers up to 1 MiB, enough for DetectBom's four-byte look at the
                // start. Example: a 300-byte file gives a 300-byte buffer.
                var first = new byte[Math.Min(ChunkBytes, (int)stream.Length)];
                int head  = ReadFully(stream, first, 0, first.Length);
                int preamble = DetectBom(first.AsSpan(0, head), ref encoding);
                if (encoding != TextFileEncoding.Utf8)
                {
                    // One whole-entity buffer, filled in place: no second preamble copy.
                    var whole = new byte[stream.Length];
                    Array.Copy(first, 0, whole, 0, head);
                    ReadFully(stream, whole, head, whole.Length - head);
                    AddDecodedChars(whole.AsSpan(preamble), encoding, builder);
                    return;
                }
                var buffer = first;
                int length = head;
                int start  = preamble;
                while (true)
                {
                    int end  = length;
                    // End of file is judged by stream position, so the last chunk is sent whole
                    // with nothing held back.
                    bool eof = stream.Position >= stream.Length;
                    // Only the bytes not yet consumed, from start to end, are examined for a split
                    // tail.
                    int hold = eof ? 0 : HoldBack(buffer.AsSpan(start, end - start));
                    int cut  = end - hold;
                    // When the whole chunk was held back, there is nothing to add this round.
                    if (cut > start)
                    {
                        AddUtf8(new ReadOnlyMemory<byte>(buffer, start, cut - start), profile, builder);
                    }
                    if (eof) return;
                    // A fresh array each round means slices already passed to AddUtf8 are never
                    // overwritten. The held bytes are moved to its front, ahead of the next 1 MiB.
                    var next = new byte[ChunkBytes + hold];
                    if (hold > 0) Array.Copy(buffer, cut, next, 0, hold);
                    // Near the end of the file, got may be less than ChunkBytes, and length
                    // shrinks with it.
                    int got  = ReadFully(stream, next, hold, ChunkBytes);
                    buffer   = next;
                    length   = hold + got;
                    start    = 0;
                }
            }
        }

        /// <summary>Bytes that would split a trailing UTF-8 sequence or a CRLF pair.</summary>
        static int HoldBack(ReadOnlySpan<byte> chunk)
        {
            if (chunk.IsEmpty) return 0;
            int count   = 0;
            int index   = chunk.Length - 1;
            // Steps back over up to four trailing continuation bytes (10xxxxxx).
            while (index >= 0 && count < 4 && (chunk[index] & 0xC0) == 0x80)
            {
                index--; count++;
            }
            if (index >= 0)
            {
                byte lead = chunk[index];
                // Sequence length from the lead byte: F0+ is 4, E0+ is 3, C0+ is 2, else 1.
                // Example: a tail E2 82 gives count 1 and expected 3, and 3 > 2, so 2 bytes are
                // held.
                int expected = lead >= 0xF0 ? 4 : lead >= 0xE0 ? 3 : lead >= 0xC0 ? 2 : 1;
                if (expected > count + 1)
                {
                    // The sequence is still open: hold its lead byte together with its continuations.
                    count++;
                }
                else
                {
                    // Used whole.
                    count = 0;
                }
            }
            // A lone CR at the end is held so that a CR and the LF in the next chunk stay
            // together.
            if (count == 0 && chunk[chunk.Length - 1] == (byte)'\r') count = 1;
            return count;
        }

        static int ReadFully(Stream stream, byte[] buffer, int offset, int count)
        {
            int total = 0;
            while (total < count)
            {
                // Stream.Read may return fewer bytes than asked, so reading repeats until count is
                // reached or the stream returns 0.
                int read = stream.Read(buffer, offset + total, count - total);
                if (read <= 0) break;
                total += read;
            }
            // May be less than count when the stream ends first.
            return total;
        }

        static void AddUtf8(ReadOnlyMemory<byte> memory, ScanProfile profile, RopeBuilder builder)
        {
            var span = memory.Span;
            // Sized for the largest count of slices this loop can make, one per 2048 bytes plus
            // one. Example: 10,000 bytes gives room for 5.
            var slices  = new ReadOnlyMemory<byte>[span.Length / 2048 + 1];
            int count   = 0;
            int offset  = 0;
            while (offset < span.Length)
            {
                int left = span.Length - offset;
                // A remainder of 4096 bytes or less becomes the last slice; longer runs are cut
                // where ChooseUtf8Cut decides.
                int take = left <= 4096
                    ? left
                    : RopeBuilder.ChooseUtf8Cut(span.Slice(offset), 4096);
                slices[count++] = memory.Slice(offset, take);
                offset += take;
            }
            var results = new TextScanResult[count];
            // Eight or more slices are scanned on the worker pool. Each result goes to its own
            // index, so order does not depend on scheduling.
            if (count >= 8 && WorkerPool.IsParallelSupported)
            {
                WorkerPool.EnsureInitialized();
                WorkerPool.Execute(count, i =>
                {
                    results[i] = TextScan.Summarize(slices[i].Span, profile);
                });
            }
            else
            {
                for (int i = 0; i < count; i++) results[i] = TextScan.Summarize(slices[i].Span, profile);
            }
            // Blocks are added one by one in slice order, so the text keeps its byte order.
            for (int i = 0; i < count; i++)
            {
                builder.Add(TextBlock.FromUtf8(slices[i], results[i]));
            }
        }

        static void AddDecodedChars(ReadOnlySpan<byte> bytes, TextFileEncoding encoding, RopeBuilder builder)
        {
            Encoding decoding;
            switch (encoding)
            {
                case TextFileEncoding.Utf16LittleEndian:
                    // With invalid-byte exceptions turned off, bad input decodes to replacement
                    // characters.
                    decoding = new UnicodeEncoding(bigEndian: false, byteOrderMark: false,
                                                   throwOnInvalidBytes: false);
                    break;
                case TextFileEncoding.Utf16BigEndian:
                    decoding = new UnicodeEncoding(bigEndian: true, byteOrderMark: false,
                                                   throwOnInvalidBytes: false);
                    break;
                case TextFileEncoding.Utf32LittleEndian:
                    decoding = new UTF32Encoding(bigEndian: false, byteOrderMark: false,
                                                 throwOnInvalidCharacters: false);
                    break;
                case TextFileEncoding.Utf32BigEndian:
                    decoding = new UTF32Encoding(bigEndian: true, byteOrderMark: false,
                                                 throwOnInvalidCharacters: false);
                    break;
                // Auto never gets here, since DetectBom always replaces it, and callers route
                // UTF-8 away before calling.
                default:
                    throw new ArgumentOutOfRangeException(nameof(encoding));
            }
            // GetMaxCharCount is an upper bound; only the count actually decoded is passed on.
            var chars = new char[decoding.GetMaxCharCount(bytes.Length)];
            int count = decoding.GetChars(bytes, chars);
            builder.AddChars(chars.AsSpan(0, count));
        }

        /// <returns>The preamble length. UTF-32 before UTF-16LE because FF FE 00 00 contains both.</returns>
        static int DetectBom(ReadOnlySpan<byte> head, ref TextFileEncoding encoding)
        {
            // When the caller names the layout, a matching BOM is consumed anyway: the marker is
            // never content. A mismatched one is preserved as the text it claims to be.
            if (head.Length >= 4 && head[0] == 0xFF && head[1] == 0xFE && head[2] == 0 && head[3] == 0)
            {
                if (encoding == TextFileEncoding.Auto) encoding = TextFileEncoding.Utf32LittleEndian;
                // This mark is checked before FF FE, so FF FE 00 00 with Auto becomes UTF-32LE
                // with a 4-byte preamble rather than UTF-16LE.
                return encoding == TextFileEncoding.Utf32LittleEndian ? 4 : 0;
            }
            if (head.Length >= 4 && head[0] == 0 && head[1] == 0 && head[2] == 0xFE && head[3] == 0xFF)
            {
                if (encoding == TextFileEncoding.Auto) encoding = TextFileEncoding.Utf32BigEndian;
                return encoding == TextFileEncoding.Utf32BigEndian ? 4 : 0;
            }
            if (head.Length >= 3 && head[0] == 0xEF && head[1] == 0xBB && head[2] == 0xBF)
            {
                if (encoding == TextFileEncoding.Auto) encoding = TextFileEncoding.Utf8;
                return encoding == TextFileEncoding.Utf8 ? 3 : 0;
            }
            if (head.Length >= 2 && head[0] == 0xFF && head[1] == 0xFE)
            {
                if (encoding == TextFileEncoding.Auto) encoding = TextFileEncoding.Utf16LittleEndian;
                return encoding == TextFileEncoding.Utf16LittleEndian ? 2 : 0;
            }
            if (head.Length >= 2 && head[0] == 0xFE && head[1] == 0xFF)
            {
                if (encoding == TextFileEncoding.Auto) encoding = TextFileEncoding.Utf16BigEndian;
                return encoding == TextFileEncoding.Utf16BigEndian ? 2 : 0;
            }
            // With no mark and Auto, the bytes are treated as UTF-8 with nothing to skip.
            if (encoding == TextFileEncoding.Auto) encoding = TextFileEncoding.Utf8;
            return 0;
        }

        /// <summary>
        /// Read-only view of a whole file. The view reads straight through the section; its
        /// handle is released when the manager is disposed.
        /// </summary>
        sealed class MappedFileMemory : MemoryManager<byte>
        {
            /// <summary>
            /// Both fields are nulled on dispose; the null accessor then makes a second Dispose
            /// return early.
            /// </summary>
            MemoryMappedFile file;
            MemoryMappedViewAccessor accessor;

            unsafe byte* pointer;
            readonly int length;

            public unsafe MappedFileMemory(string path, int length)
            {
                this.length = length;
                // A null map name and a capacity of 0 map the file at its current size, read-only.
                file = MemoryMappedFile.CreateFromFile(path,
                                                       FileMode.Open,
                                                       null,
                                                       0,
                                                       MemoryMappedFileAccess.Read);
                accessor = file.CreateViewAccessor(0, length, MemoryMappedFileAccess.Read);
                byte* basePointer = null;
                // AcquirePointer adds a reference on the view handle; the ReleasePointer in
                // Dispose balances it.
                accessor.SafeMemoryMappedViewHandle.AcquirePointer(ref basePointer);
                // PointerOffset is added because the view's base pointer can sit before the first
                // requested byte.
                pointer = basePointer + accessor.PointerOffset;
            }

            public override unsafe Span<byte> GetSpan()
            {
                return new Span<byte>(pointer, length);
            }

            public override unsafe MemoryHandle Pin(int elementIndex = 0)
            {
                // Mapped memory does not move, so the handle carries a raw pointer and no pinning
                // state, and Unpin has nothing to undo.
                return new MemoryHandle(pointer + elementIndex, default, null);
            }

            public override void Unpin() { }

            protected override unsafe void Dispose(bool disposing)
            {
                if (accessor == null) return;
                // The pointer is released before the accessor and file that back it are disposed.
                accessor.SafeMemoryMappedViewHandle.ReleasePointer();
                accessor.Dispose();
                file.Dispose();
                accessor = null;
                file = null;
                pointer = null;
            }
        }
    }
}

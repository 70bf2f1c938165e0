/*
 * Keeps an editable text as an ordered array of TextBlock chunks and answers position queries
 * through prefix-sum trees over per-block counts of chars, codepoints and separators, plus height
 * and line-width trees for layout. Every edit funnels into Replace, which copies a shared block
 * before changing it, merges or splits blocks to respect the size limit and moves one char across
 * a seam so no surrogate pair or CR LF straddles two blocks. Replace then rebuilds every tree or
 * updates one entry, bumps the version and raises BlockEdited with the dirty block range. A
 * per-block layout state byte says whether height and widths are estimated or measured, and the
 * block array, layout states and trees share one block numbering. BlockLease pins a run of blocks
 * by adding references so a reader can copy their text later, and RopeBuilder chops input into
 * blocks, preferring cuts just after a line separator.
 */
using System;
using System.Buffers;
using System.Runtime.CompilerServices;

namespace BelraLix
{
    /// <summary>
    /// Versioned text body split into reference-counted blocks of at most 8192
    /// UTF-16 chars.  Fenwick indexes map char, codepoint, paragraph and layout
    /// positions to blocks; shared blocks are copied before they are edited.
    /// </summary>
    public sealed class Rope : ITextDocument, IDisposable
    {
        /// <summary>
        /// Raised after each content or profile change with the first dirty block, the number of
        /// old blocks it covers and the net change in block count, so a listener can splice its own
        /// per-block data.
        /// </summary>
        internal event Action<int, int, int> BlockEdited;

        /// <summary>
        /// Only the first blockCount entries are live; the rest is spare capacity grown by
        /// EnsureBlockCapacity.
        /// </summary>
        private TextBlock[] blocks = new TextBlock[8];
        /// <summary>
        /// Kept at one or more while the rope is in use: an empty rope still holds one empty block,
        /// so the end-position lookups always have a last block to read.
        /// </summary>
        private int blockCount;

        /// <summary>
        /// Per-block char counts; Find maps a char index to its block and Prefix gives a block's
        /// first char.
        /// </summary>
        private readonly Fenwick<int, IntFenwickMath> chars = new Fenwick<int, IntFenwickMath>();
        private readonly Fenwick<int, IntFenwickMath> codepoints = new Fenwick<int, IntFenwickMath>();
        /// <summary>
        /// Per-block separator counts; ParagraphCount is their total plus one.
        /// </summary>
        private readonly Fenwick<int, IntFenwickMath> separators = new Fenwick<int, IntFenwickMath>();
        /// <summary>
        /// Per-block heights, estimated or measured; BlockTop and BlockAtY read their prefix sums.
        /// </summary>
        private readonly Fenwick<double, DoubleFenwickMath> heights = new Fenwick<double, DoubleFenwickMath>();
        /// <summary>
        /// Per-block line width summaries, read for per-block width, paragraph-relative line start
        /// and the widest line.
        /// </summary>
        private readonly LineWidthIndex widths = new LineWidthIndex();
        /// <summary>
        /// One byte per block: Estimated takes height and widths from the estimate, Exact and
        /// Partial come from SetBlockMeasured, and Edited keeps measured widths after an edit that
        /// left the block's line shape intact while its height is re-estimated.
        /// </summary>
        private byte[] layoutState = new byte[8];
        private const byte Estimated = 0, Exact = 1, Partial = 2, Edited = 3;
        /// <summary>
        /// Number of blocks in the Exact state, adjusted whenever a block enters or leaves it.
        /// </summary>
        private int exactCount;
        /// <summary>
        /// Incremented by every content or profile change; a lease copies it so its holder can
        /// compare.
        /// </summary>
        private int version;
        /// <summary>
        /// Passed to every block operation that creates, edits or resummarizes a block.
        /// </summary>
        private ScanProfile profile;
        /// <summary>
        /// An infinite codepointsPerLine turns off wrapping in EstimateHeight and width capping in
        /// EstimateWidth.
        /// </summary>
        private LayoutEstimate estimate = new LayoutEstimate { lineHeight = 16, codepointsPerLine = float.PositiveInfinity, codepointWidth = 8 };
        /// <summary>
        /// Shared by ParagraphStartChar, ContentEquals, SetText and SplitOversized, so its contents
        /// are only meaningful until the next of these calls.
        /// </summary>
        private char[] scratch;

        public Rope(ScanProfile profile = null)
        {
            // The rope starts with a single empty block and freshly built indexes, so every lookup
            // has a block to land on.
            this.profile = profile ?? new ScanProfile();
            blocks[0] = TextBlock.Empty(this.profile);
            blockCount = 1;
            RebuildIndexes(false);
        }

        public static Rope FromChars(ReadOnlySpan<char> text, ScanProfile profile = null)
        {
            var rope = new Rope(profile);
            // Empty input keeps the constructor's empty block; otherwise the builder cuts the text
            // into blocks and the rope takes them all at once.
            if (text.IsEmpty) return rope;

            var builder = new RopeBuilder(rope.profile);
            builder.AddChars(text);
            rope.AdoptBlocks(builder);
            return rope;
        }

        internal void AdoptBlocks(RopeBuilder builder)
        {
            // Captured before the swap so BlockEdited can report how many blocks were replaced.
            int oldBlocks = blockCount;
            for (int i = 0; i < blockCount; i++) blocks[i].Release();
            SourceHandle?.Dispose();
            // The builder's handle moves to the rope and the builder's copy is cleared, leaving
            // the rope as the one that disposes it.
            SourceHandle = builder.SourceHandle;
            builder.SourceHandle = null;
            // The builder hands over its own array and starts a fresh one, so the rope and builder
            // never share it.
            blocks = builder.TakeBlocks(out blockCount);
            // A builder with no blocks would leave the rope with none, so one empty block is put
            // back.
            if (blockCount == 0)
            {
                EnsureBlockCapacity(1);
                blocks[0] = TextBlock.Empty(profile);
                blockCount = 1;
            }
            // false discards all layout states, so every adopted block starts Estimated.
            RebuildIndexes(false);
            version++;
            BlockEdited?.Invoke(0, oldBlocks, blockCount - oldBlocks);
        }

        public ScanProfile Profile
        {
            get => profile;
            set
            {
                if (value == null) throw new ArgumentNullException(nameof(value));
                // Assigning the current instance again is a no-op and skips resummarizing every
                // block.
                if (ReferenceEquals(profile, value)) return;
                profile = value;
                for (int i = 0; i < blockCount; i++)
                {
                    // Each block is unshared first because Resummarize rewrites the block's
                    // summary in place.
                    Unshare(i);
                    blocks[i].Resummarize(profile);
                }
                // true keeps measured states: Exact and Partial blocks are untouched, Edited ones
                // get a new height estimate, Estimated ones get both estimates.
                RebuildIndexes(true);
                version++;
                // Reports every block as dirty with no change in block count.
                BlockEdited?.Invoke(0, blockCount, 0);
            }
        }

        /// <summary>
        /// Disposed when AdoptBlocks replaces it and on Dispose.
        /// </summary>
        internal IDisposable SourceHandle { get; set; }

        public void Dispose()
        {
            // Releases the rope's reference on each live block and leaves the rope with zero
            // blocks.
            for (int i = 0; i < blockCount; i++) blocks[i]?.Release();
            Array.Clear(blocks, 0, blockCount);
            blockCount = 0;
            SourceHandle?.Dispose();
            SourceHandle = null;
        }

        public int CodepointCount => codepoints.Total;
        public int CharCount => chars.Total;
        public int Version => version;
        /// <summary>
        /// A text with n separators has n + 1 paragraphs, so an empty rope reports one.
        /// </summary>
        public int ParagraphCount => separators.Total + 1;
        public int BlockCount => blockCount;
        public bool IsEmpty => chars.Total == 0;

        public int BlockAtChar(int charIndex, out int offsetInBlock)
        {
            // The unsigned compare rejects negative indexes in the same test as indexes past the
            // end.
            if ((uint)charIndex > (uint)chars.Total) throw new ArgumentOutOfRangeException(nameof(charIndex));
            // The end position is answered directly as the end of the last block; e.g. blocks of 5
            // and 3 chars give block 1, offset 3 for index 8. Other indexes are found in the tree
            // and the block's prefix is subtracted to get the offset.
            if (charIndex == chars.Total)
            {
                int last = blockCount - 1;
                offsetInBlock = blocks[last].CharCount;
                return last;
            }
            int block = chars.Find(charIndex);
            offsetInBlock = charIndex - chars.Prefix(block);
            return block;
        }

        public int BlockAtCodepoint(int cpIndex, out int offsetInBlock)
        {
            // Same end-of-text handling as BlockAtChar, but over codepoint counts.
            if ((uint)cpIndex > (uint)codepoints.Total) throw new ArgumentOutOfRangeException(nameof(cpIndex));
            if (cpIndex == codepoints.Total)
            {
                int last = blockCount - 1;
                offsetInBlock = blocks[last].CodepointCount;
                return last;
            }
            int block = codepoints.Find(cpIndex);
            offsetInBlock = cpIndex - codepoints.Prefix(block);
            return block;
        }

        public int BlockCharStart(int block) => chars.Prefix(block);
        public int BlockCodepointStart(int block) => codepoints.Prefix(block);
        public int BlockCharCount(int block) => blocks[block].CharCount;
        public int BlockCodepointCount(int block) => blocks[block].CodepointCount;
        public int BlockSeparatorCount(int block) => blocks[block].SeparatorCount;
        public TextBlockFlags BlockFlags(int block) => (TextBlockFlags)blocks[block].Flags;

        /// <summary>
        /// The first block always starts a paragraph and the last always ends one; elsewhere a
        /// block boundary is a paragraph boundary exactly when the left block ends with a
        /// separator.
        /// </summary>
        public bool BlockStartsParagraph(int block) => block == 0 || blocks[block - 1].EndsWithSeparator;
        public bool BlockEndsParagraph(int block) => block == blockCount - 1 || blocks[block].EndsWithSeparator;

        public int ParagraphStartChar(int paragraph)
        {
            // Paragraph p starts right after separator rank p - 1; the tree finds the block
            // holding that rank, and subtracting earlier blocks' separators gives its rank inside
            // the block. E.g. paragraph 3 needs rank 2; with blocks holding 1 and 4 separators
            // that is block 1, local rank 1.
            if ((uint)paragraph >= (uint)ParagraphCount) throw new ArgumentOutOfRangeException(nameof(paragraph));
            if (paragraph == 0) return 0;
            int sepRank = paragraph - 1;
            int block = separators.Find(sepRank);
            int before = separators.Prefix(block);
            // The block's text is read through the shared scratch buffer.
            var text = blocks[block].Chars(Scratch());
            // Find the local start after this separator.
            return chars.Prefix(block) + TextBlock.CharIndexAfterSeparator(text, sepRank - before);
        }

        public int CharToCodepointIndex(int charIndex)
        {
            // Locates the block with the char tree, then adds the block's codepoint prefix to the
            // block-local conversion; CodepointToCharIndex mirrors this with the trees swapped.
            int block = BlockAtChar(charIndex, out int offset);
            return codepoints.Prefix(block) + blocks[block].CharToCodepointIndex(offset);
        }

        public int CodepointToCharIndex(int cpIndex)
        {
            int block = BlockAtCodepoint(cpIndex, out int offset);
            return chars.Prefix(block) + blocks[block].CodepointToCharIndex(offset);
        }

        public char this[int charIndex]
        {
            get
            {
                // Unlike BlockAtChar, the end position is rejected because there is no char there.
                if ((uint)charIndex >= (uint)chars.Total) throw new ArgumentOutOfRangeException(nameof(charIndex));
                int block = BlockAtChar(charIndex, out int offset);
                return blocks[block].CharAt(offset);
            }
        }

        public int CopyChars(int start, int count, Span<char> destination)
        {
            // An out-of-range start throws, while count is clamped to the chars left after start
            // and then to the destination length; e.g. start 10, count 20 in a 25-char rope copies
            // 15.
            if ((uint)start > (uint)chars.Total) throw new ArgumentOutOfRangeException(nameof(start));
            if (count < 0) throw new ArgumentOutOfRangeException(nameof(count));
            if (start + count > chars.Total) count = chars.Total - start;
            if (count > destination.Length) count = destination.Length;
            if (count == 0) return 0;

            int block = BlockAtChar(start, out int offset);
            int copied = 0;
            // The first block is read from the found offset and every later one from offset 0; the
            // return value is the number of chars actually copied.
            while (copied < count && block < blockCount)
            {
                int n = blocks[block].CopyChars(offset, count - copied, destination.Slice(copied));
                copied += n;
                offset = 0;
                block++;
            }
            return copied;
        }

        public int CopyCodepointRange(int startCodepoint, int codepointCount, Span<char> destination)
        {
            // The end bound is clamped to the codepoint total but the start is not, so an
            // out-of-range start throws from the conversion.
            if (codepointCount <= 0) return 0;
            int start = CodepointToCharIndex(startCodepoint);
            int end = CodepointToCharIndex(Math.Min(startCodepoint + codepointCount, codepoints.Total));
            return CopyChars(start, end - start, destination);
        }

        public string GetCodepointRange(int codepointIndex, int codepointCount)
        {
            if (codepointCount <= 0) return string.Empty;
            int start = CodepointToCharIndex(codepointIndex);
            int end = CodepointToCharIndex(Math.Min(codepointIndex + codepointCount, codepoints.Total));
            int len = end - start;
            // string.Create fills the new string straight from the blocks; the tuple carries the
            // rope and range into the static lambda, which captures nothing.
            return len == 0 ? string.Empty : string.Create(len, (this, start, len), static (span, state) => state.Item1.CopyChars(state.Item2, state.Item3, span));
        }

        public int SnapToPairBoundary(int charPosition)
        {
            // Positions outside the text are clamped to 0 or the length; a position between the
            // halves of a surrogate pair moves back to the pair's start.
            if (charPosition <= 0) return 0;
            int total = chars.Total;
            if (charPosition >= total) return total;
            return SplitsPairAt(charPosition) ? charPosition - 1 : charPosition;
        }

        public int CountCodepoints(int charStart, int charCount)
        {
            if (charCount <= 0) return 0;
            // Both char positions must lie within the text, since each conversion throws
            // otherwise.
            return CharToCodepointIndex(charStart + charCount) - CharToCodepointIndex(charStart);
        }

        public int GetCodepointAt(int codepointIndex)
        {
            // An out-of-range index returns 0 instead of throwing.
            if ((uint)codepointIndex >= (uint)codepoints.Total) return 0;
            int block = BlockAtCodepoint(codepointIndex, out int offset);
            return blocks[block].CodepointAt(offset);
        }

        /// <summary>
        /// The length check comes first, so the chunked compare only runs when the sizes match.
        /// </summary>
        public bool ContentEquals(ReadOnlySpan<char> other) => other.Length == chars.Total && ContentEquals(0, other);

        internal bool ContentEquals(int start, ReadOnlySpan<char> other)
        {
            // Rejects a negative start and any span that would run past the end.
            if (start < 0 || other.Length > chars.Total - start) return false;
            var chunk = Scratch();
            int compared = 0;
            // Compares in scratch-sized chunks copied out of the rope; a copy that returns zero
            // counts as a mismatch, so the loop cannot spin.
            while (compared < other.Length)
            {
                int c = CopyChars(start + compared, Math.Min(chunk.Length, other.Length - compared), chunk);
                if (c == 0 || !chunk.Slice(0, c).SequenceEqual(other.Slice(compared, c))) return false;
                compared += c;
            }
            return true;
        }

        public override string ToString()
        {
            int n = chars.Total;
            // string.Create allocates the result once and the rope copies straight into it.
            return n == 0 ? string.Empty : string.Create(n, this, static (span, self) => self.CopyChars(0, span.Length, span));
        }

        /// <summary>
        /// Insert and Delete are thin forms of Replace, so validation, block upkeep and
        /// notification all happen in one place.
        /// </summary>
        public EditShape Insert(int charIndex, ReadOnlySpan<char> text) => Replace(charIndex, 0, text);
        public EditShape Delete(int charIndex, int charCount) => Replace(charIndex, charCount, ReadOnlySpan<char>.Empty);

        public EditShape InsertAtCodepoint(int cpIndex, ReadOnlySpan<char> text) => Replace(CodepointToCharIndex(cpIndex), 0, text);

        public EditShape DeleteAtCodepoint(int cpIndex, int cpCount)
        {
            // cpIndex + cpCount must not exceed the codepoint total, or the end conversion throws.
            int start = CodepointToCharIndex(cpIndex);
            int end = CodepointToCharIndex(cpIndex + cpCount);
            return Replace(start, end - start, ReadOnlySpan<char>.Empty);
        }

        public EditShape SetText(ReadOnlySpan<char> text)
        {
            // Turns a whole-text replacement into one minimal edit by stripping the longest common
            // prefix and then the longest common suffix of what remains. E.g. old "abcXdef" and
            // new "abcYYdef" give prefix 3 and suffix 3, so Replace(3, 1, "YY").
            int old = chars.Total;
            int limit = Math.Min(old, text.Length);
            int prefix = 0;
            var scratch = Scratch();
            // Copies the old text in scratch-sized chunks; the first chunk that is not wholly
            // equal ends the scan.
            while (prefix < limit)
            {
                int count = CopyChars(prefix, Math.Min(scratch.Length, limit - prefix), scratch);
                int i = 0;
                while (i < count && scratch[i] == text[prefix + i]) i++;
                prefix += i;
                if (i < count) break;
            }
            // Neither the common prefix nor the common suffix may end inside
            // a surrogate pair; shrink it by one char when it would.
            if (prefix > 0 && char.IsHighSurrogate(text[prefix - 1])) prefix--;

            int suffix = 0;
            // The suffix is capped at what both texts have left after the prefix, so the two never
            // overlap.
            int maxSuffix = old - prefix;
            int tailLimit = text.Length - prefix;
            if (maxSuffix < tailLimit) tailLimit = maxSuffix;
            while (suffix < tailLimit)
            {
                // Each pass copies the chunk that ends just before the part already matched and
                // compares it backwards against the end of the new text.
                int count = CopyChars(old - suffix - Math.Min(scratch.Length, tailLimit - suffix), Math.Min(scratch.Length, tailLimit - suffix), scratch);
                int i = 0;
                while (i < count && scratch[count - 1 - i] == text[text.Length - 1 - suffix - i]) i++;
                suffix += i;
                if (i < count) break;
            }
            if (suffix > 0 && char.IsLowSurrogate(text[text.Length - suffix])) suffix--;
            return Replace(prefix, old - prefix - suffix, text.Slice(prefix, text.Length - prefix - suffix));
        }

        public void Clear()
        {
            // An empty rope returns early with no version bump or event; otherwise one Replace
            // removes everything.
            if (chars.Total == 0) return;
            Replace(0, chars.Total, ReadOnlySpan<char>.Empty);
        }

        public EditShape Replace(int start, int removeCount, ReadOnlySpan<char> text)
        {
            // Removes removeCount chars at start and inserts text there, reporting the edit in
            // codepoints as start, removed count and inserted count.
            int total = chars.Total;
            if ((uint)start > (uint)total) throw new ArgumentOutOfRangeException(nameof(start));
            if (removeCount < 0 || start + removeCount > total) throw new ArgumentOutOfRangeException(nameof(removeCount));
            // An empty edit changes nothing and raises no event, but still reports its codepoint
            // position.
            if (removeCount == 0 && text.IsEmpty) return new EditShape(CharToCodepointIndex(start), 0, 0);
            // Both edit ends must sit on codepoint boundaries, or the edit would leave a lone
            // surrogate.
            if (SplitsPairAt(start) || SplitsPairAt(start + removeCount)) throw new ArgumentException("Edit boundary splits a surrogate pair.", nameof(start));

            int startCp = CharToCodepointIndex(start);
            // Removed codepoints are measured before any block changes, while the indexes still
            // describe the old text.
            int oldCp = removeCount == 0 ? 0 : CharToCodepointIndex(start + removeCount) - startCp;
            int insertedCp = 0;

            int startBlock = BlockAtChar(start, out int startOffset);
            int endBlock = removeCount == 0 ? startBlock : BlockAtChar(start + removeCount, out _);
            int endOffset = start + removeCount - chars.Prefix(endBlock);
            if (removeCount == 0) endOffset = startOffset;
            // A removal ending exactly at a block boundary finds the next block at offset 0; it is
            // moved to the end of the previous block so the following block stays untouched.
            if (endOffset == 0 && endBlock > startBlock && removeCount > 0)
            {
                endBlock--;
                endOffset = blocks[endBlock].CharCount;
            }

            // The dirty range starts one block early because seam repair can move a char into the
            // block before the edit, and it counts the affected blocks in the old numbering.
            int dirtyFirst = Math.Max(startBlock - 1, 0);
            int initialBlocks = blockCount;
            int initialDirtyCount = endBlock + 1 - dirtyFirst;
            bool structural = false;

            if (endBlock > startBlock)
            {
                // The end blocks' width summaries are joined before the edit; if either block was
                // anything but Estimated, the merged block keeps that joined shape and is marked
                // Edited instead of falling back to an estimate.
                var oldFragment = widths.Summary(startBlock);
                var last = widths.Summary(endBlock);
                var oldFragmentSummary = LineWidthSummary.Join(in oldFragment, in last);
                bool oldExact = layoutState[startBlock] != 0 || layoutState[endBlock] != 0;
                Unshare(startBlock);
                Unshare(endBlock);
                // Trims the first block to before the start and the last block to after the end,
                // then appends the remainder of the last onto the first.
                blocks[startBlock].Delete(startOffset, blocks[startBlock].CharCount - startOffset, profile);
                blocks[endBlock].Delete(0, endOffset, profile);
                blocks[startBlock].Append(blocks[endBlock], profile);
                // The emptied end block and every block in between are released and removed,
                // leaving one merged block.
                for (int i = startBlock + 1; i <= endBlock; i++) blocks[i].Release();
                RemoveBlocks(startBlock + 1, endBlock - startBlock);
                if (oldExact)
                {
                    widths.SetRaw(startBlock, oldFragmentSummary);
                    layoutState[startBlock] = Edited;
                }
                structural = true;
            }
            else if (removeCount > 0)
            {
                // A removal inside one block is done in place after unsharing it.
                Unshare(startBlock);
                blocks[startBlock].Delete(startOffset, removeCount, profile);
            }

            if (!text.IsEmpty)
            {
                // Text longer than a block's limit becomes new blocks: the start block is split at
                // the insertion point, the builder's blocks go after it, and the split-off tail
                // follows them unless it is empty.
                if (text.Length > TextBlock.MaxChars)
                {
                    Unshare(startBlock);
                    TextBlock tail = blocks[startBlock].SplitOff(startOffset, profile);
                    var builder = new RopeBuilder(profile);
                    builder.AddChars(text);
                    TextBlock[] insert = builder.TakeBlocks(out int insertCount);
                    // Inserted codepoints are summed from the new blocks rather than by rescanning
                    // the text.
                    for (int i = 0; i < insertCount; i++) insertedCp += insert[i].CodepointCount;
                    InsertBlocks(startBlock + 1, insert, insertCount);
                    if (tail.IsEmpty) tail.Release();
                    else InsertBlocks(startBlock + 1 + insertCount, new[] { tail }, 1);
                    // Repairs the seam between the last inserted block and the tail, where a CR LF
                    // or surrogate pair may now be split.
                    FixSeam(startBlock + insertCount);
                    structural = true;
                }
                else
                {
                    // Short text goes into the start block in place; the block may now be over its
                    // limit, which the next step handles.
                    insertedCp = UnicodeData.CountCodepoints(text);
                    Unshare(startBlock);
                    blocks[startBlock].Insert(startOffset, text, profile);
                }
            }

            // A merge or insert can leave the start block oversized, and SplitOversized may turn
            // it into several blocks.
            if (blocks[startBlock].CharCount > TextBlock.MaxChars)
            {
                SplitOversized(startBlock);
                structural = true;
            }
            // An emptied block is dropped unless it is the only one; startBlock is clamped when
            // the dropped block was the last.
            if (blocks[startBlock].IsEmpty && blockCount > 1)
            {
                blocks[startBlock].Release();
                RemoveBlocks(startBlock, 1);
                structural = true;
                if (startBlock >= blockCount) startBlock = blockCount - 1;
            }

            // Seams on both sides of the edited block and after its successor are repaired; each
            // repair that moves a char forces a full rebuild.
            structural |= FixSeam(startBlock - 1);
            structural |= FixSeam(startBlock);
            if (startBlock + 1 < blockCount) structural |= FixSeam(startBlock + 1);

            // The fragment may have gained/lost line starts even when its
            // global text shape is otherwise unchanged.
            ResetBlockLayout(startBlock);
            // The next block is reset too, because its line count depends on whether this block
            // ends with a separator.
            ResetBlockLayout(startBlock + 1);

            // A change in block count or a moved char shifts later prefixes, so every tree is
            // rebuilt; otherwise only this block and its successor's height need point updates.
            if (structural) RebuildIndexes(true);
            else UpdateBlockIndexes(startBlock);
            version++;
            BlockEdited?.Invoke(dirtyFirst, initialDirtyCount, blockCount - initialBlocks);
            return new EditShape(startCp, oldCp, insertedCp);
        }

        /// <summary>
        /// True when the position lies between a high surrogate and the low surrogate that follows
        /// it; the two ends of the text never split a pair.
        /// </summary>
        private bool SplitsPairAt(int charIndex) => charIndex > 0 && charIndex < chars.Total && char.IsHighSurrogate(this[charIndex - 1]) && char.IsLowSurrogate(this[charIndex]);

        private void Unshare(int index)
        {
            var block = blocks[index];
            // A block that is not shared is edited in place.
            if (!block.IsShared) return;
            // The shared block is replaced by a writable clone, and the rope's reference on the
            // shared original is released.
            var clone = block.CloneForWrite();
            block.Release();
            blocks[index] = clone;
        }

        /// <summary>
        /// Stops a surrogate pair or CR LF from straddling two blocks by moving the right block's
        /// first char onto the end of the left one. E.g. a left block ending in '\r' and a right
        /// block "\nabc" become a left block ending "\r\n" and a right block "abc". Returns whether
        /// a char moved.
        /// </summary>
        private bool FixSeam(int left)
        {
            if (left < 0 || left + 1 >= blockCount) return false;
            var a = blocks[left];
            var b = blocks[left + 1];
            bool surrogateSeam = a.LastCodepoint is >= 0xD800 and <= 0xDBFF && b.FirstCodepoint is >= 0xDC00 and <= 0xDFFF;
            bool newlineSeam = a.LastCodepoint == '\r' && b.FirstCodepoint == '\n';
            if (!surrogateSeam && !newlineSeam) return false;

            Unshare(left);
            Unshare(left + 1);
            // Reread after unsharing, since the array may now hold clones.
            a = blocks[left];
            b = blocks[left + 1];
            Span<char> first = stackalloc char[1];
            b.CopyChars(0, 1, first);
            b.Delete(0, 1, profile);
            a.Insert(a.CharCount, first, profile);
            ResetBlockLayout(left);
            ResetBlockLayout(left + 1);
            // The right block may have held only the moved char.
            if (b.IsEmpty && blockCount > 1)
            {
                b.Release();
                RemoveBlocks(left + 1, 1);
            }
            return true;
        }

        private void SplitOversized(int index)
        {
            // Cuts near the target size, preferring a point just after a separator, and falls back
            // to the middle when the chosen cut is not strictly inside the block. The tail goes in
            // after the block and is split again while still over the limit.
            var source = blocks[index];
            int cut = RopeBuilder.ChooseCut(source, TextBlock.TargetChars, Scratch());
            if (cut <= 0 || cut >= source.CharCount) cut = source.CharCount / 2;
            TextBlock tail = source.SplitOff(cut, profile);
            InsertBlocks(index + 1, new[] { tail }, 1);
            if (tail.CharCount > TextBlock.MaxChars) SplitOversized(index + 1);
        }

        private void EnsureBlockCapacity(int required)
        {
            if (blocks.Length >= required) return;
            // Grows at least to the requested size and at least doubles, so repeated inserts stay
            // amortized.
            Array.Resize(ref blocks, Math.Max(required, blocks.Length * 2));
        }

        private void InsertBlocks(int index, TextBlock[] source, int count)
        {
            // Opens a gap in the block array and layoutState and inserts raw slots into the height
            // and width trees; new blocks start Estimated because cleared bytes equal Estimated.
            // The char, codepoint and separator trees are left as they are, so RebuildIndexes must
            // run before they are read.
            if (count == 0) return;
            EnsureBlockCapacity(blockCount + count);
            Array.Copy(blocks, index, blocks, index + count, blockCount - index);
            Array.Copy(source, 0, blocks, index, count);
            // Layout caches have independent capacity; both use the same raw
            // block numbering while the Fenwick trees are updated in lockstep.
            if (layoutState.Length < blockCount + count)
                Array.Resize(ref layoutState, Math.Max(blockCount + count, layoutState.Length * 2));
            Array.Copy(layoutState, index, layoutState, index + count, blockCount - index);
            Array.Clear(layoutState, index, count);
            heights.InsertRaw(index, count);
            widths.InsertRaw(index, count);
            blockCount += count;
        }

        private void RemoveBlocks(int index, int count)
        {
            // Closes the gap in the same arrays and trees; vacated block slots are cleared, and a
            // RebuildIndexes must follow, as for InsertBlocks.
            if (count == 0) return;
            Array.Copy(blocks, index + count, blocks, index, blockCount - index - count);
            Array.Clear(blocks, blockCount - count, count);
            Array.Copy(layoutState, index + count, layoutState, index, blockCount - index - count);
            heights.RemoveRaw(index, count);
            widths.RemoveRaw(index, count);
            blockCount -= count;
        }

        private void RebuildIndexes(bool keepMeasured)
        {
            // Capacity is ensured first because SetRaw writes one value per block before the
            // Rebuild calls turn them into prefix sums.
            chars.EnsureValueCapacity(blockCount);
            codepoints.EnsureValueCapacity(blockCount);
            separators.EnsureValueCapacity(blockCount);
            heights.EnsureValueCapacity(blockCount);
            widths.EnsureValueCapacity(blockCount);
            if (layoutState.Length < blockCount) Array.Resize(ref layoutState, Math.Max(blockCount, layoutState.Length * 2));

            // exactCount is recounted from the kept states instead of being adjusted.
            exactCount = 0;
            for (int i = 0; i < blockCount; i++)
            {
                var block = blocks[i];
                chars.SetRaw(i, block.CharCount);
                codepoints.SetRaw(i, block.CodepointCount);
                separators.SetRaw(i, block.SeparatorCount);
                // With keepMeasured false every block returns to Estimated; with true Exact and
                // Partial keep their measured values, Edited keeps its widths but gets an
                // estimated height, and Estimated gets both estimates.
                byte old = keepMeasured ? layoutState[i] : Estimated;
                layoutState[i] = old;
                if (old == Exact) exactCount++;
                else if (old == Estimated || old == Edited) heights.SetRaw(i, EstimateHeight(i));
                if (old == Estimated) widths.SetRaw(i, EstimateWidths(block));
            }
            chars.Rebuild(blockCount);
            codepoints.Rebuild(blockCount);
            separators.Rebuild(blockCount);
            heights.Rebuild(blockCount);
            widths.Rebuild(blockCount);
        }

        private void UpdateBlockIndexes(int index)
        {
            // Point updates after an edit that kept the block count: this block's counts are set,
            // and its height and its successor's height are re-estimated.
            var block = blocks[index];
            chars.Set(index, block.CharCount);
            codepoints.Set(index, block.CodepointCount);
            separators.Set(index, block.SeparatorCount);
            heights.Set(index, EstimateHeight(index));
            if (layoutState[index] == Estimated) widths.Set(index, EstimateWidths(block));
            if (index + 1 < blockCount)
            {
                heights.Set(index + 1, EstimateHeight(index + 1));
                if (layoutState[index + 1] == Estimated) widths.Set(index + 1, EstimateWidths(blocks[index + 1]));
            }
        }

        private void ResetBlockLayout(int index)
        {
            // A measured block keeps its widths as Edited only when they still fit the block's
            // line shape; otherwise, or when it was Estimated, it returns to Estimated. Leaving
            // Exact lowers exactCount.
            if (index < 0 || index >= blockCount) return;
            byte old = layoutState[index];
            if (old == Exact) exactCount--;
            layoutState[index] = old != Estimated && FitsLines(index, widths.Summary(index))
                ? Edited : Estimated;
        }

        private bool FitsLines(int block, in LineWidthSummary measured)
        {
            // Parsed as (measured.last == 0) == BlockEndsParagraph: a summary fits when its break
            // flag matches the block and its last line is zero exactly when the block ends a
            // paragraph.
            return measured.hasBreak == BreaksLine(blocks[block])
                && measured.last == 0 == BlockEndsParagraph(block);
        }

        private Span<char> Scratch() => (scratch ?? (scratch = new char[16 * 1024])).AsSpan();

        public void ResetLayout(in LayoutEstimate newEstimate)
        {
            // Discards every measurement, installs the new estimate and re-estimates all blocks.
            estimate = newEstimate;
            exactCount = 0;
            for (int i = 0; i < blockCount; i++)
            {
                layoutState[i] = Estimated;
                heights.SetRaw(i, EstimateHeight(i));
                widths.SetRaw(i, EstimateWidths(blocks[i]));
            }
            heights.Rebuild(blockCount);
            widths.Rebuild(blockCount);
        }

        /// <summary>
        /// Changes the prior used for still-estimated blocks without touching
        /// exact or partially measured blocks.
        /// </summary>
        public void RefineEstimate(in LayoutEstimate newEstimate)
        {
            estimate = newEstimate;
            for (int i = 0; i < blockCount; i++)
            {
                byte state = layoutState[i];
                if (state == Exact || state == Partial) continue;
                // Edited blocks get a fresh height estimate but keep their measured widths.
                heights.Set(i, EstimateHeight(i));
                if (state == Estimated) widths.Set(i, EstimateWidths(blocks[i]));
            }
        }

        public void SetBlockMeasured(int block, float height, float width, bool exact = true)
            => SetBlockMeasured(block, height, BlockWidths(blocks[block], width), exact);

        internal void SetBlockMeasured(int block, float height, LineWidthSummary width, bool exact)
        {
            byte old = layoutState[block];
            // A partial measurement never replaces an exact one; an exact one counts the block
            // into exactCount once.
            if (old == Exact && !exact) return;
            heights.Set(block, height);
            widths.Set(block, width);
            if (exact && old != Exact) exactCount++;
            layoutState[block] = exact ? Exact : Partial;
        }
        public bool IsBlockExact(int block) => layoutState[block] == Exact;
        public int MeasuredBlockCount => exactCount;
        public double TotalHeight => heights.Total;
        /// <summary>
        /// BlockTop is the sum of the heights of all earlier blocks.
        /// </summary>
        public double BlockTop(int block) => heights.Prefix(block);
        public double BlockHeight(int block) => heights[block];
        public double BlockWidth(int block) => widths[block];
        public double BlockLeftInParagraph(int block) => widths.LineStart(block);
        public float ContentWidth => (float)widths.Max;

        public int BlockAtY(double y)
        {
            // A result past the last block is clamped to the last block.
            int block = heights.Find(y);
            return block < blockCount ? block : blockCount - 1;
        }

        private double EstimateHeight(int index)
        {
            // Counts lines that begin in this block: one per separator, one more for an
            // unterminated last line, minus one when it continues the previous block's paragraph.
            // E.g. 2 separators, no trailing one, after a block not ending in one: 2 + 1 - 1 = 2
            // lines. The empty first block counts one line, and the wrapped count is used when
            // larger.
            var block = blocks[index];
            bool starts = index == 0 || blocks[index - 1].EndsWithSeparator;
            int lines = block.SeparatorCount + (block.EndsWithSeparator ? 0 : 1) - (starts ? 0 : 1);
            if (lines < 0) lines = 0;
            if (block.IsEmpty && index == 0) lines = 1;
            if (!float.IsInfinity(estimate.codepointsPerLine) && estimate.codepointsPerLine > 0)
            {
                int wrapped = (int)Math.Ceiling(block.CodepointCount / estimate.codepointsPerLine);
                if (wrapped > lines) lines = wrapped;
            }
            return (double)lines * estimate.lineHeight;
        }

        private double EstimateWidth(TextBlock block)
        {
            // Average codepoints per line segment, capped at codepointsPerLine when finite, times
            // codepointWidth. E.g. 100 codepoints with one separator and no trailing one make 2
            // segments of 50, so 50 * 8 = 400 with the default estimate.
            int segments = block.SeparatorCount + (block.EndsWithSeparator ? 0 : 1);
            if (segments <= 0) segments = 1;
            double lineCodepoints = block.SeparatorCount == 0 ? block.CodepointCount : (double)block.CodepointCount / segments;
            if (!float.IsInfinity(estimate.codepointsPerLine) && lineCodepoints > estimate.codepointsPerLine) lineCodepoints = estimate.codepointsPerLine;
            return lineCodepoints * estimate.codepointWidth;
        }

        private LineWidthSummary EstimateWidths(TextBlock block)
            => BlockWidths(block, EstimateWidth(block));

        private LineWidthSummary BlockWidths(TextBlock block, double width) => new LineWidthSummary
        {
            first = width,
            last = block.EndsWithSeparator ? 0 : width,
            max = width,
            hasBreak = BreaksLine(block)
        };

        private bool BreaksLine(TextBlock block)
            => block.SeparatorCount > 0 || !float.IsInfinity(estimate.codepointsPerLine);

        public BlockLease Lease(int first, int count)
        {
            // Adds a reference to each block in the range and records the range's offsets, totals
            // and the current version; disposing the lease releases those references.
            if ((uint)first >= (uint)blockCount) throw new ArgumentOutOfRangeException(nameof(first));
            if (count <= 0 || first + count > blockCount) throw new ArgumentOutOfRangeException(nameof(count));
            var leased = new TextBlock[count];
            // These locals shadow the chars and codepoints trees, so the trees are reached through
            // this.
            int chars = 0, codepoints = 0;
            for (int i = 0; i < count; i++)
            {
                var block = blocks[first + i];
                block.AddRef();
                leased[i] = block;
                chars += block.CharCount;
                codepoints += block.CodepointCount;
            }
            return new BlockLease(leased, first, this.chars.Prefix(first), this.codepoints.Prefix(first), chars, codepoints, version);
        }
    }

    /// <summary>
    /// Holds references to a run of blocks; the offsets and Version describe the rope at lease
    /// time, and the accessors read the held blocks directly.
    /// </summary>
    public sealed class BlockLease : IDisposable
    {
        private TextBlock[] leased;
        public readonly int FirstBlock, CharOffset, CodepointOffset, CharCount, CodepointCount, Version;
        internal BlockLease(TextBlock[] leased, int firstBlock, int charOffset, int codepointOffset, int charCount, int codepointCount, int version)
        {
            this.leased = leased;
            FirstBlock = firstBlock; CharOffset = charOffset; CodepointOffset = codepointOffset;
            CharCount = charCount; CodepointCount = codepointCount; Version = version;
        }
        public int BlockCount => leased?.Length ?? 0;
        /// <summary>
        /// Turns false once Dispose has released the blocks.
        /// </summary>
        public bool IsValid => leased != null;
        public int BlockCharCount(int i) => leased[i].CharCount;
        public int BlockCodepointCount(int i) => leased[i].CodepointCount;
        public int BlockSeparatorCount(int i) => leased[i].SeparatorCount;
        public TextBlockFlags BlockFlags(int i) => (TextBlockFlags)leased[i].Flags;
        public bool BlockEndsParagraph(int i) => leased[i].EndsWithSeparator;
        public int CopyChars(Span<char> destination)
        {
            int copied = 0;
            // Copies whole blocks in order, stopping once the destination is full, and returns the
            // count copied.
            for (int i = 0; i < leased.Length && copied < destination.Length; i++)
                copied += leased[i].CopyChars(0, leased[i].CharCount, destination.Slice(copied));
            return copied;
        }
        public int CopyBlockChars(int i, Span<char> destination) => leased[i].CopyChars(0, leased[i].CharCount, destination);
        public int CopyBlockChars(int i, int start, int count, Span<char> destination) => leased[i].CopyChars(start, count, destination);
        public void Dispose()
        {
            // Releases each held reference once; later calls do nothing.
            if (leased == null) return;
            for (int i = 0; i < leased.Length; i++) leased[i].Release();
            leased = null;
        }
    }

    /// <summary>
    /// Collects blocks in order; TakeBlocks hands the array over and resets the builder.
    /// </summary>
    internal sealed class RopeBuilder
    {
        private readonly ScanProfile profile;
        private TextBlock[] built = new TextBlock[16];
        private int count;

        public RopeBuilder(ScanProfile profile) { this.profile = profile; }
        public IDisposable SourceHandle { get; set; }

        public void AddChars(ReadOnlySpan<char> text)
        {
            while (!text.IsEmpty)
            {
                // Text no longer than TargetChars becomes one block; longer text is cut repeatedly
                // with ChooseCut, so each cut lands at most TargetChars in.
                int n = text.Length <= TextBlock.TargetChars ? text.Length : ChooseCut(text, TextBlock.TargetChars);
                Add(TextBlock.FromChars(text.Slice(0, n), profile));
                text = text.Slice(n);
            }
        }

        public void Add(TextBlock block)
        {
            // Doubles the array when full.
            if (count == built.Length) Array.Resize(ref built, built.Length * 2);
            built[count++] = block;
        }

        public TextBlock[] TakeBlocks(out int blockCount)
        {
            // The returned array can have more slots than blockCount; only the first blockCount
            // hold blocks.
            blockCount = count;
            var result = built;
            built = new TextBlock[16];
            count = 0;
            return result;
        }

        public static int ChooseCut(ReadOnlySpan<char> text, int target)
        {
            // Scans down from min(target, length - 1) to just above target / 2 for a cut right
            // after a separator, skipping a CR followed by LF. Callers pass text longer than the
            // target, so the char after any cut is readable.
            int first = Math.Min(target, text.Length - 1);
            for (int i = first; i > target / 2; i--)
            {
                char c = text[i - 1];
                if (!TextBlock.IsSeparator(c)) continue;
                if (c == '\r' && text[i] == '\n') continue;
                return i;
            }

            // Without a separator it cuts at the first position, stepping back over a split
            // surrogate pair and then a split CR LF, and never returns less than 1.
            int cut = first;
            if (char.IsHighSurrogate(text[cut - 1]) && char.IsLowSurrogate(text[cut])) cut--;
            if (text[cut - 1] == '\r' && text[cut] == '\n') cut--;
            return Math.Max(cut, 1);
        }

        public static int ChooseCut(TextBlock block, int target, Span<char> scratch)
        {
            var text = block.Chars(scratch);
            // Text that already fits is returned whole as the cut.
            return text.Length <= target ? text.Length : ChooseCut(text, target);
        }

        public static int ChooseUtf8Cut(ReadOnlySpan<byte> bytes, int target)
        {
            // ropey's split rule: on the largest <= target char boundary take
            // the latest separator inside the second half, otherwise cut at
            // the largest char boundary.
            int first = Math.Min(target, bytes.Length - 1);
            for (int i = first; i > target / 2; i--)
            {
                byte b = bytes[i - 1];
                // A CR followed by LF is not taken, so the pair stays together; the multi-byte
                // checks only accept the last byte of a complete sequence.
                if (b == '\n' || b is >= 0x1C and <= 0x1E
                    || (b == '\r' && bytes[i] != '\n')
                    || (b == 0x85 && i >= 2 && bytes[i - 2] == 0xC2)
                    || (b == 0xA9 && i >= 3 && bytes[i - 2] == 0x80 && bytes[i - 3] == 0xE2))
                {
                    return i;
                }
            }
            int cut = first;
            while (cut > 1 && (bytes[cut] & 0xC0) == 0x80 && first - cut < 3) cut--;
            if (bytes[cut - 1] == '\r' && bytes[cut] == '\n') cut--;
            return Math.Max(cut, 1);
        }
    }
}

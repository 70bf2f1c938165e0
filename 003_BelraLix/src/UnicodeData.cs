/*
 * Decodes a binary blob of Unicode character properties into unmanaged tables and answers
 * per-code-point lookups from them, plus a few UTF-16 helpers. UnicodeDataProvider reads the blob
 * once, fills one 64K-entry lookup array per property that keeps one, and gathers the remaining
 * ranges into a single shared block. It then writes PropertyTable and RangeTable views of that
 * memory into one UnicodeTables struct allocated with malloc. Lookups test the 64K array first and
 * fall back to a binary search over sorted ranges. UnicodeData creates the provider lazily on
 * first access and routes its static helpers through it.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// Non-owning view over an unmanaged array of records sorted by First with no overlaps; the
    /// memory belongs to UnicodeDataProvider and must stay alive while the view is in use.
    /// </summary>
    internal readonly struct RangeTable<T> where T : unmanaged, ICodePointRange
    {
        private readonly unsafe T* records;
        public int Count { get; }

        public unsafe RangeTable(T* records, int count)
        {
            this.records = records;
            Count = count;
        }

        /// <summary>
        /// Binary search over the sorted, disjoint records.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public unsafe bool TryFind(int codePoint, out T record)
        {
            // An empty table gives high = -1, so the loop never runs and the method returns false
            // with a default record.
            int low = 0;
            int high = Count - 1;
            while (low <= high)
            {
                // low and high both lie within 0..Count-1, so their sum cannot overflow an int.
                int mid = (low + high) >> 1;
                T candidate = records[mid];
                // Example: records [0x41-0x5A] and [0x61-0x7A], codePoint 0x62: mid 0 lies below
                // it, so low becomes 1, and mid 1 then contains it.
                if (codePoint < candidate.First)
                {
                    high = mid - 1;
                }
                else if (codePoint > candidate.Last)
                {
                    low = mid + 1;
                }
                else
                {
                    record = candidate;
                    return true;
                }
            }
            // A code point that falls in a gap between records, or outside all of them, ends up
            // here.
            record = default;
            return false;
        }
    }

    /// <summary>One sorted run of a property.</summary>
    internal readonly struct PropertyRange : ICodePointRange
    {
        public int First { get; }
        public int Last { get; }
        public byte Value { get; }

        public PropertyRange(int first, int last, byte value)
        {
            First = first;
            Last = last;
            Value = value;
        }
    }

    /// <summary>
    /// Byte-valued property lookup: a direct 64K array for code points below planeSize, and
    /// otherwise a search over the ranges that lie above that array or carry a value other than the
    /// default.
    /// </summary>
    internal readonly struct PropertyTable
    {
        /// <summary>
        /// Null for properties built without an array; planeSize is then 0, so the array is never
        /// read.
        /// </summary>
        private readonly unsafe byte* plane;
        private readonly RangeTable<PropertyRange> ranges;
        private readonly uint planeSize;
        /// <summary>
        /// Returned for any code point that no range covers; the collector leaves out ranges that
        /// carry this value.
        /// </summary>
        private readonly byte missing;

        public unsafe PropertyTable(byte* plane, uint planeSize, RangeTable<PropertyRange> ranges, byte missing)
        {
            this.plane = plane;
            this.planeSize = planeSize;
            this.ranges = ranges;
            this.missing = missing;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public unsafe byte Get(int codePoint)
        {
            // The uint cast makes negative code points very large, so they skip the array and go
            // to the range search.
            if ((uint)codePoint < planeSize)
            {
                return plane[codePoint];
            }
            // Only the ranges above the array are stored for it, so a code point of 0x10000 or
            // higher is answered by the search.
            return ranges.TryFind(codePoint, out PropertyRange record) ? record.Value : missing;
        }
    }

    /// <summary>
    /// One entry of the simple-case-mapping table.
    /// </summary>
    internal readonly struct CaseMappingEntry : ICodePointRange
    {
        /// <summary>
        /// Each entry covers exactly one code point, which is why First and Last both return this
        /// field.
        /// </summary>
        public readonly int codePoint;
        public readonly int simpleUppercase;
        public readonly int simpleLowercase;
        public readonly int simpleTitlecase;

        public CaseMappingEntry(int codePoint, int simpleUppercase, int simpleLowercase, int simpleTitlecase)
        {
            this.codePoint = codePoint;
            this.simpleUppercase = simpleUppercase;
            this.simpleLowercase = simpleLowercase;
            this.simpleTitlecase = simpleTitlecase;
        }

        public int First => codePoint;

        public int Last => codePoint;
    }

    /// <summary>One BidiBrackets.txt entry.</summary>
    internal readonly struct BracketEntry : ICodePointRange
    {
        /// <summary>
        /// Single-code-point entry; pairedCodePoint is the other half of the bracket pair.
        /// </summary>
        public readonly int codePoint;
        public readonly int pairedCodePoint;
        public readonly BidiPairedBracketType bracketType;

        public BracketEntry(int codePoint, int pairedCodePoint, BidiPairedBracketType bracketType)
        {
            this.codePoint = codePoint;
            this.pairedCodePoint = pairedCodePoint;
            this.bracketType = bracketType;
        }

        public int First => codePoint;

        public int Last => codePoint;
    }

    /// <summary>
    /// One run of the Script_Extensions table. scriptOffset and scriptCount index UnicodeTables.scriptExtensionPool.
    /// </summary>
    internal readonly struct ScriptExtensionRecord : ICodePointRange
    {
        public readonly int startCodePoint;
        public readonly int endCodePoint;
        public readonly int scriptOffset;
        public readonly int scriptCount;

        public ScriptExtensionRecord(int startCodePoint, int endCodePoint, int scriptOffset, int scriptCount)
        {
            this.startCodePoint = startCodePoint;
            this.endCodePoint = endCodePoint;
            this.scriptOffset = scriptOffset;
            this.scriptCount = scriptCount;
        }

        public int First => startCodePoint;

        public int Last => endCodePoint;
    }

    /// <summary>
    /// Every in-memory table on one blittable struct, so a Burst compiled job can take it by pointer.
    /// </summary>
    internal struct UnicodeTables
    {
        /// <summary>
        /// Each PropertyTable points into memory owned by the provider; copying this struct copies
        /// only the pointers.
        /// </summary>
        public PropertyTable bidiClass;
        public PropertyTable joiningType;
        public PropertyTable joiningGroup;
        public PropertyTable script;
        public PropertyTable lineBreak;
        public PropertyTable generalCategory;
        public PropertyTable eastAsianWidth;
        public PropertyTable graphemeBreak;
        public PropertyTable wordBreak;
        public PropertyTable indicConjunctBreak;
        public PropertyTable extendedPictographic;
        public PropertyTable defaultIgnorable;
        public PropertyTable emojiPresentation;
        public PropertyTable emojiModifierBase;

        /// <summary>
        /// Searched per code point; characters without an entry get None or themselves from the
        /// bracket methods below.
        /// </summary>
        public RangeTable<BracketEntry> brackets;
        public RangeTable<CaseMappingEntry> caseMappings;

        /// <summary>
        /// Each record gives a slice of scriptExtensionPool through scriptOffset and scriptCount.
        /// </summary>
        public RangeTable<ScriptExtensionRecord> scriptExtensions;

        public unsafe UnicodeScript* scriptExtensionPool;

        /// <summary>
        /// Each getter casts the stored byte straight to its enum, so the blob's byte values must
        /// match the enum values.
        /// </summary>
        public readonly BidiClass GetBidiClass(int codePoint) => (BidiClass)bidiClass.Get(codePoint);

        public readonly JoiningType GetJoiningType(int codePoint) => (JoiningType)joiningType.Get(codePoint);

        public readonly UnicodeScript GetScript(int codePoint) => (UnicodeScript)script.Get(codePoint);

        public readonly LineBreakClass GetLineBreakClass(int codePoint) => (LineBreakClass)lineBreak.Get(codePoint);

        public readonly GeneralCategory GetGeneralCategory(int codePoint) => (GeneralCategory)generalCategory.Get(codePoint);

        public readonly EastAsianWidth GetEastAsianWidth(int codePoint) => (EastAsianWidth)eastAsianWidth.Get(codePoint);

        public readonly GraphemeClusterBreak GetGraphemeClusterBreak(int codePoint) => (GraphemeClusterBreak)graphemeBreak.Get(codePoint);

        public readonly WordBreakProperty GetWordBreak(int codePoint) => (WordBreakProperty)wordBreak.Get(codePoint);

        public readonly IndicConjunctBreak GetIndicConjunctBreak(int codePoint) => (IndicConjunctBreak)indicConjunctBreak.Get(codePoint);

        /// <summary>
        /// Flag properties store 1 for members and 0 otherwise, so testing for nonzero yields the
        /// flag.
        /// </summary>
        public readonly bool IsExtendedPictographic(int codePoint) => extendedPictographic.Get(codePoint) != 0;

        public readonly bool IsDefaultIgnorable(int codePoint) => defaultIgnorable.Get(codePoint) != 0;

        public readonly bool IsEmojiPresentation(int codePoint) => emojiPresentation.Get(codePoint) != 0;

        public readonly bool IsEmojiModifierBase(int codePoint) => emojiModifierBase.Get(codePoint) != 0;

        public readonly BidiPairedBracketType GetPairedBracketType(int codePoint)
        {
            // Characters without a bracket entry report None.
            return brackets.TryFind(codePoint, out BracketEntry entry) ? entry.bracketType : BidiPairedBracketType.None;
        }

        public readonly int GetPairedBracket(int codePoint)
        {
            // A character with no bracket entry is returned unchanged, so callers can compare the
            // result to the input to tell whether it was found.
            return brackets.TryFind(codePoint, out BracketEntry entry) ? entry.pairedCodePoint : codePoint;
        }

        public readonly int GetSimpleUppercase(int codePoint)
        {
            // These three case getters return the input unchanged when it has no entry, so an
            // unmapped character maps to itself.
            return caseMappings.TryFind(codePoint, out CaseMappingEntry entry) ? entry.simpleUppercase : codePoint;
        }

        public readonly int GetSimpleLowercase(int codePoint)
        {
            return caseMappings.TryFind(codePoint, out CaseMappingEntry entry) ? entry.simpleLowercase : codePoint;
        }

        public readonly int GetSimpleTitlecase(int codePoint)
        {
            return caseMappings.TryFind(codePoint, out CaseMappingEntry entry) ? entry.simpleTitlecase : codePoint;
        }
    }

    /// <summary>
    /// The generated UnicodeData.bytes blob, decoded for the runtime.
    /// </summary>
    internal sealed partial class UnicodeDataProvider : IDisposable
    {
        /// <summary>
        /// Must equal the first four bytes of the blob, read little-endian.
        /// </summary>
        private const uint Magic = 0x554C5455;
        /// <summary>
        /// Size of one lookup array: every code point of the Basic Multilingual Plane, 0 through
        /// 0xFFFF.
        /// </summary>
        private const int BmpSize = 0x10000;
        /// <summary>
        /// Equals the number of Add calls in the constructor that pass withPlane: true; a change to
        /// either means changing the other, or nextPlane runs past the allocation.
        /// </summary>
        private const int PlaneCount = 11;

        // 11 planes of 64K, one for each property that keeps a plane.
        private NativeArray<byte> planes;
        /// <summary>
        /// One shared block that holds the above-array ranges of every property; each PropertyTable
        /// sees its own contiguous slice of it.
        /// </summary>
        private NativeArray<PropertyRange> ranges;
        private NativeArray<BracketEntry> bracketEntries;
        private NativeArray<CaseMappingEntry> caseEntries;
        private NativeArray<ScriptExtensionRecord> scriptExtensionEntries;
        private NativeArray<UnicodeScript> scriptExtensionScripts;

        // Allocated so a Burst job can take the address of this struct.
        private unsafe UnicodeTables* tables;
        /// <summary>
        /// Makes Dispose idempotent, so the constructor's failure path and a later explicit Dispose
        /// do not double-free.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Stays valid until Dispose frees it; jobs that hold it must finish before the provider is
        /// disposed.
        /// </summary>
        internal unsafe UnicodeTables* Tables => tables;

        /// <summary>
        /// Header layout: four signature bytes, four bytes ignored, then fifteen 32-bit section
        /// offsets in a fixed order. Each section is read by jumping to its offset, so the order of
        /// the section reads does not have to match the layout.
        /// </summary>
        public unsafe UnicodeDataProvider(byte[] data)
        {
            try
            {
                var reader = new BlobReader(data);
                // All multi-byte values in the blob are little-endian; see BlobReader.ReadUInt32.
                if (reader.ReadUInt32() != Magic)
                {
                    throw new InvalidDataException("UnicodeData.bytes is not in the format this UniText version reads (signature mismatch).");
                }
                reader.Skip(4);

                // These reads must stay in this exact order, because each consumes the next
                // four-byte slot of the header.
                uint bidiSection = reader.ReadSectionOffset("Bidi_Class");
                uint bracketSection = reader.ReadSectionOffset("Bidi_Paired_Bracket_Type");
                uint scriptSection = reader.ReadSectionOffset("Script");
                uint lineBreakSection = reader.ReadSectionOffset("Line_Break");
                uint extendedPictographicSection = reader.ReadSectionOffset("Extended_Pictographic");
                uint generalCategorySection = reader.ReadSectionOffset("General_Category");
                uint eastAsianWidthSection = reader.ReadSectionOffset("East_Asian_Width");
                uint graphemeBreakSection = reader.ReadSectionOffset("Grapheme_Cluster_Break");
                uint indicConjunctBreakSection = reader.ReadSectionOffset("Indic_Conjunct_Break");
                uint scriptExtensionsSection = reader.ReadSectionOffset("Script_Extensions");
                uint defaultIgnorableSection = reader.ReadSectionOffset("Default_Ignorable_Code_Point");
                uint emojiPresentationSection = reader.ReadSectionOffset("Emoji_Presentation");
                uint emojiModifierBaseSection = reader.ReadSectionOffset("Emoji_Modifier_Base");
                uint caseMappingSection = reader.ReadSectionOffset("simple case mapping");
                uint wordBreakSection = reader.ReadSectionOffset("Word_Break");

                // The Bidi_Class section carries three properties per record: start, end, bidi
                // class, joining type, joining group, then one padding byte, 12 bytes in all.
                reader.Position = bidiSection;
                int bidiRecordCount = (int)reader.ReadUInt32();
                var joiningTypeRanges = new PropertyRange[bidiRecordCount];
                var joiningGroupRanges = new PropertyRange[bidiRecordCount];
                var bidiClassRanges = new PropertyRange[bidiRecordCount];
                for (int index = 0; index < bidiRecordCount; index++)
                {
                    int start = reader.ReadInt32();
                    int end = reader.ReadInt32();
                    // Argument order matters here: the three ReadByte calls consume the bytes in
                    // sequence.
                    bidiClassRanges[index] = new PropertyRange(start, end, reader.ReadByte());
                    joiningTypeRanges[index] = new PropertyRange(start, end, reader.ReadByte());
                    joiningGroupRanges[index] = new PropertyRange(start, end, reader.ReadByte());
                    reader.Skip(1);
                }

                // Not allocated with UninitializedMemory, so every array starts at zero, which
                // already equals the default for tables whose missing value is 0.
                planes = new NativeArray<byte>(BmpSize * PlaneCount, Allocator.Persistent);
                // The collector hands out consecutive 64K slices of planes and builds the shared
                // range list in the order tables are added.
                var planeRanges = new RangeCollector((byte*)planes.GetUnsafePtr(), planes.Length);
                PendingTable bidiClass = planeRanges.Add(bidiClassRanges, missing: 0, withPlane: true);
                PendingTable joiningType = planeRanges.Add(joiningTypeRanges, missing: 0, withPlane: true);
                // Built without an array, every lookup of these properties goes through the range
                // search.
                PendingTable joiningGroup = planeRanges.Add(joiningGroupRanges, missing: 0, withPlane: false);
                PendingTable script = planeRanges.Add(ReadRanges(ref reader, scriptSection, hasValue: true), missing: 0, withPlane: true);
                // A nonzero missing value makes Add prefill the table's array with that value
                // before the ranges are written.
                PendingTable lineBreak = planeRanges.Add(ReadRanges(ref reader, lineBreakSection, hasValue: true), missing: 43, withPlane: true);
                PendingTable generalCategory = planeRanges.Add(ReadRanges(ref reader, generalCategorySection, hasValue: true), missing: 29, withPlane: true);
                PendingTable eastAsianWidth = planeRanges.Add(ReadRanges(ref reader, eastAsianWidthSection, hasValue: true), missing: 0, withPlane: true);
                PendingTable graphemeBreak = planeRanges.Add(ReadRanges(ref reader, graphemeBreakSection, hasValue: true), missing: 0, withPlane: true);
                PendingTable wordBreak = planeRanges.Add(ReadRanges(ref reader, wordBreakSection, hasValue: true), missing: 0, withPlane: true);
                PendingTable indicConjunctBreak = planeRanges.Add(ReadRanges(ref reader, indicConjunctBreakSection, hasValue: true), missing: 0, withPlane: true);
                PendingTable extendedPictographic = planeRanges.Add(ReadRanges(ref reader, extendedPictographicSection, hasValue: false), missing: 0, withPlane: true);
                PendingTable defaultIgnorable = planeRanges.Add(ReadRanges(ref reader, defaultIgnorableSection, hasValue: false), missing: 0, withPlane: true);
                PendingTable emojiPresentation = planeRanges.Add(ReadRanges(ref reader, emojiPresentationSection, hasValue: false), missing: 0, withPlane: false);
                PendingTable emojiModifierBase = planeRanges.Add(ReadRanges(ref reader, emojiModifierBaseSection, hasValue: false), missing: 0, withPlane: false);

                // Sized to the total number of kept ranges across all tables; UninitializedMemory
                // is fine because the MemCpy below fills all of it.
                ranges = new NativeArray<PropertyRange>(planeRanges.ranges.count, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
                unsafe
                {
                    fixed (PropertyRange* source = planeRanges.ranges.data)
                    {
                        // Copies the managed range list into the persistent native block; the
                        // pointer is fixed only for the length of the copy.
                        UnsafeUtility.MemCpy(ranges.GetUnsafePtr(), source, (long)planeRanges.ranges.count * sizeof(PropertyRange));
                    }
                }
                // Returns the temporary list to its pool; from here on only the native copy is
                // used.
                PooledBuffer.Return(ref planeRanges.ranges);

                reader.Position = bracketSection;
                // Bracket records are 12 bytes: code point, paired code point, bracket type, three
                // padding bytes.
                bracketEntries = new NativeArray<BracketEntry>((int)reader.ReadUInt32(), Allocator.Persistent);
                for (int index = 0; index < bracketEntries.Length; index++)
                {
                    int cp = reader.ReadInt32();
                    int pair = reader.ReadInt32();
                    bracketEntries[index] = new BracketEntry(cp, pair, (BidiPairedBracketType)reader.ReadByte());
                    // The padding keeps each record 4-byte aligned.
                    reader.Skip(3);
                }

                reader.Position = caseMappingSection;
                caseEntries = new NativeArray<CaseMappingEntry>((int)reader.ReadUInt32(), Allocator.Persistent);
                for (int index = 0; index < caseEntries.Length; index++)
                {
                    // The four ReadInt32 calls run left to right, giving code point, uppercase,
                    // lowercase, titlecase in 16 bytes per record.
                    caseEntries[index] = new CaseMappingEntry(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());
                }

                reader.Position = scriptExtensionsSection;
                scriptExtensionEntries = new NativeArray<ScriptExtensionRecord>((int)reader.ReadUInt32(), Allocator.Persistent);

                // Collects every record's script list back to back; a record's offset is the pool
                // length before its own scripts are added.
                PooledBuffer<UnicodeScript> pool = default;
                for (int index = 0; index < scriptExtensionEntries.Length; index++)
                {
                    int start = reader.ReadInt32();
                    int end = reader.ReadInt32();
                    byte count = reader.ReadByte();
                    // Example: with 5 scripts already pooled and count 3, the record gets offset 5
                    // and its scripts fill pool indices 5 to 7.
                    scriptExtensionEntries[index] = new ScriptExtensionRecord(start, end, pool.count, count);
                    for (int scriptIndex = 0; scriptIndex < count; scriptIndex++)
                    {
                        PooledBuffer.Add(ref pool, (UnicodeScript)reader.ReadByte());
                    }
                    // Pads each variable record to a multiple of 4 bytes: 9 fixed bytes plus count
                    // script bytes. With count 2, 11 % 4 = 3 and (4 - 3) % 4 = 1 byte is skipped;
                    // with count 3, 12 % 4 = 0 and nothing is skipped.
                    reader.Skip((4 - ((9 + count) % 4)) % 4);
                }

                // Copied one element at a time into a native array so the tables can point at it.
                scriptExtensionScripts = new NativeArray<UnicodeScript>(pool.count, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
                for (int index = 0; index < pool.count; index++)
                {
                    scriptExtensionScripts[index] = pool[index];
                }
                PooledBuffer.Return(ref pool);

                unsafe
                {
                    var tableRanges = (PropertyRange*)ranges.GetUnsafeReadOnlyPtr();
                    // Allocated outside the managed heap so its address never moves and can be
                    // handed to Burst jobs.
                    tables = (UnicodeTables*)UnsafeUtility.Malloc(UnsafeUtility.SizeOf<UnicodeTables>(), UnsafeUtility.AlignOf<UnicodeTables>(), Allocator.Persistent);
                    *tables = new UnicodeTables
                    {
                        bidiClass = bidiClass.In(tableRanges),
                        joiningType = joiningType.In(tableRanges),
                        joiningGroup = joiningGroup.In(tableRanges),
                        script = script.In(tableRanges),
                        lineBreak = lineBreak.In(tableRanges),
                        generalCategory = generalCategory.In(tableRanges),
                        eastAsianWidth = eastAsianWidth.In(tableRanges),
                        graphemeBreak = graphemeBreak.In(tableRanges),
                        wordBreak = wordBreak.In(tableRanges),
                        indicConjunctBreak = indicConjunctBreak.In(tableRanges),
                        extendedPictographic = extendedPictographic.In(tableRanges),
                        defaultIgnorable = defaultIgnorable.In(tableRanges),
                        emojiPresentation = emojiPresentation.In(tableRanges),
                        emojiModifierBase = emojiModifierBase.In(tableRanges),
                        brackets = new RangeTable<BracketEntry>((BracketEntry*)bracketEntries.GetUnsafeReadOnlyPtr(), bracketEntries.Length),
                        caseMappings = new RangeTable<CaseMappingEntry>((CaseMappingEntry*)caseEntries.GetUnsafeReadOnlyPtr(), caseEntries.Length),
                        scriptExtensions = new RangeTable<ScriptExtensionRecord>((ScriptExtensionRecord*)scriptExtensionEntries.GetUnsafeReadOnlyPtr(), scriptExtensionEntries.Length),
                        scriptExtensionPool = (UnicodeScript*)scriptExtensionScripts.GetUnsafeReadOnlyPtr(),
                    };
                }
            }
            catch
            {
                // Frees whatever was allocated before the failure, then rethrows the original
                // exception.
                Dispose();
                throw;
            }
        }

        /// <summary>
        /// Records with a value are 12 bytes (start, end, value, three padding bytes); flag records
        /// are 8 bytes (start, end) and every listed range means value 1.
        /// </summary>
        private static PropertyRange[] ReadRanges(ref BlobReader reader, uint section, bool hasValue)
        {
            reader.Position = section;
            var result = new PropertyRange[(int)reader.ReadUInt32()];
            for (int index = 0; index < result.Length; index++)
            {
                int start = reader.ReadInt32();
                int end = reader.ReadInt32();
                // A flag range marks its members as present, so 1 differs from the missing value
                // of 0 and the range is kept.
                byte value = 1;
                if (hasValue)
                {
                    value = reader.ReadByte();
                    reader.Skip(3);
                }
                result[index] = new PropertyRange(start, end, value);
            }
            return result;
        }

        /// <summary>
        /// Allocates a new array on each call, so it does not suit hot paths.
        /// </summary>
        public unsafe UnicodeScript[] GetScriptExtensions(int codePoint)
        {
            if (!tables->scriptExtensions.TryFind(codePoint, out ScriptExtensionRecord record))
            {
                // A code point without an extension record gets a one-element list holding its
                // Script property.
                return new[] { GetScript(codePoint) };
            }
            var result = new UnicodeScript[record.scriptCount];
            for (int index = 0; index < result.Length; index++)
            {
                unsafe
                {
                    // Reads the slice [scriptOffset, scriptOffset + scriptCount) from the shared
                    // pool filled by the constructor.
                    result[index] = (UnicodeScript)((byte*)tables->scriptExtensionPool)[record.scriptOffset + index];
                }
            }
            return result;
        }

        /// <summary>
        /// Instance getters forward to the unmanaged tables and are valid only while the provider
        /// is not disposed.
        /// </summary>
        public unsafe BidiClass GetBidiClass(int codePoint) => tables->GetBidiClass(codePoint);

        public unsafe JoiningType GetJoiningType(int codePoint) => tables->GetJoiningType(codePoint);

        public unsafe UnicodeScript GetScript(int codePoint) => tables->GetScript(codePoint);

        public unsafe LineBreakClass GetLineBreakClass(int codePoint) => tables->GetLineBreakClass(codePoint);

        public unsafe bool IsExtendedPictographic(int codePoint) => tables->IsExtendedPictographic(codePoint);

        public unsafe bool IsEmojiPresentation(int codePoint) => tables->IsEmojiPresentation(codePoint);

        public unsafe bool IsEmojiModifierBase(int codePoint) => tables->IsEmojiModifierBase(codePoint);

        public unsafe GeneralCategory GetGeneralCategory(int codePoint) => tables->GetGeneralCategory(codePoint);

        public unsafe GraphemeClusterBreak GetGraphemeClusterBreak(int codePoint) => tables->GetGraphemeClusterBreak(codePoint);

        public unsafe IndicConjunctBreak GetIndicConjunctBreak(int codePoint) => tables->GetIndicConjunctBreak(codePoint);

        public unsafe bool IsDefaultIgnorable(int codePoint) => tables->IsDefaultIgnorable(codePoint);

        public unsafe int GetSimpleUppercase(int codePoint) => tables->GetSimpleUppercase(codePoint);

        public unsafe int GetSimpleLowercase(int codePoint) => tables->GetSimpleLowercase(codePoint);

        public unsafe int GetSimpleTitlecase(int codePoint) => tables->GetSimpleTitlecase(codePoint);

        /// <summary>
        /// A table whose range slice is known only by index, because the native ranges block does
        /// not exist until every table has been added.
        /// </summary>
        private readonly struct PendingTable
        {
            private readonly unsafe byte* plane;
            private readonly uint planeSize;
            private readonly int first;
            private readonly int count;
            private readonly byte missing;

            public unsafe PendingTable(byte* plane, uint planeSize, int first, int count, byte missing)
            {
                this.plane = plane;
                this.planeSize = planeSize;
                this.first = first;
                this.count = count;
                this.missing = missing;
            }

            public unsafe PropertyTable In(PropertyRange* block)
            {
                // Binds the slice [first, first + count) of the final native block once that block
                // has been created.
                return new PropertyTable(plane, planeSize, new RangeTable<PropertyRange>(block + first, count), missing);
            }
        }

        /// <summary>
        /// Builds every table in one pass: it writes the 64K arrays in place and appends the ranges
        /// each table needs to one shared list.
        /// </summary>
        private sealed class RangeCollector
        {
            public PooledBuffer<PropertyRange> ranges;
            private readonly unsafe byte* planesEnd;
            private unsafe byte* nextPlane;

            public unsafe RangeCollector(byte* planes, int planesLength)
            {
                nextPlane = planes;
                planesEnd = planes + planesLength;
            }

            /// <summary>
            /// Source records must be sorted and disjoint; the merge below only looks at the last
            /// kept range, and the binary search needs sorted order.
            /// </summary>
            public unsafe PendingTable Add(PropertyRange[] source, byte missing, bool withPlane)
            {
                byte* plane = null;
                if (withPlane)
                {
                    plane = nextPlane;
                    nextPlane += BmpSize;
                    // A zero-filled array already holds the default of 0, so only a nonzero
                    // missing value needs the memset.
                    if (missing != 0)
                    {
                        UnsafeUtility.MemSet(plane, missing, BmpSize);
                    }
                }

                // Marks where this table's slice starts in the shared list.
                int first = ranges.count;
                foreach (PropertyRange record in source)
                {
                    if (plane != null)
                    {
                        // Clamps the record to 0..0xFFFF. Example: a record 0xFF00-0x10010 fills
                        // array entries 0xFF00-0xFFFF, and because its Last is not below BmpSize
                        // it is also kept as a range.
                        int from = Math.Max(record.First, 0);
                        int to = Math.Min(record.Last, BmpSize - 1);
                        if (from <= to)
                        {
                            UnsafeUtility.MemSet(plane + from, record.Value, to - from + 1);
                        }
                    }
                    // A range that carries the missing value would give the same answer as a
                    // failed search, so it is left out.
                    if (record.Value == missing)
                    {
                        continue;
                    }
                    // A record that lies entirely inside the array is never searched, because Get
                    // answers those code points directly.
                    if (plane != null && record.Last < BmpSize)
                    {
                        continue;
                    }
                    int tail = ranges.count - 1;
                    // Merges adjacent records of equal value, only within this table's slice.
                    // Example: [0x10000-0x1000F, 5] then [0x10010-0x1001F, 5] become
                    // [0x10000-0x1001F, 5].
                    if (tail >= first && ranges[tail].Last + 1 == record.First && ranges[tail].Value == record.Value)
                    {
                        ranges[tail] = new PropertyRange(ranges[tail].First, record.Last, record.Value);
                    }
                    else
                    {
                        PooledBuffer.Add(ref ranges, record);
                    }
                }

                // planeSize is 0 when there is no array, so Get on that table always takes the
                // range search.
                return new PendingTable(plane, plane != null ? (uint)BmpSize : 0, first, ranges.count - first, missing);
            }
        }

        /// <summary>
        /// Also reached from a failing constructor, so each resource is freed only if it was
        /// actually created.
        /// </summary>
        public unsafe void Dispose()
        {
            if (disposed)
            {
                return;
            }
            // Set before freeing, so a second call returns at once even if it comes partway
            // through.
            disposed = true;
            DisposeIfCreated(ref planes);
            DisposeIfCreated(ref ranges);
            DisposeIfCreated(ref bracketEntries);
            DisposeIfCreated(ref caseEntries);
            DisposeIfCreated(ref scriptExtensionEntries);
            DisposeIfCreated(ref scriptExtensionScripts);
            // Nulling the pointer keeps a repeated call from freeing it twice.
            if (tables != null)
            {
                UnsafeUtility.Free(tables, Allocator.Persistent);
                tables = null;
            }
        }

        private static void DisposeIfCreated<T>(ref NativeArray<T> array) where T : struct
        {
            if (array.IsCreated)
            {
                array.Dispose();
            }
        }

        private ref partial struct BlobReader
        {
            private readonly ReadOnlySpan<byte> data;
            private int position;

            public BlobReader(ReadOnlySpan<byte> data)
            {
                this.data = data;
                position = 0;
            }

            /// <summary>
            /// Write-only; used only to jump to the section offsets read from the header.
            /// </summary>
            public uint Position
            {
                // An offset above int.MaxValue throws OverflowException instead of wrapping to a
                // negative position.
                set => position = checked((int)value);
            }

            public uint ReadUInt32()
            {
                // Little-endian: bytes 01 02 03 04 read as 0x04030201. Reading past the end of the
                // span throws IndexOutOfRangeException.
                uint value = (uint)(data[position] | data[position + 1] << 8 | data[position + 2] << 16 | data[position + 3] << 24);
                position += 4;
                return value;
            }

            public int ReadInt32() => (int)ReadUInt32();

            public byte ReadByte() => data[position++];

            /// <summary>
            /// Does not check bounds; an overrun shows up on the next read.
            /// </summary>
            public void Skip(int count) => position += count;

            /// <summary>
            /// A zero offset marks a missing section, and loading stops with an error that names
            /// the property.
            /// </summary>
            public uint ReadSectionOffset(string property)
            {
                uint offset = ReadUInt32();
                if (offset == 0)
                {
                    throw new InvalidDataException("UnicodeData.bytes has no " + property + " section.");
                }
                return offset;
            }
        }
    }

    internal static class JoiningTypeExtensions
    {
        /// <summary>
        /// Dual-joining, left-joining and join-causing characters connect to the character that
        /// follows.
        /// </summary>
        public static bool JoinsFollowing(this JoiningType jt) => jt == JoiningType.DualJoining || jt == JoiningType.LeftJoining || jt == JoiningType.JoinCausing;

        /// <summary>
        /// Dual-joining, right-joining and join-causing characters connect to the character that
        /// precedes.
        /// </summary>
        public static bool JoinsPreceding(this JoiningType jt) => jt == JoiningType.DualJoining || jt == JoiningType.RightJoining || jt == JoiningType.JoinCausing;
    }

    internal static class UnicodePropertyExtensions
    {
        // UAX#9 rule L1: within a trailing run of white space and formatting characters, the paragraph level applies.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static bool IsL1Trailing(this BidiClass bc)
        {
            // Includes the explicit embedding, override and isolate formatting classes as well as
            // whitespace and boundary neutrals.
            return bc == BidiClass.WhiteSpace
                || bc == BidiClass.BoundaryNeutral
                || bc == BidiClass.FirstStrongIsolate
                || bc == BidiClass.LeftToRightEmbedding
                || bc == BidiClass.LeftToRightIsolate
                || bc == BidiClass.LeftToRightOverride
                || bc == BidiClass.PopDirectionalFormat
                || bc == BidiClass.PopDirectionalIsolate
                || bc == BidiClass.RightToLeftEmbedding
                || bc == BidiClass.RightToLeftIsolate
                || bc == BidiClass.RightToLeftOverride;
        }

        /// <summary>
        /// The Hangul line-break classes that UAX#14 LB26/LB27 reference together.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static bool IsHangul(this LineBreakClass cls) => cls == LineBreakClass.H2 || cls == LineBreakClass.H3
            || cls == LineBreakClass.JL || cls == LineBreakClass.JV || cls == LineBreakClass.JT;

        /// <summary>
        /// False for unresolved or shared scripts and for the spaceless scripts listed in
        /// IsSpacelessComplex.
        /// </summary>
        internal static bool IsWordCacheable(this UnicodeScript script)
        {
            return script != UnicodeScript.Unknown
                && script != UnicodeScript.Common
                && script != UnicodeScript.Inherited
                && !script.IsSpacelessComplex();
        }

        /// <summary>
        /// Scripts that are normally written without spaces between words.
        /// </summary>
        internal static bool IsSpacelessComplex(this UnicodeScript script) => script == UnicodeScript.Thai
            || script == UnicodeScript.Lao
            || script == UnicodeScript.Tibetan
            || script == UnicodeScript.Myanmar
            || script == UnicodeScript.Khmer
            || script == UnicodeScript.NewTaiLue
            || script == UnicodeScript.TaiViet;

        /// <summary>
        /// Maps <see cref="UnicodeScript.Hiragana"/>, <see cref="UnicodeScript.Katakana"/> and
        /// <see cref="UnicodeScript.Bopomofo"/> onto <see cref="UnicodeScript.Han"/>.
        /// </summary>
        internal static UnicodeScript CanonicalizeDictionaryScript(this UnicodeScript script)
            => script == UnicodeScript.Hiragana || script == UnicodeScript.Katakana || script == UnicodeScript.Bopomofo
                ? UnicodeScript.Han
                : script;

        /// <summary>
        /// The scripts whose word boundaries need more than dictionary membership: the Han character
        /// dictionary, and the spaceless Southeast Asian scripts.
        /// </summary>
        internal static bool IsContextualDictionaryScript(this UnicodeScript script)
            => script.CanonicalizeDictionaryScript() == UnicodeScript.Han || script.IsSpacelessComplex();

        /// <summary>
        /// Scripts whose character shapes join across adjacent text.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static bool IsCursiveJoining(this UnicodeScript script) => script == UnicodeScript.Arabic
            || script == UnicodeScript.Syriac
            || script == UnicodeScript.Mandaic
            || script == UnicodeScript.Nko
            || script == UnicodeScript.Mongolian
            || script == UnicodeScript.Adlam
            || script == UnicodeScript.HanifiRohingya;
    }

    /// <summary>
    /// The process-wide Unicode properties, read from the UnicodeData.bytes blob that ships in a
    /// Resources folder and is decoded on first use, and the UTF-16 helpers the text code shares.
    /// A lone surrogate counts as one code point, as in TextScan.
    /// </summary>
    internal static class UnicodeData
    {
        /// <summary>
        /// Guards the one-time creation of the provider.
        /// </summary>
        private static readonly object gate = new object();
        private static UnicodeDataProvider provider;

        public static UnicodeDataProvider Provider
        {
            get
            {
                // Fast path: after the first load, reads take no lock.
                UnicodeDataProvider loaded = Volatile.Read(ref provider);
                if (loaded != null) return loaded;
                lock (gate)
                {
                    // Checked again under the lock so two threads that both miss the fast path do
                    // not both decode the blob.
                    if (provider == null)
                    {
                        // Looked up by the resource name without its extension.
                        TextAsset blob = Resources.Load<TextAsset>("UnicodeData");
                        if (blob == null) throw new InvalidOperationException("UnicodeData.bytes is missing from Resources.");
                        // If the constructor throws, provider stays null and the next access tries
                        // again.
                        Volatile.Write(ref provider, new UnicodeDataProvider(blob.bytes));
                    }
                    return provider;
                }
            }
        }

        /// <summary>The code point at index and its length in chars: 2 for a surrogate pair, else 1.</summary>
        public static uint DecodeAt(ReadOnlySpan<char> text, int index, out int length)
        {
            // index must be in range; a high surrogate at the end of the text or one not followed
            // by a low surrogate, and any lone low surrogate, are returned as is with length 1.
            char c = text[index];
            if (char.IsHighSurrogate(c) && index + 1 < text.Length && char.IsLowSurrogate(text[index + 1]))
            {
                length = 2;
                // Example: U+D83D followed by U+DE00 decodes to 0x1F600 with length 2.
                return (uint)char.ConvertToUtf32(c, text[index + 1]);
            }
            length = 1;
            return c;
        }

        /// <summary>Writes codePoint at destination[offset] and returns the chars written.</summary>
        public static int EncodeUtf16(int codePoint, Span<char> destination, int offset)
        {
            // The caller passes a code point in 0..0x10FFFF and leaves room for two chars when it
            // is 0x10000 or above.
            if (codePoint < 0x10000)
            {
                destination[offset] = (char)codePoint;
                return 1;
            }
            // Example: 0x1F600 gives value 0xF600; 0xF600 >> 10 = 0x3D, so the high unit is
            // 0xD83D, and 0xF600 & 0x3FF = 0x200, so the low unit is 0xDE00.
            int value = codePoint - 0x10000;
            destination[offset] = (char)(0xD800 + (value >> 10));
            destination[offset + 1] = (char)(0xDC00 + (value & 0x3FF));
            return 2;
        }

        public static int CountCodepoints(ReadOnlySpan<char> text)
        {
            int count = 0;
            // count grows once per decoded code point, so "a" followed by a surrogate pair counts
            // as 2, and an empty span counts as 0.
            for (int i = 0; i < text.Length; count++)
            {
                DecodeAt(text, i, out int length);
                i += length;
            }
            return count;
        }

        public static int GetSimpleUppercase(int codePoint) => Provider.GetSimpleUppercase(codePoint);

        public static int GetSimpleLowercase(int codePoint) => Provider.GetSimpleLowercase(codePoint);

        public static int GetSimpleTitlecase(int codePoint) => Provider.GetSimpleTitlecase(codePoint);

        /// <summary>General categories Lu, Ll, Lt, Lm and Lo.</summary>
        public static bool IsLetter(int codePoint) => Provider.GetGeneralCategory(codePoint) <= GeneralCategory.Lo;

        /// <summary>
        /// The 26 regional indicator symbols, 0x1F1E6 through 0x1F1FF.
        /// </summary>
        public static bool IsRegionalIndicator(int codePoint) => codePoint >= 0x1F1E6 && codePoint <= 0x1F1FF;

        /// <summary>The five Fitzpatrick skin-tone modifiers.</summary>
        public static bool IsEmojiModifier(int codePoint) => codePoint >= 0x1F3FB && codePoint <= 0x1F3FF;

        /// <summary>The characters a keycap sequence starts with: 0-9, # and *.</summary>
        public static bool IsKeycapBase(int codePoint) => (codePoint >= '0' && codePoint <= '9') || codePoint == '#' || codePoint == '*';

        /// <summary>Line_Break BK, CR, LF or NL: a line always ends after it (UAX #14 LB4/LB5).</summary>
        public static bool IsMandatoryBreakChar(int codePoint)
        {
            LineBreakClass cls = Provider.GetLineBreakClass(codePoint);
            return cls == LineBreakClass.BK || cls == LineBreakClass.CR || cls == LineBreakClass.LF || cls == LineBreakClass.NL;
        }
    }
}

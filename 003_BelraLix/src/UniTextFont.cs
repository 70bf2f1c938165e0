using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using HarfBuzzSharp;
using HB;
using Font = HarfBuzzSharp.Font;
using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// A font asset: the font file's bytes as an imported font keeps them (or the path of a
    /// system font's file) and the face index within it. Its runtime, <see cref="Core"/>, is made
    /// on first use and released with the asset.
    /// </summary>
    [CreateAssetMenu(menuName = "BelraLix/UniText/Font")]
    public sealed class UniTextFont : ScriptableObject
    {
        [SerializeField] private byte[] fontData;
        [SerializeField] private string filePath;
        [SerializeField] private int faceIndex;

        [NonSerialized] private FontSource source;
        [NonSerialized] private FontRuntimeSlot slot;

        /// <summary>
        /// A font asset over the bytes of a font file; null with <see cref="UniTextFontError.InvalidFile"/>
        /// when the bytes hold no font face at faceIndex.
        /// </summary>
        public static UniTextFont CreateFontAsset(byte[] fontData, int faceIndex, out UniTextFontError error)
        {
            if (fontData == null) throw new ArgumentNullException(nameof(fontData));
            return CreateFontAsset(FontSource.FromBytes(fontData), faceIndex, out error);
        }

        internal static UniTextFont CreateFontAsset(FontSource source, int faceIndex, out UniTextFontError error)
        {
            if (!Core.IsFont(source, faceIndex))
            {
                error = UniTextFontError.InvalidFile;
                return null;
            }
            var font = CreateInstance<UniTextFont>();
            font.fontData = source.FilePath == null ? source.Data : null;
            font.filePath = source.FilePath;
            font.faceIndex = faceIndex;
            font.source = source;
            error = UniTextFontError.Success;
            return font;
        }

        public FontSource Source => source ??= filePath != null ? FontSource.FromFile(filePath) : FontSource.FromBytes(fontData);

        public int FaceIndex => faceIndex;

        /// <summary>The hash glyph tiles and decoration shapes of this font are filed under.</summary>
        public int FontDataHash => Source.DataHash;

        internal FontRuntimeSlot Slot => slot ??= new FontRuntimeSlot(() => new Core(Source, faceIndex));

        /// <summary>The runtime; made on first use, refused once the asset is destroyed.</summary>
        internal Core Runtime => Slot.Runtime;

        public FaceInfo FaceInfo => Runtime.FaceInfo;

        private void OnDestroy()
        {
            slot?.Dispose();
        }

        /// <summary>
        /// The font's runtime: its HarfBuzz face and font at a scale of one unit per design unit,
        /// the face metrics, weight and slant, glyph lookup and shaping. Shaping may run on any
        /// thread.
        /// </summary>
        public sealed class Core : IDisposable
        {
            internal readonly long identity = FontRuntimeSlot.NextIdentity();
            private readonly Blob blob;
            private readonly Face face;
            private readonly Font font;
            private readonly Dictionary<long, Font> variationFonts = new Dictionary<long, Font>();

            private GlyphCurveCache curves;
            private int pixelsPerEm = -1;

            [ThreadStatic] private static HarfBuzzSharp.Buffer buffer;

            internal Core(FontSource source, int faceIndex)
            {
                Source = source;
                FaceIndex = faceIndex;
                blob = OpenBlob(source);
                face = new Face(blob, faceIndex);
                font = new Font(face);
                UnitsPerEm = face.UnitsPerEm;
                font.SetScale(UnitsPerEm, UnitsPerEm);
                FaceInfo = ReadFaceInfo();
                ReadStyle(out int weight, out bool italic);
                Weight = weight;
                IsItalic = italic;
            }

            public FontSource Source { get; }

            public int FaceIndex { get; }

            public int UnitsPerEm { get; }

            /// <summary>The glyph outlines the atlas rasterizes, read through FreeType on first use.</summary>
            internal GlyphCurveCache Curves
            {
                get
                {
                    lock (variationFonts)
                    {
                        return curves ??= new GlyphCurveCache(Source, FaceIndex, UnitsPerEm);
                    }
                }
            }

            /// <summary>The pixel grid the font is drawn on (<see cref="PixelGrid.Detect(FontSource, int, int)"/>), 0 for none.</summary>
            internal int PixelsPerEm
            {
                get
                {
                    if (pixelsPerEm < 0) pixelsPerEm = PixelGrid.Detect(Source, FaceIndex, UnitsPerEm);
                    return pixelsPerEm;
                }
            }

            public FaceInfo FaceInfo { get; }

            /// <summary>The OS/2 weight class, 400 when the font has no OS/2 table.</summary>
            public int Weight { get; }

            /// <summary>The OS/2 italic or oblique selection bit.</summary>
            public bool IsItalic { get; }

            internal static bool IsFont(FontSource source, int faceIndex)
            {
                try
                {
                    using Blob blob = OpenBlob(source);
                    if (faceIndex < 0 || faceIndex >= blob.FaceCount) return false;
                    using var face = new Face(blob, faceIndex);
                    return face.GlyphCount > 0;
                }
                catch (IOException)
                {
                    return false;
                }
            }

            // Bytes in memory are copied to native memory that HarfBuzz frees with the blob, so the
            // blob never points into the managed heap.
            private static Blob OpenBlob(FontSource source)
            {
                if (source.FilePath != null) return Blob.FromFile(source.FilePath);
                byte[] data = source.Data;
                IntPtr copy = Marshal.AllocHGlobal(Math.Max(1, data.Length));
                Marshal.Copy(data, 0, copy, data.Length);
                return new Blob(copy, data.Length, MemoryMode.ReadOnly, () => Marshal.FreeHGlobal(copy));
            }

            /// <summary>The glyph the font's character map gives the code point; false for none (.notdef).</summary>
            public bool TryGetGlyph(int codepoint, out uint glyph) => font.TryGetGlyph(codepoint, out glyph) && glyph != 0;

            public int GetAdvance(uint glyph) => font.GetHorizontalGlyphAdvance(glyph);

            /// <summary>
            /// Shapes codepoints[start..start+length) in one direction with the rest of the text as
            /// context, appending the glyphs (in visual order) to glyphs from glyphCount on, and
            /// returns the new count. Advances and offsets are in ems times scale.
            /// </summary>
            internal int Shape(ReadOnlySpan<int> codepoints, int start, int length, bool rightToLeft, string language,
                Feature[] features, hb_variation_t[] variations, int fontId, float scale, ref ShapedGlyph[] glyphs, int glyphCount)
            {
                HarfBuzzSharp.Buffer shaping = buffer ??= new HarfBuzzSharp.Buffer();
                shaping.ClearContents();
                shaping.AddUtf32(codepoints, start, length);
                shaping.Direction = rightToLeft ? Direction.RightToLeft : Direction.LeftToRight;
                if (!string.IsNullOrEmpty(language)) shaping.Language = new Language(language);
                shaping.GuessSegmentProperties();
                VariationFont(variations).Shape(shaping, features ?? Array.Empty<Feature>());

                ReadOnlySpan<GlyphInfo> infos = shaping.GetGlyphInfoSpan();
                ReadOnlySpan<GlyphPosition> positions = shaping.GetGlyphPositionSpan();
                if (glyphs == null || glyphs.Length < glyphCount + infos.Length)
                {
                    ShapedGlyph[] grown = ArrayPool<ShapedGlyph>.Rent(Math.Max(glyphCount + infos.Length, (glyphs?.Length ?? 0) * 2));
                    if (glyphs != null)
                    {
                        Array.Copy(glyphs, grown, glyphCount);
                        ArrayPool<ShapedGlyph>.Return(glyphs);
                    }
                    glyphs = grown;
                }
                float em = scale / UnitsPerEm;
                for (int i = 0; i < infos.Length; i++)
                {
                    glyphs[glyphCount++] = new ShapedGlyph
                    {
                        fontId = fontId,
                        glyphId = infos[i].Codepoint,
                        cluster = (int)infos[i].Cluster,
                        advanceX = positions[i].XAdvance * em,
                        offsetX = positions[i].XOffset * em,
                        offsetY = positions[i].YOffset * em,
                    };
                }
                return glyphCount;
            }

            /// <summary>The font at the given axis settings, made once per distinct set; the default font for none.</summary>
            private Font VariationFont(hb_variation_t[] variations)
            {
                if (variations == null || variations.Length == 0) return font;
                long key = 17;
                foreach (hb_variation_t variation in variations)
                    key = (key * 31 + variation.tag) * 31 + BitConverter.SingleToInt32Bits(variation.value);
                lock (variationFonts)
                {
                    if (variationFonts.TryGetValue(key, out Font varied)) return varied;
                    varied = new Font(font);
                    varied.SetVariations(MemoryMarshal.Cast<hb_variation_t, Variation>(variations));
                    variationFonts.Add(key, varied);
                    return varied;
                }
            }

            private FaceInfo ReadFaceInfo()
            {
                font.TryGetHorizontalFontExtents(out FontExtents extents);
                OpenTypeMetrics metrics = font.OpenTypeMetrics;
                return new FaceInfo
                {
                    unitsPerEm = UnitsPerEm,
                    ascentLine = extents.Ascender,
                    descentLine = extents.Descender,
                    lineHeight = extents.Ascender - extents.Descender + extents.LineGap,
                    capLine = Metric(metrics, OpenTypeMetricsTag.CapHeight, 'H'),
                    meanLine = Metric(metrics, OpenTypeMetricsTag.XHeight, 'x'),
                    underlineOffset = Metric(metrics, OpenTypeMetricsTag.UnderlineOffset, '\0'),
                    underlineThickness = Metric(metrics, OpenTypeMetricsTag.UnderlineSize, '\0'),
                    strikethroughOffset = Metric(metrics, OpenTypeMetricsTag.StrikeoutOffset, '\0'),
                    strikethroughThickness = Metric(metrics, OpenTypeMetricsTag.StrikeoutSize, '\0'),
                };
            }

            // A metric the font leaves out (0) is measured on a glyph instead: the top of 'H' for the
            // cap height, of 'x' for the x-height.
            private float Metric(OpenTypeMetrics metrics, OpenTypeMetricsTag tag, char measured)
            {
                if (metrics.TryGetPosition(tag, out int value) && value != 0) return value;
                return measured != '\0' && TryGetGlyph(measured, out uint glyph) && font.TryGetGlyphExtents(glyph, out GlyphExtents box)
                    ? box.YBearing
                    : 0f;
            }

            private void ReadStyle(out int weight, out bool italic)
            {
                using Blob os2 = face.ReferenceTable(Tag.Parse("OS/2"));
                ReadOnlySpan<byte> table = os2.AsSpan();
                weight = table.Length >= 6 ? BinaryPrimitives.ReadUInt16BigEndian(table.Slice(4)) : 400;
                // fsSelection bit 0 is ITALIC, bit 9 OBLIQUE.
                italic = table.Length >= 64 && (BinaryPrimitives.ReadUInt16BigEndian(table.Slice(62)) & 0x201) != 0;
            }

            public void Dispose()
            {
                lock (variationFonts)
                {
                    foreach (Font varied in variationFonts.Values) varied.Dispose();
                    variationFonts.Clear();
                }
                curves?.Dispose();
                font.Dispose();
                face.Dispose();
                blob.Dispose();
            }
        }
    }
}

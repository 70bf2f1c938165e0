using System;
using System.Runtime.InteropServices;

namespace BelraLix
{
    /// <summary>
    /// The FreeType calls UniText makes, on the system's libfreetype (2.12). Records are read in
    /// place through structs laid out as FreeType's on LP64, where a C long is 64 bits.
    /// </summary>
    internal static unsafe class FT
    {
        private const string Library = "libfreetype.so.6";

        private const int LoadNoScale = 1 << 0;
        private const int LoadRender = 1 << 2;
        private const long FaceFlagScalable = 1 << 0;
        private const long FaceFlagColor = 1 << 14;
        private const long StyleFlagItalic = 1 << 0;
        private const long StyleFlagBold = 1 << 1;
        /// <summary>FT_GLYPH_FORMAT_OUTLINE, the tag 'outl'.</summary>
        private const uint GlyphFormatOutline = 0x6F75746C;
        private const int SfntOs2 = 2;

        /// <summary>Creating and dropping faces of one library must not run concurrently.</summary>
        private static readonly object gate = new object();
        private static IntPtr library;

        /// <summary>What UniText reads of a face's record.</summary>
        public struct FaceInfo
        {
            public int numFaces;
            public int numGlyphs;
            public int numFixedSizes;
            public int unitsPerEm;
            public bool isScalable;
            /// <summary>The face has colour glyphs (colour strikes or layers).</summary>
            public bool hasColor;
            public bool isBold;
            public bool isItalic;
            public string familyName;
        }

        /// <summary>FT_Vector: a point in font units, or in 26.6 pixels once scaled.</summary>
        public struct Vector
        {
            public nint x, y;
        }

        /// <summary>FT_Glyph_Metrics, in font units after an unscaled load, else in 26.6 pixels.</summary>
        public struct SlotMetrics
        {
            public nint width, height;
            public nint horiBearingX, horiBearingY, horiAdvance;
            public nint vertBearingX, vertBearingY, vertAdvance;
        }

        /// <summary>FT_Bitmap; pixelMode 1 is one bit per pixel, 2 a byte of coverage.</summary>
        public struct Bitmap
        {
            public uint rows, width;
            public int pitch;
            public byte* buffer;
            public ushort numGrays;
            public byte pixelMode, paletteMode;
            public IntPtr palette;
        }

        /// <summary>FT_Outline.</summary>
        public struct Outline
        {
            public short nContours, nPoints;
            public Vector* points;
            public byte* tags;
            public short* contours;
            public int flags;
        }

        /// <summary>The leading part of FT_GlyphSlotRec, up to the outline.</summary>
        public struct GlyphSlot
        {
            public IntPtr library, face, next;
            public uint glyphIndex;
            public IntPtr genericData, genericFinalizer;
            public SlotMetrics metrics;
            public nint linearHoriAdvance, linearVertAdvance;
            public Vector advance;
            public uint format;
            public Bitmap bitmap;
            public int bitmapLeft, bitmapTop;
            public Outline outline;
        }

        // FreeType writes the two records below; this side only reads them.
#pragma warning disable CS0649
        /// <summary>FT_Bitmap_Size; the ppem fields are 26.6.</summary>
        private struct BitmapSize
        {
            public short height, width;
            public nint size, xPpem, yPpem;
        }

        /// <summary>The leading part of FT_FaceRec, up to the glyph slot.</summary>
        private struct FaceRec
        {
            public nint numFaces, faceIndex, faceFlags, styleFlags, numGlyphs;
            public byte* familyName, styleName;
            public int numFixedSizes;
            public BitmapSize* availableSizes;
            public int numCharmaps;
            public IntPtr charmaps;
            public IntPtr genericData, genericFinalizer;
            public nint bboxXMin, bboxYMin, bboxXMax, bboxYMax;
            public ushort unitsPerEm;
            public short ascender, descender, height;
            public short maxAdvanceWidth, maxAdvanceHeight, underlinePosition, underlineThickness;
            public GlyphSlot* glyph;
        }
#pragma warning restore CS0649

        private struct OutlineFuncs
        {
            public delegate* unmanaged<Vector*, void*, int> moveTo;
            public delegate* unmanaged<Vector*, void*, int> lineTo;
            public delegate* unmanaged<Vector*, Vector*, void*, int> conicTo;
            public delegate* unmanaged<Vector*, Vector*, Vector*, void*, int> cubicTo;
            public int shift;
            public nint delta;
        }

        /// <summary>Where DecomposeOutline's callbacks write; count is the curves written.</summary>
        private struct OutlineSink
        {
            public float* curves;
            public int* types;
            public int maxCurves;
            public int count;
            public int* contours;
            public int* contourCount;
            public int maxContours;
            public int contourStart;
            public float x, y;
            public int status;
        }

        [DllImport(Library)]
        private static extern int FT_Init_FreeType(IntPtr* library);

        [DllImport(Library)]
        private static extern int FT_New_Face(IntPtr library, [MarshalAs(UnmanagedType.LPUTF8Str)] string path, nint faceIndex, IntPtr* face);

        [DllImport(Library)]
        private static extern int FT_New_Memory_Face(IntPtr library, byte* data, nint size, nint faceIndex, IntPtr* face);

        [DllImport(Library)]
        private static extern int FT_Done_Face(IntPtr face);

        [DllImport(Library)]
        private static extern uint FT_Get_Char_Index(IntPtr face, nuint charCode);

        [DllImport(Library)]
        private static extern int FT_Load_Glyph(IntPtr face, uint glyphIndex, int loadFlags);

        [DllImport(Library)]
        private static extern int FT_Select_Size(IntPtr face, int strikeIndex);

        [DllImport(Library)]
        private static extern int FT_Outline_Decompose(Outline* outline, OutlineFuncs* funcs, void* user);

        [DllImport(Library)]
        private static extern ushort* FT_Get_Sfnt_Table(IntPtr face, int tag);

        public static bool IsInitialized => library != IntPtr.Zero;

        /// <summary>Creates the library once; later calls do nothing.</summary>
        public static void Initialize()
        {
            lock (gate)
            {
                if (library != IntPtr.Zero)
                {
                    return;
                }
                IntPtr created;
                int error = FT_Init_FreeType(&created);
                if (error != 0)
                {
                    throw new InvalidOperationException("FT_Init_FreeType failed with error " + error);
                }
                library = created;
            }
        }

        /// <summary>Opens face <paramref name="faceIndex"/> of a font file; zero when it is no font.</summary>
        public static IntPtr NewFace(string path, int faceIndex)
        {
            IntPtr face;
            lock (gate)
            {
                return FT_New_Face(library, path, faceIndex, &face) == 0 ? face : IntPtr.Zero;
            }
        }

        /// <summary>
        /// Opens a face over font bytes, which must stay where they are until DoneFace; zero when
        /// they are no font.
        /// </summary>
        public static IntPtr NewMemoryFace(byte* data, int size, int faceIndex)
        {
            IntPtr face;
            lock (gate)
            {
                return FT_New_Memory_Face(library, data, size, faceIndex, &face) == 0 ? face : IntPtr.Zero;
            }
        }

        public static void DoneFace(IntPtr face)
        {
            lock (gate)
            {
                FT_Done_Face(face);
            }
        }

        public static FaceInfo GetFaceInfo(IntPtr face)
        {
            FaceRec* rec = (FaceRec*)face;
            return new FaceInfo
            {
                numFaces = (int)rec->numFaces,
                numGlyphs = (int)rec->numGlyphs,
                numFixedSizes = rec->numFixedSizes,
                unitsPerEm = rec->unitsPerEm,
                isScalable = (rec->faceFlags & FaceFlagScalable) != 0,
                hasColor = (rec->faceFlags & FaceFlagColor) != 0,
                isBold = (rec->styleFlags & StyleFlagBold) != 0,
                isItalic = (rec->styleFlags & StyleFlagItalic) != 0,
                familyName = Marshal.PtrToStringUTF8((IntPtr)rec->familyName),
            };
        }

        /// <summary>The vertical pixels per em of a fixed strike, rounded to whole pixels.</summary>
        public static int GetFixedSizePpem(IntPtr face, int strikeIndex)
        {
            FaceRec* rec = (FaceRec*)face;
            return (int)((rec->availableSizes[strikeIndex].yPpem + 32) >> 6);
        }

        /// <summary>
        /// The OS/2 table's weight and width classes; false, with 0 for both, when the face has
        /// no OS/2 table.
        /// </summary>
        public static bool TryGetWeightAndWidth(IntPtr face, out int weightClass, out int widthClass)
        {
            // usWeightClass and usWidthClass are the table's third and fourth 16-bit fields.
            ushort* os2 = FT_Get_Sfnt_Table(face, SfntOs2);
            weightClass = os2 == null ? 0 : os2[2];
            widthClass = os2 == null ? 0 : os2[3];
            return os2 != null;
        }

        /// <summary>The glyph the face's charmap gives a code point, 0 for none.</summary>
        public static uint GetCharIndex(IntPtr face, int codepoint)
        {
            return FT_Get_Char_Index(face, (nuint)codepoint);
        }

        /// <summary>Loads a glyph's outline into the face's slot in font units.</summary>
        public static bool LoadGlyphUnscaled(IntPtr face, uint glyphIndex)
        {
            return FT_Load_Glyph(face, glyphIndex, LoadNoScale) == 0;
        }

        /// <summary>Loads a glyph of a fixed strike into the face's slot as a bitmap.</summary>
        public static bool LoadStrikeGlyph(IntPtr face, int strikeIndex, uint glyphIndex)
        {
            return FT_Select_Size(face, strikeIndex) == 0 && FT_Load_Glyph(face, glyphIndex, LoadRender) == 0;
        }

        /// <summary>The face's glyph slot, holding the glyph loaded last.</summary>
        public static GlyphSlot* GetGlyphSlot(IntPtr face)
        {
            return ((FaceRec*)face)->glyph;
        }

        /// <summary>
        /// The loaded glyph's outline as curves in the layout PixelContourTracer writes: 8 floats
        /// each, a line or conic as x0, y0, ctrlX, ctrlY, x1, y1, 0, 0 typed 2 (a line's control
        /// point at its midpoint), a cubic as x0, y0, c1x, c1y, c2x, c2y, x1, y1 typed 3; each
        /// contour records the index of its last curve. Returns the curve count, 0 for a glyph
        /// without outline, -1 for an outline FreeType rejects, -2 when the curve budget is spent
        /// and -3 when the contour budget is.
        /// </summary>
        public static int DecomposeOutline(IntPtr face, float* curves, int* types, int maxCurves,
            int* contours, int* contourCount, int maxContours)
        {
            *contourCount = 0;
            GlyphSlot* slot = GetGlyphSlot(face);
            if (slot->format != GlyphFormatOutline)
            {
                return 0;
            }

            var sink = new OutlineSink
            {
                curves = curves,
                types = types,
                maxCurves = maxCurves,
                contours = contours,
                contourCount = contourCount,
                maxContours = maxContours,
            };
            var funcs = new OutlineFuncs
            {
                moveTo = &MoveTo,
                lineTo = &LineTo,
                conicTo = &ConicTo,
                cubicTo = &CubicTo,
            };
            int error = FT_Outline_Decompose(&slot->outline, &funcs, &sink);
            if (sink.status == 0)
            {
                CloseContour(&sink);
            }
            return sink.status != 0 ? sink.status : error != 0 ? -1 : sink.count;
        }

        [UnmanagedCallersOnly]
        private static int MoveTo(Vector* to, void* user)
        {
            OutlineSink* sink = (OutlineSink*)user;
            CloseContour(sink);
            sink->x = to->x;
            sink->y = to->y;
            return sink->status;
        }

        [UnmanagedCallersOnly]
        private static int LineTo(Vector* to, void* user)
        {
            OutlineSink* sink = (OutlineSink*)user;
            // FreeType closes a contour with a line back to its start, of zero length when the
            // last point already is the start.
            if (to->x == sink->x && to->y == sink->y)
            {
                return 0;
            }
            return AddCurve(sink, 2, (sink->x + to->x) * 0.5f, (sink->y + to->y) * 0.5f, to->x, to->y, 0f, 0f);
        }

        [UnmanagedCallersOnly]
        private static int ConicTo(Vector* control, Vector* to, void* user)
        {
            return AddCurve((OutlineSink*)user, 2, control->x, control->y, to->x, to->y, 0f, 0f);
        }

        [UnmanagedCallersOnly]
        private static int CubicTo(Vector* control1, Vector* control2, Vector* to, void* user)
        {
            return AddCurve((OutlineSink*)user, 3, control1->x, control1->y, control2->x, control2->y, to->x, to->y);
        }

        /// <summary>Writes one curve from the pen; a nonzero result stops the decomposition.</summary>
        private static int AddCurve(OutlineSink* sink, int type, float a, float b, float c, float d, float e, float f)
        {
            if (sink->count >= sink->maxCurves)
            {
                return sink->status = -2;
            }
            float* curve = sink->curves + sink->count * 8;
            curve[0] = sink->x;
            curve[1] = sink->y;
            curve[2] = a;
            curve[3] = b;
            curve[4] = c;
            curve[5] = d;
            curve[6] = e;
            curve[7] = f;
            sink->types[sink->count++] = type;
            // The curve's end point is the new pen: (x1, y1) of a conic, the last pair of a cubic.
            sink->x = type == 3 ? e : c;
            sink->y = type == 3 ? f : d;
            return 0;
        }

        private static void CloseContour(OutlineSink* sink)
        {
            if (sink->count > sink->contourStart)
            {
                if (*sink->contourCount >= sink->maxContours)
                {
                    sink->status = -3;
                    return;
                }
                sink->contours[(*sink->contourCount)++] = sink->count - 1;
            }
            sink->contourStart = sink->count;
        }
    }
}

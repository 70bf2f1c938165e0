/*
 * Declares a font load result, a glyph picked by font id and glyph id with a byte field extent,
 * and per-run variation data made of two hashes and two arrays.
 */
using HB;

namespace BelraLix
{
    public enum UniTextFontError
    {
        Success,
        InvalidFile
    }

    public struct VirtualGlyph
    {
        public int fontId;
        public uint glyphId;
        public byte fieldExtent;
    }

    internal struct VariationRunInfo
    {
        public int baseFontHash;
        public long varHash48;
        public hb_variation_t[] hbVariations;
        public int[] ftCoords;
    }
}

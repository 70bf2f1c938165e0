using System;
using UnityEngine;

namespace BelraLix;

public sealed partial class UniTextMeshGenerator
{
    /// <summary>The render mode of the current pass, whose atlas drawn rules take their tile from.</summary>
    internal UniTextRenderMode RenderMode;

    /// <summary>The text's base colour in the current pass.</summary>
    internal Color32 BaseColor;

    private void BeginPass(UniTextRenderMode mode, Color32 baseColor)
    {
        RenderMode = mode;
        BaseColor = baseColor;
    }

    /// <summary>A glyph that is none of the text's positioned glyphs (a list label's), at its pen position and baseline in layout space.</summary>
    internal void AddLooseGlyph(UniTextFontProvider fonts, in PositionedGlyph glyph, Color32 color)
    {
        GlyphAtlas atlas = GlyphAtlas.GetInstance(RenderMode);
        UniTextFont.Core font = fonts.GetFont(glyph.fontId).Runtime;
        float unit = glyph.fontSize * fonts.GetScale(glyph.fontId) / font.UnitsPerEm;
        int tileSize = GlyphAtlas.ClassifyPixelTileSize(Math.Max(32, (int)Math.Ceiling(glyph.fontSize * 1.5f)));
        GlyphAtlas.Entry entry = atlas.EnsureGlyph(font, glyph.glyphId, tileSize, PadEm);
        if (entry.metrics.width <= 0f || entry.metrics.height <= 0f) return;
        AddQuad(atlas, in entry, in glyph, unit, color);
    }
}

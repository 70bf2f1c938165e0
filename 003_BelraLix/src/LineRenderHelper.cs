using System;
using UnityEngine;

namespace BelraLix;

/// <summary>
/// Draws rules that belong to the text (a table's lines) into the mesh: boxes over a unit-square tile of
/// the glyph atlas, in the text's colour, solid or dashed.
/// </summary>
internal static class LineRenderHelper
{
    private const uint RuleIndex = 1;
    private const float RulePad = 0.25f;
    private static readonly GlyphCurveCache.Segment[] rule = RuleOutline();

    /// <summary>
    /// The atlas key of the rule tile, once a font can draw the code point the pass asked for
    /// (<see cref="UniTextBuffers.RequestVirtualCodepoint"/>); otherwise logs the failure and gives -1.
    /// </summary>
    public static long RuleVarHash(UniTextBuffers buffers, UniTextFontProvider fonts, string failure)
    {
        int codepoint = buffers.virtualCodepoint != 0 ? (int)buffers.virtualCodepoint : '_';
        if (fonts != null && fonts.FontCount > 0)
        {
            int font = fonts.ResolveFont(codepoint, 0, 400, false);
            if (fonts.GetFont(font).Runtime.TryGetGlyph(codepoint, out _)) return GlyphAtlas.ShapeVarHash48(0);
        }
        Debug.LogError(failure);
        return -1;
    }

    /// <summary>A horizontal rule from x0 to x1 whose lower edge is at bottom + rise (mesh space, y up).</summary>
    public static void DrawSemanticLine(UniTextMeshGenerator gen, UniTextFontProvider fonts, float x0, float x1, float bottom, float rise,
        int cluster, long varHash, float thickness, bool dashed)
    {
        if (varHash < 0 || !(x1 > x0) || !(thickness > 0f)) return;
        GlyphAtlas atlas = GlyphAtlas.GetInstance(gen.RenderMode);
        GlyphAtlas.Entry entry = EnsureRule(atlas, varHash);
        float y0 = bottom + rise, y1 = y0 + thickness;
        float dash = dashed ? 3f * thickness : x1 - x0, gap = 2f * thickness;
        for (float x = x0; x < x1; x += dash + gap)
            gen.AddBox(atlas, in entry, x, Math.Min(x1, x + dash), y0, y1, gen.BaseColor, cluster);
    }

    /// <summary>A vertical rule centred on x from topY down to bottomY (mesh space, y up).</summary>
    public static void DrawVerticalSemanticLine(UniTextMeshGenerator gen, UniTextFontProvider fonts, float x, float topY, float bottomY,
        int cluster, long varHash, float thickness, bool dashed)
    {
        if (varHash < 0 || !(topY > bottomY) || !(thickness > 0f)) return;
        GlyphAtlas atlas = GlyphAtlas.GetInstance(gen.RenderMode);
        GlyphAtlas.Entry entry = EnsureRule(atlas, varHash);
        float x0 = x - thickness * 0.5f, x1 = x + thickness * 0.5f;
        float dash = dashed ? 3f * thickness : topY - bottomY, gap = 2f * thickness;
        for (float y = topY; y > bottomY; y -= dash + gap)
            gen.AddBox(atlas, in entry, x0, x1, Math.Max(bottomY, y - dash), y, gen.BaseColor, cluster);
    }

    // The rule's tile: a unit square, baked once per atlas.
    private static GlyphAtlas.Entry EnsureRule(GlyphAtlas atlas, long varHash)
    {
        var data = new GlyphCurveCache.GlyphCurveData { bboxMaxX = 1f, bboxMaxY = 1f, advanceX = 1f, designWidth = 1, designHeight = 1 };
        var metrics = new GlyphMetrics(1f, 1f, 0f, 1f, 1f);
        return atlas.EnsureGlyph(varHash, RuleIndex, 0, in data, rule, 32, 1f, 1f, in metrics, 0, 0, RulePad);
    }

    private static GlyphCurveCache.Segment[] RuleOutline()
    {
        // Clockwise: top edge, right, bottom, left.
        float[] x = { 0f, 1f, 1f, 0f, 0f }, y = { 1f, 1f, 0f, 0f, 1f };
        var segments = new GlyphCurveCache.Segment[4];
        for (int i = 0; i < 4; i++)
            segments[i] = new GlyphCurveCache.Segment
            {
                p0x = x[i], p0y = y[i], p1x = 0.5f * (x[i] + x[i + 1]), p1y = 0.5f * (y[i] + y[i + 1]), p2x = x[i + 1], p2y = y[i + 1],
                channelMask = 7, rasterFlags = 2,
            };
        return segments;
    }
}

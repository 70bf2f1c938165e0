/*
 * Turns list-item parameters into indent levels and labels, then draws each label beside its
 * laid-out line. Each apply pass clears the item list in BeforeApply. OnApply then parses one
 * item's parameter, fills its range with the level plus one and records where the item starts
 * along with its label. After the mesh generator's main pass, DrawLabels finds the line that
 * begins at each recorded start and shapes the label into loose glyphs in the indent. The draw
 * pass therefore uses the items from the most recent apply.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace BelraLix;

/// <summary>
/// Lays out the list items of <see cref="LatexListRule"/>: each item's lines are indented by its level and its
/// first line gets a label in the indent, right-aligned before the text. The parameter is <c>level</c> for an
/// itemize item, <c>level,number</c> for an enumerate item and <c>level,-1,label</c> for an item with its own
/// label; the labels by level are LaTeX's (•, –, ∗, · and 1., (a), i., A.).
/// </summary>
[Serializable]
[TypeGroup("Layout", 5)]
[TypeDescription("Indents list items and draws their bullets or numbers.")]
public class ListModifier : PooledAttributeModifier<byte>
{
    /// <summary>The key the slots are kept under: the innermost item's level plus one, 0 outside any list.</summary>
    public const string Key = "list";
    /// <summary>Indent per list level, in em.</summary>
    public const float IndentEm = 1.5f;
    /// <summary>Space between a label and its item's text, in em.</summary>
    public const float LabelSeparationEm = 0.5f;

    /// <summary>
    /// Itemize labels are picked by level modulo four, so level 4 reuses the bullet of level 0.
    /// </summary>
    private static readonly string[] Bullets = { "\u2022", "\u2013", "\u2217", "\u00B7" };

    private readonly List<Item> items = new List<Item>();
    /// <summary>
    /// The delegate is cached so that Unsubscribe gets the same delegate instance that Subscribe
    /// was given.
    /// </summary>
    private Action drawCallback;

    protected sealed override string AttributeKey => Key;

    protected override void OnEnable()
    {
        base.OnEnable();
        drawCallback ??= DrawLabels;
        uniText.MeshGenerator.onMainPassComplete.Subscribe(drawCallback);
    }

    protected override void OnDisable()
    {
        uniText.MeshGenerator.onMainPassComplete.Unsubscribe(drawCallback);
        base.OnDisable();
    }

    protected override void BeforeApply() => items.Clear();

    protected override void OnApply(in RangeApplyContext context)
    {
        ReadOnlySpan<char> parameter = context.Parameters.text;
        int skip = ParameterTokenizer.Next(parameter, ',', out ReadOnlySpan<char> token);
        // A missing, non-numeric or negative level drops the item, so its range gets no fill and
        // no label.
        if (!int.TryParse(token.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int level) || level < 0) return;
        int number = 0;
        string label = null;
        if (skip < parameter.Length)
        {
            parameter = parameter.Slice(skip);
            skip = ParameterTokenizer.Next(parameter, ',', out token);
            int.TryParse(token.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out number);
            // Only a negative number with more text after it carries its own label, and everything
            // after that comma is decoded as the label.
            if (number < 0 && skip < parameter.Length) label = ParameterTokenizer.Decode(parameter.Slice(skip));
        }
        // A number of 0 (an unparsable one parses as 0) or a negative one without a label falls
        // back to the level's bullet.
        label ??= number > 0 ? Number(level, number) : Bullets[level % Bullets.Length];
        TextRange range = context.Segment.Range;
        // The level is stored plus one so that 0 can mean outside any list, and levels above 254
        // clamp to 255.
        attribute.FillRange(range, (byte)Math.Min(byte.MaxValue, level + 1));
        items.Add(new Item { start = range.start, label = label });
    }

    /// <summary>LaTeX's enumerate labels: 1. then (a) then i. then A.</summary>
    private static string Number(int level, int number) => (level % 4) switch
    {
        0 => number.ToString(CultureInfo.InvariantCulture) + ".",
        1 => "(" + Letters(number, 'a') + ")",
        2 => Roman(number) + ".",
        _ => Letters(number, 'A') + ".",
    };

    private static string Letters(int number, char first)
    {
        string text = "";
        // This is bijective base 26, built from the last letter to the first: 1 gives a, 26 gives
        // z, 27 gives aa and 28 gives ab.
        for (; number > 0; number = (number - 1) / 26) text = (char)(first + (number - 1) % 26) + text;
        return text;
    }

    private static string Roman(int number)
    {
        string[] tens = { "", "x", "xx", "xxx", "xl", "l", "lx", "lxx", "lxxx", "xc" };
        string[] ones = { "", "i", "ii", "iii", "iv", "v", "vi", "vii", "viii", "ix" };
        // Hundreds become repeated c, and tens and ones come from the tables, so 14 gives x plus
        // iv, which is xiv.
        return new string('c', number / 100) + tens[number / 10 % 10] + ones[number % 10];
    }

    // Each item's label goes before the first line that starts at the item.
    private void DrawLabels()
    {
        UniTextFontProvider fonts = uniText.TextProcessor.Fonts;
        if (fonts == null || items.Count == 0) return;
        UniTextMeshGenerator generator = uniText.MeshGenerator;
        PooledArrayAttribute<Color32?> colors = buffers.GetAttributeData<PooledArrayAttribute<Color32?>>(AttributeKeys.Color);
        foreach (Item item in items)
        {
            for (int l = 0; l < buffers.lines.count; l++)
            {
                TextLine line = buffers.lines[l];
                if (line.range.start != item.start || line.glyphCount == 0) continue;
                PositionedGlyph head = buffers.positionedGlyphs.data[line.glyphStart];
                // The glyph whose cluster is the item's start is used, so the label takes that
                // glyph's font and size, with the line's first glyph as the fallback.
                for (int g = line.glyphStart; g < line.glyphStart + line.glyphCount; g++)
                    if (buffers.positionedGlyphs.data[g].cluster == item.start) head = buffers.positionedGlyphs.data[g];
                Color32 color = colors != null && item.start < colors.Count && colors[item.start].HasValue ? colors[item.start].Value : generator.BaseColor;
                DrawLabel(generator, fonts, item.label, line, head, color);
                // Only the first line that starts at the item gets a label.
                break;
            }
        }
    }

    private void DrawLabel(UniTextMeshGenerator generator, UniTextFontProvider fonts, string label, in TextLine line, in PositionedGlyph head,
        Color32 color)
    {
        var glyphs = new List<PositionedGlyph>();
        float width = 0f;
        for (int i = 0; i < label.Length; i += char.IsSurrogatePair(label, i) ? 2 : 1)
        {
            int codepoint = char.ConvertToUtf32(label, i);
            // The fallback starts from the head glyph's font and keeps its weight and italic, and
            // code points that no font can draw are skipped.
            int fontId = fonts.ResolveFont(codepoint, head.fontId, fonts.GetFont(head.fontId).Runtime.Weight, fonts.GetFont(head.fontId).Runtime.IsItalic);
            UniTextFont.Core font = fonts.GetFont(fontId).Runtime;
            if (!font.TryGetGlyph(codepoint, out uint glyphId)) continue;
            float advance = font.GetAdvance(glyphId) * head.fontSize * fonts.GetScale(fontId) / font.UnitsPerEm;
            glyphs.Add(new PositionedGlyph { fontId = fontId, glyphId = glyphId, cluster = head.cluster, line = head.line,
                left = width, baseline = line.baseline, advance = advance, fontSize = head.fontSize, invisible = codepoint == ' ' });
            width += advance;
        }
        float separation = LabelSeparationEm * head.fontSize;
        // Left to right, the label ends one separation before the line's left edge: left 30, size
        // 20 (so separation 10) and width 15 give x = 5. Right to left, it starts one separation
        // past the right edge.
        float x = line.IsRtl ? line.left + line.width + separation : line.left - separation - width;
        foreach (PositionedGlyph glyph in glyphs)
        {
            PositionedGlyph placed = glyph;
            placed.left += x;
            // Spaces count toward the width but add no glyph.
            if (!placed.invisible) generator.AddLooseGlyph(fonts, in placed, color);
        }
    }

    private struct Item
    {
        public int start;
        public string label;
    }
}

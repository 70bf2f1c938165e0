using System;
using System.Collections.Generic;
using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// A line drawn along the glyphs of its ranges, such as an underline or a strikethrough: one
    /// line per run of marked glyphs on a text line, at the height <see cref="GetLineOffset"/>
    /// gives above the baseline. Its parameter is <c>style,thickness,offset,_,color</c>: solid,
    /// dashed or wavy (an unknown style draws solid); the thickness (0 takes the font's underline
    /// thickness); an offset upward; and a colour, or <c>inherit</c> for the glyphs' own.
    /// </summary>
    [Serializable]
    [GenerateParameters]
    public abstract partial class BaseLineModifier : PooledAttributeModifier<byte>
    {
        public enum LineStyle : byte
        {
            Solid = 0,
            Dashed = 1,
            Wavy = 2,
        }

        private const uint RuleIndex = 1;
        private const float RulePad = 0.25f;
        private static readonly GlyphCurveCache.Segment[] rule = RuleOutline();

        [NonSerialized] private readonly List<Line> ranges = new List<Line>();
        [NonSerialized] private Action drawCallback;

        [StateProperty(nameof(MarkMeshDirty)), Tooltip("Solid, dashed or wavy."), Parameter, Essential]
        [SerializeField] LineStyle style;
        [StateProperty(nameof(MarkMeshDirty)), Tooltip("Thickness of the line; 0 takes the font's underline thickness."), Parameter]
        [SerializeField] UnitValue thickness;
        [StateProperty(nameof(MarkMeshDirty)), Tooltip("Moves the line up (down when negative)."), Parameter]
        [SerializeField] UnitValue offset;
        [StateProperty(nameof(MarkMeshDirty)), Tooltip("The line's colour, or inherit for the colour of its glyphs."), Parameter]
        [SerializeField] string color = "inherit";

        /// <summary>The line's centre above the baseline in pixels, from the face's metrics at the scale (pixels per design unit).</summary>
        protected abstract float GetLineOffset(FaceInfo faceInfo, float scale);

        protected override string AttributeKey => GetType().Name;

        protected override void OnEnable()
        {
            base.OnEnable();
            drawCallback ??= Draw;
            uniText.MeshGenerator.onMainPassComplete.Subscribe(drawCallback);
        }

        protected override void OnDisable()
        {
            uniText.MeshGenerator.onMainPassComplete.Unsubscribe(drawCallback);
            attribute?.ClearAll();
            base.OnDisable();
        }

        protected override void BeforeApply() => ranges.Clear();

        protected override void OnApply(in RangeApplyContext context)
        {
            if (ranges.Count == byte.MaxValue) return;
            string tint = Param.Color.Resolve(this, in context);
            ranges.Add(new Line
            {
                style = Param.Style.Resolve(this, in context),
                thickness = Param.Thickness.Resolve(this, in context),
                offset = Param.Offset.Resolve(this, in context),
                inherit = string.IsNullOrEmpty(tint) || tint.EqualsIgnoreCase("inherit"),
                color = ColorUtility.TryParseHtmlString(tint, out UnityEngine.Color parsed) ? parsed : UnityEngine.Color.white,
            });
            attribute.FillRange(context.Segment.Range, (byte)ranges.Count);
        }

        // Each run of glyphs of one range on one line gets its line, left to right in the mesh.
        private void Draw()
        {
            UniTextMeshGenerator generator = uniText.MeshGenerator;
            UniTextFontProvider fonts = uniText.TextProcessor.Fonts;
            if (fonts == null || attribute == null || ranges.Count == 0) return;
            PooledArrayAttribute<Color32?> colors = buffers.GetAttributeData<PooledArrayAttribute<Color32?>>(AttributeKeys.Color);
            for (int l = 0; l < buffers.lines.count; l++)
            {
                TextLine line = buffers.lines[l];
                for (int g = line.glyphStart; g < line.glyphStart + line.glyphCount;)
                {
                    ref PositionedGlyph first = ref buffers.positionedGlyphs.data[g];
                    byte slot = Slot(first.cluster);
                    int end = g + 1;
                    while (end < line.glyphStart + line.glyphCount && Slot(buffers.positionedGlyphs.data[end].cluster) == slot) end++;
                    if (slot != 0) DrawRun(generator, fonts, colors, ranges[slot - 1], g, end);
                    g = end;
                }
            }
        }

        private byte Slot(int cluster) => cluster < attribute.Count ? attribute[cluster] : (byte)0;

        private void DrawRun(UniTextMeshGenerator generator, UniTextFontProvider fonts, PooledArrayAttribute<Color32?> colors,
            in Line settings, int from, int to)
        {
            // The line spans the run's visible glyphs: white space at its ends takes none.
            float left = float.MaxValue, right = float.MinValue;
            for (int g = from; g < to; g++)
            {
                ref PositionedGlyph glyph = ref buffers.positionedGlyphs.data[g];
                if (glyph.invisible) continue;
                left = Math.Min(left, glyph.left);
                right = Math.Max(right, glyph.left + glyph.advance);
            }
            if (!(right > left)) return;
            ref PositionedGlyph head = ref buffers.positionedGlyphs.data[from];
            FaceInfo face = fonts.GetFont(head.fontId).FaceInfo;
            float scale = head.fontSize * fonts.GetScale(head.fontId) / face.unitsPerEm;
            float stroke = settings.thickness.value > 0f ? Pixels(settings.thickness, head.fontSize) : face.underlineThickness * scale;
            if (!(stroke > 0f)) stroke = Math.Max(1f, head.fontSize / 16f);
            float centre = generator.offsetY - head.baseline + GetLineOffset(face, scale) + Pixels(settings.offset, head.fontSize);
            Color32 tint = settings.inherit
                ? colors != null && head.cluster < colors.Count && colors[head.cluster].HasValue ? colors[head.cluster].Value : (Color32)uniText.color
                : (Color32)settings.color;

            float x0 = generator.offsetX + left, x1 = generator.offsetX + right;
            if (settings.style == LineStyle.Wavy && DrawWave(generator, fonts.GetFont(head.fontId).FontDataHash, face.unitsPerEm, stroke / scale,
                    x0, x1, centre, stroke, tint, head.cluster)) return;
            GlyphAtlas atlas = GlyphAtlas.GetInstance(uniText.RenderMode);
            GlyphAtlas.Entry entry = EnsureRule(atlas);
            float dash = settings.style == LineStyle.Dashed ? 3f * stroke : x1 - x0, gap = 2f * stroke;
            for (float x = x0; x < x1; x += dash + gap)
                generator.AddBox(atlas, in entry, x, Math.Min(x1, x + dash), centre - stroke * 0.5f, centre + stroke * 0.5f, tint, head.cluster);
        }

        // WaveField's period tile, baked for the font in the SDF atlas, laid along the line a period
        // apart: its band is BandHeight line thicknesses high and centred on the line. False when the
        // font gives no tile, and the line is drawn solid.
        private static bool DrawWave(UniTextMeshGenerator generator, int fontDataHash, float unitsPerEm, float thicknessDesign,
            float x0, float x1, float centre, float stroke, Color32 tint, int cluster)
        {
            WaveField.Ensure(fontDataHash, thicknessDesign, unitsPerEm);
            GlyphAtlas atlas = GlyphAtlas.GetInstance(UniTextRenderMode.SDF);
            if (!atlas.TryGetEntry(WaveField.Key(fontDataHash), out GlyphAtlas.Entry wave)) return false;
            float band = WaveField.BandHeight * stroke, lead = WaveField.PeriodStart * band;
            for (float x = x0; x < x1; x += WaveField.PeriodWidth * band)
                generator.AddBox(atlas, in wave, x - lead, x - lead + WaveField.Aspect * band, centre - band * 0.5f, centre + band * 0.5f, tint, cluster);
            return true;
        }

        private static float Pixels(UnitValue value, float fontSize) => value.unit switch
        {
            UnitKind.Em => value.value * fontSize,
            UnitKind.Percent => value.value * fontSize / 100f,
            _ => value.value,
        };

        // The rule's tile: a unit square, baked once per atlas.
        private static GlyphAtlas.Entry EnsureRule(GlyphAtlas atlas)
        {
            var data = new GlyphCurveCache.GlyphCurveData { bboxMaxX = 1f, bboxMaxY = 1f, advanceX = 1f, designWidth = 1, designHeight = 1 };
            var metrics = new GlyphMetrics(1f, 1f, 0f, 1f, 1f);
            return atlas.EnsureGlyph(GlyphAtlas.ShapeVarHash48(0), RuleIndex, 0, in data, rule, 32, 1f, 1f, in metrics, 0, 0, RulePad);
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

        private struct Line
        {
            public LineStyle style;
            public UnitValue thickness;
            public UnitValue offset;
            public bool inherit;
            public Color color;
        }
    }
}

using System;
using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// Builds a text's mesh: one quad per shown glyph, its distance-field tile from the glyph atlas,
    /// placed at the glyph's position in the text's local space. While a glyph is current its
    /// quad's four vertices start at <see cref="faceBaseIdx"/>, and <see cref="onGlyph"/> runs so
    /// modifiers can move or tint it. Vertices run bottom-left, top-left, top-right, bottom-right.
    /// </summary>
    public sealed partial class UniTextMeshGenerator
    {
        /// <summary>Room left around a glyph's outline in its tile and quad, in ems.</summary>
        public const float PadEm = 0.125f;

        /// <summary>Slant of a made-up italic: x moves by this much per unit of height.</summary>
        private const float SyntheticSlant = 0.2126f;

        /// <summary>How much a made-up bold thickens the outline, in the distance field's units.</summary>
        private const float SyntheticBold = 0.1f;

        public readonly OrderedEvent onGlyph = new OrderedEvent();
        public readonly OrderedEvent onRebuildStart = new OrderedEvent();
        public readonly OrderedEvent onRebuildEnd = new OrderedEvent();
        public readonly OrderedEvent onMainPassComplete = new OrderedEvent();

        public Vector3[] Vertices = new Vector3[64];
        public Color32[] ColorData = new Color32[64];
        /// <summary>
        /// Per vertex: the atlas texture coordinates, the atlas page (the union record, negated and
        /// less one, on a united quad) and the ems one unit of those coordinates spans.
        /// </summary>
        public Vector4[] Uv0 = new Vector4[64];
        /// <summary>Per vertex: the uv frame's width (the page's 1), the outline thickening, the cluster and 0.</summary>
        public Vector4[] Uv1 = new Vector4[64];
        public int[] Triangles = new int[96];
        public int VertexCount;
        public int TriangleCount;

        /// <summary>The first vertex of the current glyph's quad.</summary>
        public int faceBaseIdx;
        /// <summary>The code point index of the current glyph's cluster.</summary>
        public int currentCluster;
        /// <summary>The current glyph's size relative to the text's base size.</summary>
        public float currentGlyphScale;
        /// <summary>The current glyph's pen position in local x.</summary>
        public float cursorX;
        /// <summary>The current glyph's baseline in local y.</summary>
        public float baselineY;
        /// <summary>Where layout space's origin (the content box's top-left) lies in local space.</summary>
        public float offsetX, offsetY;
        /// <summary>The content box in local space.</summary>
        public Rect RectOffset;
        /// <summary>The text's base font size in pixels.</summary>
        public float FontSize;
        /// <summary>Canvas pixels per local unit, for snapping.</summary>
        public float PixelScale = 1f;
        /// <summary>Whether a pass keeps every glyph's geometry for modifiers that read it after the pass.</summary>
        public bool captureGlyphGeometry;

        /// <summary>The quads of the last pass, one per shown glyph.</summary>
        public SdfQuad[] Quads = new SdfQuad[16];
        public int QuadCount;

        /// <summary>What one quad is: its first vertex, its paint sequence (the union links quads of one; a pass paints 0) and how it blends.</summary>
        public struct SdfQuad
        {
            public int baseIdx;
            public int sequence;
            public int cluster;
            public LayerBlend blend;
        }

        /// <summary>A colour glyph's field: the padding around its box in the tile and its box's shape.</summary>
        public struct ColorFaceField
        {
            public float padFracX;
            public float padFracY;
            public float aspect;
            public float glyphH;
            public float handle;
        }

        /// <summary>Moves the four vertices of the quad that starts at baseIdx.</summary>
        public void OffsetQuad(int baseIdx, float dx, float dy)
        {
            for (int i = baseIdx; i < baseIdx + 4; i++)
            {
                Vertices[i].x += dx;
                Vertices[i].y += dy;
            }
        }

        /// <summary>x on the canvas's pixel grid, in steps of the given pixels.</summary>
        public float SnapX(float x, float step) => Snap(x, step);

        /// <summary>y on the canvas's pixel grid, in steps of the given pixels.</summary>
        public float SnapY(float y, float step) => Snap(y, step);

        private float Snap(float value, float step)
        {
            float unit = step / (PixelScale > 0f ? PixelScale : 1f);
            return unit > 0f ? Mathf.Round(value / unit) * unit : value;
        }

        /// <summary>
        /// Builds the quads of every positioned glyph: the glyph's tile is ensured in the atlas of the
        /// mode, its box with <see cref="PadEm"/> around it becomes the quad, coloured by the colour the
        /// modifiers set or the base colour. origin is where layout space's origin lies locally.
        /// </summary>
        internal void Generate(UniTextBuffers buffers, UniTextFontProvider fonts, UniTextRenderMode mode, Vector2 origin, Rect content,
            Color32 baseColor)
        {
            onRebuildStart.Invoke();
            BeginPass(mode, baseColor);
            VertexCount = TriangleCount = QuadCount = 0;
            offsetX = origin.x;
            offsetY = origin.y;
            RectOffset = content;
            FontSize = buffers.shapingFontSize;
            GlyphAtlas atlas = GlyphAtlas.GetInstance(mode);
            PooledArrayAttribute<Color32?> colors = buffers.GetAttributeData<PooledArrayAttribute<Color32?>>(AttributeKeys.Color);

            for (int g = 0; g < buffers.positionedGlyphs.count; g++)
            {
                ref PositionedGlyph glyph = ref buffers.positionedGlyphs.data[g];
                if (glyph.invisible || glyph.fontSize <= 0f) continue;
                UniTextFont.Core font = fonts.GetFont(glyph.fontId).Runtime;
                float unit = glyph.fontSize * fonts.GetScale(glyph.fontId) / font.UnitsPerEm;
                int tileSize = GlyphAtlas.ClassifyPixelTileSize(Math.Max(32, (int)Math.Ceiling(glyph.fontSize * 1.5f)));
                GlyphAtlas.Entry entry = atlas.EnsureGlyph(font, glyph.glyphId, tileSize, PadEm);
                GlyphMetrics metrics = entry.metrics;
                if (metrics.width <= 0f || metrics.height <= 0f) continue;

                Color32 color = colors != null && glyph.cluster < colors.Count && colors[glyph.cluster].HasValue ? colors[glyph.cluster].Value : baseColor;
                AddQuad(atlas, in entry, in glyph, unit, color);

                currentCluster = glyph.cluster;
                currentGlyphScale = FontSize > 0f ? glyph.fontSize / FontSize : 1f;
                cursorX = offsetX + glyph.left;
                baselineY = offsetY - glyph.baseline;
                onGlyph.Invoke();
            }
            onMainPassComplete.Invoke();
            Unite(buffers);
            onRebuildEnd.Invoke();
        }

        private void AddQuad(GlyphAtlas atlas, in GlyphAtlas.Entry entry, in PositionedGlyph glyph, float unit, Color32 color)
        {
            GlyphMetrics metrics = entry.metrics;
            float pad = entry.padNorm * metrics.height * unit;
            float left = offsetX + glyph.left + glyph.offsetX + metrics.bearingX * unit - pad;
            float right = offsetX + glyph.left + glyph.offsetX + (metrics.bearingX + metrics.width) * unit + pad;
            float top = offsetY - glyph.baseline + glyph.offsetY + metrics.bearingY * unit + pad;
            float bottom = top - metrics.height * unit - 2f * pad;
            float baseline = offsetY - glyph.baseline;
            float slantBottom = glyph.syntheticItalic ? (bottom - baseline) * SyntheticSlant : 0f;
            float slantTop = glyph.syntheticItalic ? (top - baseline) * SyntheticSlant : 0f;
            EmitQuad(atlas, in entry, left, right, bottom, top, slantBottom, slantTop, glyph.syntheticBold ? SyntheticBold : 0f, color, glyph.cluster);
        }

        /// <summary>
        /// A shape tile's box stretched over the rect left..right by bottom..top (mesh space), with
        /// its padding around it: the quad of a decoration such as a text line.
        /// </summary>
        internal void AddBox(GlyphAtlas atlas, in GlyphAtlas.Entry entry, float left, float right, float bottom, float top, Color32 color, int cluster)
        {
            float padY = entry.padNorm * (top - bottom);
            float padX = entry.padNorm * (right - left) / entry.aspect;
            EmitQuad(atlas, in entry, left - padX, right + padX, bottom - padY, top + padY, 0f, 0f, 0f, color, cluster);
        }

        // The quad's corners in glyph units (box 0..aspect by 0..1, the padding outside it) map to
        // texels of the tile.
        private void EmitQuad(GlyphAtlas atlas, in GlyphAtlas.Entry entry, float left, float right, float bottom, float top,
            float slantBottom, float slantTop, float bold, Color32 color, int cluster)
        {
            EnsureCapacity(VertexCount + 4, TriangleCount + 6);
            SdfCore.TileTransform(entry.tileSize, entry.aspect, entry.padNorm, entry.gridHeight, entry.gridRim,
                out float scale, out float tileOffsetX, out float tileOffsetY);
            atlas.GetTileOrigin(in entry, out int tileX, out int tileY);
            float inverse = 1f / GlyphAtlas.PageSize;
            float u0 = (tileX + (-entry.padNorm + tileOffsetX) * scale) * inverse;
            float u1 = (tileX + (entry.aspect + entry.padNorm + tileOffsetX) * scale) * inverse;
            float v0 = (tileY + (-entry.padNorm + tileOffsetY) * scale) * inverse;
            float v1 = (tileY + (1f + entry.padNorm + tileOffsetY) * scale) * inverse;
            float page = entry.pageIndex;
            float ems = entry.glyphH * GlyphAtlas.PageSize / scale;

            int v = VertexCount;
            Vertices[v] = new Vector3(left + slantBottom, bottom, 0f);
            Vertices[v + 1] = new Vector3(left + slantTop, top, 0f);
            Vertices[v + 2] = new Vector3(right + slantTop, top, 0f);
            Vertices[v + 3] = new Vector3(right + slantBottom, bottom, 0f);
            Uv0[v] = new Vector4(u0, v0, page, ems);
            Uv0[v + 1] = new Vector4(u0, v1, page, ems);
            Uv0[v + 2] = new Vector4(u1, v1, page, ems);
            Uv0[v + 3] = new Vector4(u1, v0, page, ems);
            for (int i = 0; i < 4; i++)
            {
                ColorData[v + i] = color;
                Uv1[v + i] = new Vector4(1f, bold, cluster, 0f);
            }
            int t = TriangleCount;
            Triangles[t] = v;
            Triangles[t + 1] = v + 1;
            Triangles[t + 2] = v + 2;
            Triangles[t + 3] = v + 2;
            Triangles[t + 4] = v + 3;
            Triangles[t + 5] = v;
            VertexCount += 4;
            TriangleCount += 6;
            faceBaseIdx = v;
            if (QuadCount == Quads.Length) Array.Resize(ref Quads, Quads.Length * 2);
            Quads[QuadCount] = new SdfQuad { baseIdx = v, sequence = 0, cluster = cluster, blend = LayerBlend.Normal };
            QuadCount++;
        }

        private void EnsureCapacity(int vertices, int triangles)
        {
            if (Vertices.Length < vertices)
            {
                int size = Math.Max(vertices, Vertices.Length * 2);
                Array.Resize(ref Vertices, size);
                Array.Resize(ref ColorData, size);
                Array.Resize(ref Uv0, size);
                Array.Resize(ref Uv1, size);
            }
            if (Triangles.Length < triangles) Array.Resize(ref Triangles, Math.Max(triangles, Triangles.Length * 2));
        }
    }
}

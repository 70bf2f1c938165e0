using System;
using System.IO;
using System.Linq;
using BelraLix;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Tests
{
    /// <summary>The UniText component on a canvas in the stand-in host: markup, layout and glyph quads.</summary>
    public class UniTextComponentTests
    {
        const string DejaVu = "/usr/share/fonts/truetype/dejavu/";

        static readonly FontStack Fonts = new FontStack
        {
            families = new[] { new FontFamily { name = "DejaVu Sans", fonts = new[] { "DejaVuSans.ttf", "DejaVuSans-Bold.ttf" }
                .Select(f => UniTextFont.CreateFontAsset(File.ReadAllBytes(DejaVu + f), 0, out _)).ToArray() } },
        };

        static UniText Label(float width, float height, params UniTextStyle[] styles)
        {
            Host.Start();
            var canvas = new GameObject("Canvas", typeof(RectTransform)).AddComponent<Canvas>();
            var go = new GameObject("Label", typeof(RectTransform));
            go.transform.SetParent(canvas.transform, false);
            ((RectTransform)go.transform).sizeDelta = new Vector2(width, height);
            var text = go.AddComponent<UniText>();
            text.FontStack = Fonts;
            text.FontSize = 20f;
            text.StyleList.AddRange(styles);
            text.RefreshStyles();
            return text;
        }

        static UniTextStyle Tag(string name, BaseModifier modifier) => new UniTextStyle(new TagRule(name), modifier);

        static string Shown(UniText text) =>
            string.Concat(Enumerable.Range(0, text.Buffers.codepoints.count).Select(i => char.ConvertFromUtf32(text.Buffers.codepoints.data[i])));

        static string[] Lines(UniText text) => Enumerable.Range(0, text.Buffers.lines.count)
            .Select(l => text.Buffers.lines[l].range).Select(r => Shown(text).Substring(r.start, r.length)).ToArray();

        [Fact]
        public void RichText_BoldColourAndSizeTagsWrapIntoLinesOfGlyphQuads()
        {
            UniText text = Label(200f, 300f, Tag("b", new BoldModifier()), Tag("color", new ColorModifier()), Tag("size", new SizeModifier()));
            text.color = Color.white;
            text.Text = "Plain <b>bold</b> <color=#ff0000>red words</color> and <size=200%>big</size> end";
            Host.Frame();

            Assert.Equal("Plain bold red words and big end", Shown(text));
            Assert.Equal(new[] { "Plain bold red ", "words and big end" }, Lines(text));

            // One quad per visible glyph, read back from the mesh the canvas renderer holds.
            Mesh mesh = text.canvasRenderer.GetMesh();
            Vector3[] vertices = mesh.vertices;
            Color32[] colors = mesh.colors32;
            Assert.Equal(26 * 4, vertices.Length);
            string shown = Shown(text);
            Rect Quad(char c, int nth = 0)
            {
                int cluster = shown.IndexOf(c);
                for (int k = 0; k < nth; k++) cluster = shown.IndexOf(c, cluster + 1);
                int q = Enumerable.Range(0, text.MeshGenerator.QuadCount).Single(i => text.MeshGenerator.Quads[i].cluster == cluster);
                var xs = vertices.Skip(q * 4).Take(4).Select(v => v.x).ToArray();
                var ys = vertices.Skip(q * 4).Take(4).Select(v => v.y).ToArray();
                return Rect.MinMaxRect(xs.Min(), ys.Min(), xs.Max(), ys.Max());
            }
            Color32 ColorOf(string word) => colors[Enumerable.Range(0, text.MeshGenerator.QuadCount)
                .Single(i => text.MeshGenerator.Quads[i].cluster == shown.IndexOf(word)) * 4];

            Assert.Equal(new Color32(255, 0, 0, 255), ColorOf("red"));
            Assert.Equal(new Color32(255, 0, 0, 255), ColorOf("words"));
            Assert.Equal(new Color32(255, 255, 255, 255), ColorOf("Plain"));
            Assert.Equal(new Color32(255, 255, 255, 255), ColorOf("end"));
            // Bold takes the family's bold face, not a thickened regular one.
            PositionedGlyph b = Enumerable.Range(0, text.Buffers.positionedGlyphs.count).Select(i => text.Buffers.positionedGlyphs.data[i]).First(g => g.cluster == shown.IndexOf("bold"));
            Assert.Equal(1, b.fontId);
            Assert.False(b.syntheticBold);
            // The i of "big" at 200 % is twice the height of Plain's; its line is taller and sits below.
            Assert.Equal(2f * Quad('i', 0).height, Quad('i', 1).height, 2);
            Assert.True(Quad('w').yMax < Quad('P').yMin);
            TextLine first = text.Buffers.lines[0], second = text.Buffers.lines[1];
            Assert.True(second.bottom - second.top > 1.5f * (first.bottom - first.top));
            // Lines start at the rect's left edge, and the words of a line follow in order.
            Assert.True(Quad('P').xMin < Quad('b').xMin && Quad('b').xMin < Quad('r').xMin);
            Assert.Equal(0f, first.left);
            Assert.Equal(0f, second.left);
        }
    }
}

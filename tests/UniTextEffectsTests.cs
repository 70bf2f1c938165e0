/*
 * Each test builds a label through Label: a canvas child of the given size, using DejaVu Sans at
 * size 20, with tag styles such as <wave> bound to modifiers. It sets Text, runs one or more host
 * frames so the label rebuilds, and reads back what was produced. That means the canvas renderer's
 * mesh vertices, colours and uvs, the mesh generator's quads, and the shaping buffers. Glyphs are
 * found by cluster, their index in the markup-free codepoints, and QuadOf maps a cluster to its
 * four mesh corners. The glyph union test calls the union stages directly in their order: Gather,
 * Plan, Link, Write, Assign, then the union table.
 */
using System;
using System.IO;
using System.Linq;
using BelraLix;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Tests
{
    /// <summary>UniText's glyph effects, baseline effects, truncation, marquee and reveal on the stand-in's player loop.</summary>
    public class UniTextEffectsTests
    {
        /// <summary>
        /// The fonts are read from this system directory, so the DejaVu files must exist there.
        /// File.ReadAllBytes throws otherwise.
        /// </summary>
        const string DejaVu = "/usr/share/fonts/truetype/dejavu/";

        /// <summary>
        /// One family holding one font asset made from the TTF bytes. The out value is discarded.
        /// </summary>
        static FontStack Fonts() => new FontStack
        {
            families = new[] { new FontFamily { name = "DejaVu Sans", fonts = new[] { UniTextFont.CreateFontAsset(File.ReadAllBytes(DejaVu + "DejaVuSans.ttf"), 0, out _) } } },
        };

        static UniText Label(float width, float height, params UniTextStyle[] styles)
        {
            // Host.Start with no scene gives each label a fresh host before the canvas is made.
            Host.Start();
            var canvas = new GameObject("Canvas", typeof(RectTransform)).AddComponent<Canvas>();
            var go = new GameObject("Label", typeof(RectTransform));
            go.transform.SetParent(canvas.transform, false);
            ((RectTransform)go.transform).sizeDelta = new Vector2(width, height);
            var text = go.AddComponent<UniText>();
            text.FontStack = Fonts();
            text.FontSize = 20f;
            text.StyleList.AddRange(styles);
            // Styles are added before RefreshStyles so that their tags apply to the text set
            // afterwards.
            text.RefreshStyles();
            return text;
        }

        /// <summary>
        /// Markup such as &lt;name&gt; or &lt;name=argument&gt; applies the modifier to the range
        /// the tag encloses.
        /// </summary>
        static UniTextStyle Tag(string name, BaseModifier modifier) => new UniTextStyle(new TagRule(name), modifier);

        static string Shown(UniText text) =>
            string.Concat(Enumerable.Range(0, text.Buffers.codepoints.count).Select(i => char.ConvertFromUtf32(text.Buffers.codepoints.data[i])));

        /// <summary>The mesh's quad of the glyph at the cluster: its four corners, read back from the canvas renderer.</summary>
        static Vector3[] QuadOf(UniText text, int cluster)
        {
            // First throws when no quad has the cluster, as for a space. Quad q owns vertices 4q
            // to 4q+3 of the renderer's mesh.
            int q = Enumerable.Range(0, text.MeshGenerator.QuadCount).First(i => text.MeshGenerator.Quads[i].cluster == cluster);
            return text.canvasRenderer.GetMesh().vertices.Skip(q * 4).Take(4).ToArray();
        }

        /// <summary>
        /// The mean of the corners' x and y.
        /// </summary>
        static Vector2 CenterOf(Vector3[] quad) => new Vector2(quad.Average(v => v.x), quad.Average(v => v.y));

        [Fact]
        public void GlyphEffects_WaveAndShakeMoveTheirGlyphsFrameByFrameAndLeaveTheRestStill()
        {
            UniText text = Label(400f, 100f, Tag("wave", new WaveModifier()), Tag("shake", new ShakeModifier()),
                Tag("bounce", new BounceModifier()), Tag("pendulum", new PendulumModifier()));
            text.Text = "ab <wave>cd</wave> <shake>ef</shake> <pendulum>g</pendulum>";
            // The first frame builds the mesh, and its quads serve as the starting positions.
            Host.Frame();
            string shown = Shown(text);
            // In the shown string "ab cd ef g", a is cluster 0, c is 3, d is 4, e is 6 and g is 9.
            int c = shown.IndexOf('c'), d = shown.IndexOf('d'), e = shown.IndexOf('e'), a = shown.IndexOf('a'), g = shown.IndexOf('g');
            Vector3[] a0 = QuadOf(text, a), c0 = QuadOf(text, c), d0 = QuadOf(text, d), e0 = QuadOf(text, e), g0 = QuadOf(text, g);

            // Seven frames later the same quads are read again.
            Host.Frames(7);
            Vector3[] a1 = QuadOf(text, a), c1 = QuadOf(text, c), d1 = QuadOf(text, d), e1 = QuadOf(text, e), g1 = QuadOf(text, g);
            // Plain glyphs stay; the wave moves its glyphs up or down only, each by its own phase.
            Assert.Equal(a0, a1);
            Assert.Equal(c0[0].x, c1[0].x, 3);
            Assert.NotEqual(c0[0].y, c1[0].y);
            // Glyphs c and d must move by different amounts, so the offset depends on the cluster.
            Assert.NotEqual(c1[0].y - c0[0].y, d1[0].y - d0[0].y, 3);
            // Wave's y is sin(phase * 3 + cluster * 0.5) * 3 above the glyph's place.
            float phase = text.PhaseTime;
            // The same characters without tags keep their clusters, so c's rest quad comes from a
            // rebuild. The phase was read first, and only arrays captured earlier are compared.
            // With c = 3 the expected lift is sin(3·phase + 1.5)·3.
            Vector3[] still = QuadOf(Rebuilt(text, "ab cd ef g"), c);
            Assert.Equal(Mathf.Sin(phase * 3f + c * 0.5f) * 3f, c1[0].y - still[0].y, 3);
            // Shake jitters the quad; the pendulum turns it about the middle of its top edge.
            Assert.NotEqual(CenterOf(e0), CenterOf(e1));
            Assert.NotEqual(g0[0].x, g1[0].x);
            // The distance from corner 0 to corner 1 is unchanged, so the pendulum turned the quad
            // without stretching it.
            Assert.Equal((g1[1] - g1[0]).magnitude, (g0[1] - g0[0]).magnitude, 3);
        }

        // The same label with other text, rebuilt now.
        static UniText Rebuilt(UniText text, string plain)
        {
            // One frame applies the new text before the label is returned.
            text.Text = plain;
            Host.Frame();
            return text;
        }

        [Fact]
        public void GlyphEffects_StandStillWhileTheGameClockIsPaused()
        {
            UniText text = Label(400f, 100f, Tag("wave", new WaveModifier()), Tag("float", new FloatModifier()), Tag("spin", new SpinModifier()));
            var log = new System.Collections.Generic.List<string>();
            // Unlike the other log hooks, this one records every message, including plain logs.
            Application.logMessageReceived += (m, st, t) => log.Add(t + ": " + m + st);
            text.Text = "<wave>ab</wave><float>cd</float><spin>ef</spin>";
            Host.Frames(2);
            Assert.True(log.Count == 0, string.Join("\n", log));
            Vector3[] before = text.canvasRenderer.GetMesh().vertices;
            // Time.timeScale is global. The finally block restores it even when the assert fails,
            // so a failed run does not freeze effects in later tests.
            Time.timeScale = 0f;
            try
            {
                Host.Frames(5);
                Assert.Equal(before, text.canvasRenderer.GetMesh().vertices);
            }
            finally
            {
                Time.timeScale = 1f;
            }
            Host.Frames(3);
            // Three frames after time resumes, the effects move the mesh again.
            Assert.NotEqual(before, text.canvasRenderer.GetMesh().vertices);
        }

        [Fact]
        public void Reveal_AtHalfProgressShowsTheFirstGlyphsAndShapesTheOneAppearingThroughItsHandler()
        {
            UniText text = Label(400f, 100f);
            text.Text = "abcdefghij";
            Host.Frame();
            Vector3[] whole = text.canvasRenderer.GetMesh().vertices;

            var reveal = text.gameObject.AddComponent<UniTextReveal>();
            // On the Paused clock the reveal moves only through Progress set by hand.
            reveal.Clock = PlaybackClock.Paused;
            reveal.GlyphsPerSecond = 10f;
            reveal.GlyphDuration = 0.1f;
            reveal.Handler = new PopRevealHandler();
            Host.Frame();
            // Ten glyphs start 0.1 s apart and each takes 0.1 s, so the last starts at 0.9 and
            // ends at 1.0. Before any progress every vertex has alpha 0.
            Assert.Equal(1f, reveal.Duration, 4);
            Assert.All(text.canvasRenderer.GetMesh().colors32, c => Assert.Equal(0, c.a));

            // At 0.45 s glyphs 0-3 have settled, glyph 4 is half way and the rest wait.
            reveal.Progress = 0.45f;
            Host.Frame();
            Mesh mesh = text.canvasRenderer.GetMesh();
            // Each quad's alpha is read from its first vertex.
            byte[] alphas = Enumerable.Range(0, 10).Select(q => mesh.colors32[q * 4].a).ToArray();
            Assert.Equal(new byte[] { 255, 255, 255, 255, 0, 0, 0, 0, 0 }, alphas.Take(4).Concat(alphas.Skip(5)));
            Assert.InRange(alphas[4], 126, 129);
            // The four settled glyphs, vertices 0 to 15, sit exactly where the plain text put
            // them.
            Assert.Equal(whole.Take(16), mesh.vertices.Take(16));
            // Pop scales the appearing glyph about its centre by 1 + 2.7 (t - 1)^3 + 1.7 (t - 1)^2 = 1.0875.
            Vector3[] popped = mesh.vertices.Skip(16).Take(4).ToArray(), rest = whole.Skip(16).Take(4).ToArray();
            // Width is measured from corner 0 to corner 2. With t = 0.5 the comment's formula
            // gives 1 − 0.3375 + 0.425 = 1.0875, and the centre x stays put.
            Assert.Equal(1.0875f * (rest[2].x - rest[0].x), popped[2].x - popped[0].x, 2);
            Assert.Equal(CenterOf(rest).x, CenterOf(popped).x, 3);

            // On the game clock the reveal plays to its end, leaving the text as it was.
            reveal.Clock = PlaybackClock.Scaled;
            // A default host frame is 1/60 s, which the marquee test's 50/60 also relies on. So 40
            // frames carry the reveal from 0.45 to about 1.12 s, past its 1 s length.
            Host.Frames(40);
            Assert.True(reveal.IsComplete);
            Assert.Equal(whole, text.canvasRenderer.GetMesh().vertices);
            Assert.All(text.canvasRenderer.GetMesh().colors32, c => Assert.Equal(255, c.a));
        }

        [Fact]
        public void Reveal_OfATextWithoutGlyphsIsCompleteAndATextChangeReplaysOnPlay()
        {
            UniText text = Label(400f, 100f);
            var errors = new System.Collections.Generic.List<string>();
            Application.logMessageReceived += (message, _, type) => { if (type != LogType.Log) errors.Add(message); };
            // Text that is only spaces yields no glyphs. The reveal must log no warning or error,
            // report a length of 0 and count as complete at progress 1.
            text.Text = "   ";
            var reveal = text.gameObject.AddComponent<UniTextReveal>();
            Host.Frames(2);
            Assert.Empty(errors);
            Assert.Equal(0f, reveal.Duration);
            Assert.True(reveal.IsComplete);
            Assert.Equal(1f, reveal.Progress);

            text.Text = "go";
            // Play after a text change starts a new reveal. After one frame the second glyph, quad
            // 1 with its first vertex at index 4, is still transparent.
            reveal.Play();
            Host.Frame();
            Assert.False(reveal.IsComplete);
            Assert.Equal(0, text.canvasRenderer.GetMesh().colors32[4].a);
        }

        [Fact]
        public void BaselineEffects_CurveLiftsTheMiddleOfItsRangeAndArcBendsTheLineDownAtItsEnds()
        {
            // The label is 600 by 200, so nine glyphs at size 20 fit on one line with room for the
            // bends.
            UniText text = Label(600f, 200f, Tag("curve", new CurveModifier()), Tag("arc", new ArcModifier()));
            text.Text = "abcdefghi";
            Host.Frame();
            Vector3[] flat = text.canvasRenderer.GetMesh().vertices;
            // Lift is the vertical move of quad q's centre from the untagged mesh. It relies on
            // the quad order staying the same when the tags are added.
            float Lift(Vector3[] mesh, int q) => CenterOf(mesh.Skip(q * 4).Take(4).ToArray()).y - CenterOf(flat.Skip(q * 4).Take(4).ToArray()).y;

            // The bulge is 0 at the range's ends and the full height in its middle.
            text.Text = "<curve=40>abcdefghi</curve>";
            Host.Frame();
            Vector3[] curved = text.canvasRenderer.GetMesh().vertices;
            // Of the nine quads, quad 4 is the middle one and must rise close to the full 40.
            // Quads 0 and 8 rise 12 at most, and quad 2 lies between.
            Assert.InRange(Lift(curved, 4), 36f, 41f);
            Assert.InRange(Lift(curved, 0), 0f, 12f);
            Assert.InRange(Lift(curved, 8), 0f, 12f);
            Assert.True(Lift(curved, 2) > Lift(curved, 0) && Lift(curved, 2) < Lift(curved, 4));

            // An upward arc pinned at the line's start keeps the first glyph near its place and
            // lowers the later ones ever more, turning them clockwise.
            text.Text = "<arc=90>abcdefghi</arc>";
            Host.Frame();
            Vector3[] arched = text.canvasRenderer.GetMesh().vertices;
            Assert.InRange(Lift(arched, 0), -2f, 2f);
            Assert.True(Lift(arched, 8) < Lift(arched, 4) && Lift(arched, 4) < Lift(arched, 1));
            // Corner 3 of the last glyph lying below its corner 0 means the glyph is turned.
            Vector3 bottomLeft = arched[8 * 4], bottomRight = arched[8 * 4 + 3];
            Assert.True(bottomRight.y < bottomLeft.y);

            // Zero bends nothing.
            text.Text = "<curve=0>abcdefghi</curve>";
            Host.Frame();
            // A curve of 0 must reproduce the untagged mesh exactly.
            Assert.Equal(flat, text.canvasRenderer.GetMesh().vertices);
        }

        [Fact]
        public void Marquee_ScrollsAnOverflowingLineWithinItsClipAndLoopsWithCopiesAGapApart()
        {
            // The modifier is kept so its clock can be switched later.
            var marquee = new MarqueeModifier();
            UniText text = Label(100f, 40f, Tag("marquee", marquee));
            text.WordWrap = false;
            // The marquee tag takes a speed of 60 px, Loop, a 0.5 s pause and a 20 px gap. Word
            // wrap is off so the line overflows the 100 px box instead of breaking.
            text.Text = "<marquee=60px,Loop,0.5,20px>A line far too long for the box</marquee>";
            Host.Frame();
            // Quads are made only for non-space glyphs, so this is the quad count of one copy of
            // the line.
            int glyphs = Shown(text).Count(c => c != ' ');
            Rect box = text.rectTransform.rect;
            // The box clips the text, and the mesh holds the line and copies of it a period apart.
            Assert.True(text.canvasRenderer.hasRectClipping);
            Assert.Equal(box.xMin, text.canvasRenderer.clipRect.xMin, 3);
            Assert.Equal(box.xMax, text.canvasRenderer.clipRect.xMax, 3);
            // At least two copies of the line are in the mesh.
            Assert.True(text.MeshGenerator.QuadCount >= 2 * glyphs);
            float period = text.CommittedContentBounds.width + 20f;
            Vector3[] mesh = text.canvasRenderer.GetMesh().vertices;
            // The copy's first quad comes right after the line's quads, one period (content width
            // plus the 20 px gap) to the right of the first quad.
            Assert.Equal(period, mesh[glyphs * 4].x - mesh[0].x, 2);

            // It rests for the pause, then runs left at 60 px a second.
            float home = text.ScrollDisplacement.x;
            // 20 frames are a third of a second, still inside the 0.5 s pause.
            Host.Frames(20);
            Assert.Equal(home, text.ScrollDisplacement.x, 3);
            Host.Frames(30);
            float moved = home - text.ScrollDisplacement.x;
            // After 50 frames, 0.833 s, the line has run for 0.333 s at 60 px/s, which is 20 px.
            // The 2 px margin allows for frame stepping.
            Assert.InRange(moved, 60f * (50 / 60f - 0.5f) - 2f, 60f * (50 / 60f - 0.5f) + 2f);
            // The mesh moves by the same amount as the scroll displacement.
            Assert.Equal(mesh[0].x - moved, text.canvasRenderer.GetMesh().vertices[0].x, 2);

            // Paused, the line holds where it is authored to be; a line that fits stays still.
            marquee.Clock = PlaybackClock.Paused;
            Host.Frames(10);
            // Within ten paused frames the displacement returns to its home value.
            Assert.Equal(home, text.ScrollDisplacement.x, 3);
            marquee.Clock = PlaybackClock.Scaled;
            text.Text = "<marquee=60px>Short</marquee>";
            // "Short" fits the box, so after 80 frames there is no scroll and no clip rect.
            Host.Frames(80);
            Assert.Equal(Vector2.zero, text.ScrollDisplacement);
            Assert.False(text.canvasRenderer.hasRectClipping);
        }

        [Fact]
        public void Truncation_CutsAnOverflowingLineWithAnEllipsisOrAFadeAndHidesLinesBelowTheBox()
        {
            // A width of 120 with the centre pivot puts the box at x −60 to 60. The ellipsis
            // checks allow 2 px beyond the right edge.
            UniText text = Label(120f, 30f, Tag("ellipsis", new EllipsisModifier()));
            text.WordWrap = false;
            text.Text = "<ellipsis>Everything must go</ellipsis>";
            Host.Frame();
            string shown = Shown(text);
            var quads = Enumerable.Range(0, text.MeshGenerator.QuadCount).Select(q => text.MeshGenerator.Quads[q]).ToArray();
            Vector3[] mesh = text.canvasRenderer.GetMesh().vertices;
            // The glyphs kept end inside the box; the ellipsis follows them, its quad at the box's right edge at most.
            Assert.True(quads.Length < shown.Count(c => c != ' '));
            Assert.All(Enumerable.Range(0, quads.Length), q => Assert.InRange(mesh[q * 4 + 2].x, -60f, 60f + 2f));
            // The ellipsis is the last quad, with the cluster just after the last glyph kept.
            Assert.Equal(quads[^2].cluster + 1, quads[^1].cluster);
            Assert.True(mesh[(quads.Length - 1) * 4].x > mesh[(quads.Length - 2) * 4].x);
            // The last quad lies to the right of the one before it and is more than 10 px wide.
            Assert.True(mesh[(quads.Length - 1) * 4 + 2].x - mesh[(quads.Length - 1) * 4].x > 10f);

            // Wrapped into lines below a one-line box, the first line ends in the ellipsis and the rest is hidden.
            text.WordWrap = true;
            Host.Frame();
            // End is the cluster where the first wrapped line stops.
            int firstLineEnd = text.Buffers.lines[0].range.End;
            quads = Enumerable.Range(0, text.MeshGenerator.QuadCount).Select(q => text.MeshGenerator.Quads[q]).ToArray();
            // Every quad except the final ellipsis comes from the first line, and the assert on
            // line count shows the text did wrap into more lines.
            Assert.All(quads.Take(quads.Length - 1), q => Assert.True(q.cluster < firstLineEnd));
            Assert.True(text.Buffers.lines.count > 1);

            // Truncate cuts at the edge with no ellipsis, fading the last glyphs into the cut.
            var truncate = new TruncateModifier();
            // fadeLength is private, so reflection sets it to one em, 20 px at this label's size.
            typeof(TruncateModifier).GetField("fadeLength", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .SetValue(truncate, UnitValue.Em(1f));
            // The style list is replaced and refreshed so the truncate tag resolves and the
            // ellipsis tag is gone.
            text.StyleList.Clear();
            text.StyleList.Add(Tag("truncate", truncate));
            text.RefreshStyles();
            text.WordWrap = false;
            text.Text = "<truncate>Everything must go</truncate>";
            Host.Frame();
            quads = Enumerable.Range(0, text.MeshGenerator.QuadCount).Select(q => text.MeshGenerator.Quads[q]).ToArray();
            Mesh cut = text.canvasRenderer.GetMesh();
            // The first glyph stays fully opaque, while corner 2 of the last kept quad has faded
            // below alpha 40.
            Assert.Equal(255, cut.colors32[0].a);
            Assert.True(cut.colors32[(quads.Length - 1) * 4 + 2].a < 40);
            // Corner 2 of the last quad ends no more than 2 px past the box's right edge at 60.
            Assert.True(cut.vertices[(quads.Length - 1) * 4 + 2].x <= 62f);
            // shown is still the string "Everything must go", so a last cluster below its final
            // index means the line was cut before its end.
            Assert.True(quads[^1].cluster < shown.Length - 1);
        }

        // A glyph quad as the union reads it: corners bottom-left, top-left, top-right, bottom-right
        // over uv -0.2..1.2 square, em 1, the style record 0 in uv1.z.
        static void UnionQuad(Vector3[] v, Vector4[] uv0, Vector4[] uv1, Color32[] colors, int q, float x, float size, Color32 color)
        {
            // Quad q owns vertices 4q to 4q+3. The uv square spans 1.4 over size pixels, so at
            // size 14 one uv unit is 10 px.
            int b = q * 4;
            v[b] = new Vector3(x, 0f); v[b + 1] = new Vector3(x, size); v[b + 2] = new Vector3(x + size, size); v[b + 3] = new Vector3(x + size, 0f);
            uv0[b] = new Vector4(-0.2f, -0.2f, 5f, 1f); uv0[b + 1] = new Vector4(-0.2f, 1.2f, 5f, 1f);
            uv0[b + 2] = new Vector4(1.2f, 1.2f, 5f, 1f); uv0[b + 3] = new Vector4(1.2f, -0.2f, 5f, 1f);
            for (int k = 0; k < 4; k++) { uv1[b + k] = new Vector4(1f, 0f, 0f, 0f); colors[b + k] = color; }
        }

        [Fact]
        public unsafe void GlyphUnion_OverlappingQuadsOfOneStyleShareRecordsInTheUnionTable()
        {
            // a and b overlap, c stands apart and d overlaps b in another colour.
            var v = new Vector3[16]; var uv0 = new Vector4[16]; var uv1 = new Vector4[16]; var colors = new Color32[16];
            Color32 white = new Color32(255, 255, 255, 255);
            // The quads are each 14 wide, at x 0, 11, 200 and 22. So a (0–14) and b (11–25)
            // overlap by 3, and d (22–36) overlaps b by 3 in red.
            UnionQuad(v, uv0, uv1, colors, 0, 0f, 14f, white);
            UnionQuad(v, uv0, uv1, colors, 1, 11f, 14f, white);
            UnionQuad(v, uv0, uv1, colors, 2, 200f, 14f, white);
            UnionQuad(v, uv0, uv1, colors, 3, 22f, 14f, new Color32(255, 0, 0, 255));
            byte[] united = { 1 };
            var candidates = new UnionCandidate[4];
            int[] links = new int[4 * GlyphUnionBurst.MaxNeighbors], layerOf = new int[4], table = new int[16 * 2];
            // fixed pins every array so the pointers passed to the union stages stay valid for the
            // whole block.
            fixed (Vector3* pv = v) fixed (Vector4* p0 = uv0) fixed (Vector4* p1 = uv1) fixed (Color32* pc = colors) fixed (byte* pu = united)
            fixed (UnionCandidate* pcand = candidates) fixed (int* plinks = links) fixed (int* player = layerOf) fixed (int* ptable = table)
            {
                var mesh = new UnionMesh { vertices = pv, uv0 = p0, uv1 = p1, colors = pc, primaryFaces = 4, united = pu, unitedCount = 1 };
                float extent;
                // Gather reads all four faces as candidates and writes out the extent that Plan
                // and Link take.
                int count = GlyphUnionBurst.Gather(&mesh, pcand, &extent);
                Assert.Equal(4, count);
                var grid = new UnionGrid();
                // Plan fills the grid's bucket and entry counts. The arrays allocated just below
                // are sized from them, with one extra bucket start.
                GlyphUnionBurst.Plan(pcand, count, extent, player, ptable, 15, &grid);
                int[] starts = new int[grid.buckets + 1], entries = new int[grid.entries];
                fixed (int* pstart = starts) fixed (int* pentries = entries)
                {
                    var scratch = new UnionScratch { candidates = pcand, links = plinks, layerOf = player, bucketStart = pstart, bucketEntries = pentries };
                    // Link pairs candidates and returns the total size of their records in texels.
                    int texels = GlyphUnionBurst.Link(&mesh, &scratch, count, extent, &grid);
                    // a and b link to each other only: one neighbour each.
                    Assert.Equal(2 * (GlyphUnionBurst.RecordHead + GlyphUnionBurst.NeighborTexels), texels);
                    // c is too far away to overlap, and d overlaps only in another colour, so
                    // neither gets a record.
                    Assert.Equal(-1, candidates[2].record);
                    Assert.Equal(-1, candidates[3].record);
                    var records = new Vector4[texels];
                    fixed (Vector4* precords = records)
                    {
                        GlyphUnionBurst.Write(&scratch, count, precords);
                        // Write fills the records, and Assign rewrites the linked quads' uv0.z
                        // relative to a table offset of 64.
                        GlyphUnionBurst.Assign(&mesh, &scratch, count, 64);
                    }
                    // a's record holds b as its one neighbour: a's uv maps into b's at the same scale, 11 px (1.1 uv) back.
                    Vector4 map = records[GlyphUnionBurst.RecordHead];
                    Assert.Equal(1f, map.x, 4);
                    // With 10 px per uv unit, b's start at 11 px is 1.1 uv from a's, at the same
                    // scale of 1.
                    Assert.Equal(-11f / 10f, map.z, 4);
                    Assert.Equal(1f, records[0].w);
                    // The records are copied into a block of the union table, checked to be held
                    // there, then freed unpublished.
                    GlyphUnionTable.Block block = GlyphUnionTable.Allocate(records, texels);
                    Assert.True(GlyphUnionTable.Holds(block, records, texels));
                    GlyphUnionTable.FreeUnpublished(block);
                }
            }
            // The united quads carry their record's table index, negated, in uv0.z; the others keep their handle.
            Assert.Equal(-(64 + candidates[0].record + 1f), uv0[0].z);
            Assert.Equal(-(64 + candidates[1].record + 1f), uv0[4].z);
            Assert.Equal(5f, uv0[8].z);
            Assert.Equal(5f, uv0[12].z);
        }

        [Fact]
        public void GlyphUnion_JoinedArabicLettersAreLinkedAndTheirVerticesNameTheirRecords()
        {
            UniText text = Label(200f, 60f);
            // Two beh letters join in shaping, and their quads overlap.
            text.Text = "\u0628\u0628";
            Host.Frame();
            // The two joined letters' quads overlap: each carries its record's table index, negated and less one, in uv0.z.
            var uv0 = new System.Collections.Generic.List<Vector4>();
            text.canvasRenderer.GetMesh().GetUVs(0, uv0);
            // Eight vertices mean two quads.
            Assert.Equal(8, uv0.Count);
            Assert.All(uv0, uv => Assert.True(uv.z < 0f));
            Assert.NotEqual(uv0[0].z, uv0[4].z);
            // Each record, read from the union table's texture, holds the quad's page and one neighbour: the other
            // quad's page and its em scale, the 20 px font size.
            Texture table = Shader.GetGlobalTexture(ShaderIds.GlyphTable.Union);
            Vector4 Texel(int index) => System.Runtime.InteropServices.MemoryMarshal.Cast<byte, Vector4>(Gpu.Memory(table))[index];
            // In the live label a record's texel index is −z − 1. The neighbour texel follows the
            // record's head.
            int a = (int)-uv0[0].z - 1, b = (int)-uv0[4].z - 1, neighbour = GlyphUnionBurst.RecordHead + 1;
            Assert.Equal((1f, 1f), (Texel(a).w, Texel(b).w));
            // Each neighbour's x is the other quad's page, taken from that quad's head texel z.
            Assert.Equal((Texel(b).z, Texel(a).z), (Texel(a + neighbour).x, Texel(b + neighbour).x));
            Assert.Equal(20f, Texel(a + neighbour).y, 3);

            // Overlapping Latin letters stay apart: their vertices keep the atlas page.
            text.Text = "AV";
            Host.Frame();
            text.canvasRenderer.GetMesh().GetUVs(0, uv0);
            // "AV" overlaps in the same way but is not united, so every uv0.z stays at or above 0.
            Assert.All(uv0, uv => Assert.True(uv.z >= 0f));
        }

        static float QuadHeight(UniText text, int cluster)
        {
            Vector3[] quad = QuadOf(text, cluster);
            // The vertical extent of the glyph's quad.
            return quad.Max(v => v.y) - quad.Min(v => v.y);
        }

        [Fact]
        public void FontSizeMatch_ScalesEveryFontOfTheStackToTheTargetXHeightAndFontPicksAFamilyByName()
        {
            UniText text = Label(400f, 100f, Tag("font", new FontModifier()), Tag("match", new FontSizeMatchModifier()));
            text.FontStack = new FontStack
            {
                families = new[]
                {
                    new FontFamily { name = "Sans", fonts = new[] { UniTextFont.CreateFontAsset(File.ReadAllBytes(DejaVu + "DejaVuSans.ttf"), 0, out _) } },
                    new FontFamily { name = "Serif", fonts = new[] { UniTextFont.CreateFontAsset(File.ReadAllBytes(DejaVu + "DejaVuSerif.ttf"), 0, out _) } },
                },
            };
            text.Text = "x<font=Serif>x</font>";
            Host.Frame();
            PositionedGlyph sans = text.Buffers.positionedGlyphs.data[0], serif = text.Buffers.positionedGlyphs.data[1];
            Assert.NotEqual(sans.fontId, serif.fontId);
            // Serif resolves by its family name to the id the second x was set in.
            Assert.Equal(text.FontProvider.TryGetFontIdByFamilyName("Serif"), serif.fontId);
            float plain = QuadHeight(text, 0);

            // Matched on an x-height of 0.75 em, the x of either face stands 0.75 of the size tall.
            text.Text = "<match=XHeight,0.75>x<font=Serif>x</font></match>";
            Host.Frame();
            FaceInfo face = text.FontProvider.GetFont(sans.fontId).FaceInfo;
            // meanLine/unitsPerEm is the Sans x-height in em, so matching to 0.75 scales the x by
            // 0.75 divided by that ratio. For example, a ratio of 0.5 would give a growth of 1.5.
            Assert.Equal(plain * 0.75f / (face.meanLine / face.unitsPerEm), QuadHeight(text, 0), 1);
            // Precision 0 compares the two heights to whole pixels: both faces' x end up the same
            // height.
            Assert.Equal(QuadHeight(text, 0), QuadHeight(text, 1), 0);

            // An unknown family leaves the range in the stack's font and says which text asked.
            var warnings = new System.Collections.Generic.List<string>();
            Application.logMessageReceived += (message, _, type) => { if (type == LogType.Warning) warnings.Add(message); };
            text.Text = "<font=Mono>x</font>";
            Host.Frame();
            Assert.Equal(sans.fontId, text.Buffers.positionedGlyphs.data[0].fontId);
            // The warning quotes the unknown family and names the label's GameObject.
            Assert.Contains(warnings, w => w.Contains("\"Mono\"") && w.Contains("Label"));
        }

        [Fact]
        public void Lines_UnderlineAndStrikethroughRunAtTheFontsOffsetsFromTheBaseline()
        {
            UniText text = Label(400f, 100f, Tag("u", new UnderlineModifier()), Tag("s", new StrikethroughModifier()));
            text.Text = "<u>gun</u> <s>gun</s>";
            Host.Frame();
            int glyphQuads = Shown(text).Count(c => c != ' ');
            // Two extra quads follow the glyph quads, one bar for each decorated run.
            Assert.Equal(glyphQuads + 2, text.MeshGenerator.QuadCount);
            Vector3[] mesh = text.canvasRenderer.GetMesh().vertices;
            FaceInfo face = text.FontProvider.GetFont(0).FaceInfo;
            // scale turns font units into pixels at size 20. The baseline in mesh space is the
            // generator's offsetY minus the first line's baseline.
            float scale = 20f / face.unitsPerEm, baseline = text.MeshGenerator.offsetY - text.Buffers.lines[0].baseline;
            Vector2 under = CenterOf(mesh.Skip(glyphQuads * 4).Take(4).ToArray()), strike = CenterOf(mesh.Skip(glyphQuads * 4 + 4).Take(4).ToArray());
            Assert.True(face.underlineOffset < 0);
            Assert.Equal(face.underlineOffset * scale, under.y - baseline, 2);
            // When the face gives no strikethrough offset, the expected bar sits at half the mean
            // line.
            float strikeOffset = face.strikethroughOffset != 0 ? face.strikethroughOffset : face.meanLine * 0.5f;
            Assert.Equal(strikeOffset * scale, strike.y - baseline, 2);
            // Each runs under its own word.
            Assert.Equal(CenterOf(QuadOf(text, 1)).x, under.x, 0);
            Assert.Equal(CenterOf(QuadOf(text, 5)).x, strike.x, 0);
        }

        [Fact]
        public void Lines_AWavyLineIsWavePeriodsAlongItsRunWhileASolidOrUnknownStyleIsOneBar()
        {
            UniText text = Label(400f, 100f, Tag("u", new UnderlineModifier()));
            text.Text = "<u=wavy>gun</u> <u>gun</u> <u=zigzag>gun</u>";
            Host.Frame();
            int glyphQuads = Shown(text).Count(c => c != ' ');
            FaceInfo face = text.FontProvider.GetFont(0).FaceInfo;
            // A band of three underline thicknesses; a period every PeriodWidth bands along the first run.
            float step = WaveField.PeriodWidth * WaveField.BandHeight * face.underlineThickness * 20f / face.unitsPerEm;
            PositionedGlyph[] glyphs = text.Buffers.positionedGlyphs.data;
            // The run is measured from the first glyph's left edge to the third's left plus
            // advance, and a partial period rounds up. A run 2.5 steps long needs 3 periods.
            int periods = (int)Math.Ceiling((glyphs[2].left + glyphs[2].advance - glyphs[0].left) / step);
            Assert.True(periods > 1);
            // The wave's periods come after the glyphs, then one bar each for the solid run and
            // the zigzag run.
            Assert.Equal(glyphQuads + periods + 2, text.MeshGenerator.QuadCount);
            Vector3[] mesh = text.canvasRenderer.GetMesh().vertices;
            Vector2 Centre(int quad) => CenterOf(mesh.Skip(quad * 4).Take(4).ToArray());
            // Neighbouring periods' centres are one step apart, and the first bar's centre lies
            // level with the first period's.
            Assert.Equal(step, Centre(glyphQuads + 1).x - Centre(glyphQuads).x, 3);
            Assert.Equal(Centre(glyphQuads + periods).y, Centre(glyphQuads).y, 3);
            // The periods take the wave's tile, the two bars the rule's.
            Vector4[] uv = text.MeshGenerator.Uv0;
            Assert.NotEqual(uv[(glyphQuads + periods) * 4], uv[glyphQuads * 4]);
            Assert.Equal(uv[(glyphQuads + periods) * 4], uv[(glyphQuads + periods + 1) * 4]);
        }

        [Fact]
        public void Alpha_FadesItsRangeAndLeavesTheRestOpaque()
        {
            UniText text = Label(400f, 100f, Tag("alpha", new AlphaModifier()));
            text.Text = "a<alpha=0.5>b</alpha>c";
            Host.Frame();
            Color32[] colors = text.canvasRenderer.GetMesh().colors32;
            Assert.Equal(255, colors[0].a);
            // Alpha 0.5 gives 127.5, which rounds to 127 or 128.
            Assert.InRange(colors[4].a, 127, 128);
            Assert.Equal(255, colors[8].a);
        }

        [Fact]
        public void FontFeatures_TurnOffTheLigaturesOfTheirRangeOnly()
        {
            UniText text = Label(400f, 100f, Tag("feat", new FontFeatureModifier()));
            text.Text = "fi <feat=-liga>fi</feat>";
            Host.Frame();
            // In "fi fi" the first pair has clusters 0 and 1, the space is 2, and the second pair
            // has 3 and 4.
            var clusters = Enumerable.Range(0, text.Buffers.positionedGlyphs.count).Select(g => text.Buffers.positionedGlyphs.data[g].cluster).ToArray();
            // The first fi is one ligature glyph; the second stays two glyphs.
            Assert.Equal(1, clusters.Count(c => c < 2));
            Assert.Equal(2, clusters.Count(c => c >= 3));
        }
    }
}

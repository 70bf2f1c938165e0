/*
 * Builds UniText labels on a fresh canvas in the test host and checks what markup, layout and
 * meshing produce: the shown code points, the lines they wrap into, and the glyph quads in the
 * canvas renderer's mesh. Label, Fonts and Tag assemble a component, and Shown, Lines and GlyphOf
 * read its buffers back. Each test changes text or settings, then runs Host.Frame so the component
 * rebuilds before the asserts read anything. Other tests cover a file-backed document and its
 * scrolling view, a dropdown built as a scene holds it, a whole-text strikethrough, the glyph
 * atlas's global texture and the tiles of a bitmap font.
 */
using System;
using System.IO;
using System.Linq;
using BelraLix;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>The UniText component on a canvas in the stand-in host: markup, layout and glyph quads.</summary>
    public class UniTextComponentTests
    {
        /// <summary>
        /// Folder the DejaVu files are read from; Fonts appends each file name to it directly, so
        /// it has to end with a path separator.
        /// </summary>
        const string DejaVu = "/usr/share/fonts/truetype/dejavu/";

        // Made per test: the host's reset destroys the font assets of the one before.
        internal static FontStack Fonts() => new FontStack
        {
            families = new[] { new FontFamily { name = "DejaVu Sans", fonts = new[] { "DejaVuSans.ttf", "DejaVuSans-Bold.ttf" }
                .Select(f => UniTextFont.CreateFontAsset(File.ReadAllBytes(DejaVu + f), 0, out _)).ToArray() } },
        };

        /// <summary>
        /// Builds a label of the given size under a new canvas in a freshly started host, with the
        /// shared font stack at 20 units. The styles go in before RefreshStyles so their tag rules
        /// take effect for the first text set. The label has no text yet, so callers set Text and
        /// run Host.Frame before reading its buffers.
        /// </summary>
        internal static UniText Label(float width, float height, params UniTextStyle[] styles)
        {
            Host.Start();
            var canvas = new GameObject("Canvas", typeof(RectTransform)).AddComponent<Canvas>();
            var go = new GameObject("Label", typeof(RectTransform));
            go.transform.SetParent(canvas.transform, false);
            ((RectTransform)go.transform).sizeDelta = new Vector2(width, height);
            var text = go.AddComponent<UniText>();
            text.FontStack = Fonts();
            text.FontSize = 20f;
            text.StyleList.AddRange(styles);
            text.RefreshStyles();
            return text;
        }

        /// <summary>
        /// Pairs a tag rule of that name with the modifier, so the tag in the text applies it, with
        /// a value where one is given, as color=#ff0000 does below.
        /// </summary>
        static UniTextStyle Tag(string name, BaseModifier modifier) => new UniTextStyle(new TagRule(name), modifier);

        /// <summary>
        /// Rebuilds the shown string from the codepoints buffer, which holds the text with its
        /// markup taken out. ConvertFromUtf32 turns a code point above U+FFFF into two UTF-16
        /// units, so string indexes here match cluster numbers only while the text stays in the
        /// BMP, as every text in this file does.
        /// </summary>
        internal static string Shown(UniText text) =>
            string.Concat(Enumerable.Range(0, text.Buffers.codepoints.count).Select(i => char.ConvertFromUtf32(text.Buffers.codepoints.data[i])));

        /// <summary>
        /// Cuts each laid-out line's range out of Shown; a line keeps its trailing space or
        /// newline, as the expected arrays show.
        /// </summary>
        internal static string[] Lines(UniText text) => Enumerable.Range(0, text.Buffers.lines.count)
            .Select(l => text.Buffers.lines[l].range).Select(r => Shown(text).Substring(r.start, r.length)).ToArray();

        [Fact]
        public void RichText_BoldColourAndSizeTagsWrapIntoLinesOfGlyphQuads()
        {
            // A 200-wide label with rules for b, color and size; at 20 units this text wraps into
            // three lines.
            UniText text = Label(200f, 300f, Tag("b", new BoldModifier()), Tag("color", new ColorModifier()), Tag("size", new SizeModifier()));
            text.color = Color.white;
            text.Text = "Plain <b>bold</b> <color=#ff0000>red words</color> and <size=200%>big</size> end";
            // One frame lets the component parse the markup, lay out the text and build the mesh
            // that the asserts read.
            Host.Frame();

            // The tags leave no trace in the shown text: the single space between the bold and
            // colour ranges stays single.
            Assert.Equal("Plain bold red words and big end", Shown(text));
            Assert.Equal(new[] { "Plain bold red ", "words and big ", "end" }, Lines(text));

            // One quad per visible glyph, read back from the mesh the canvas renderer holds.
            Mesh mesh = text.canvasRenderer.GetMesh();
            Vector3[] vertices = mesh.vertices;
            Color32[] colors = mesh.colors32;
            // Spaces get no quad: the 32 shown characters hold 6 spaces, so 26 glyphs give 104
            // vertices, four per quad.
            Assert.Equal(26 * 4, vertices.Length);
            string shown = Shown(text);
            // Finds the quad of the nth occurrence of c (nth 0 is the first) by matching each
            // quad's cluster to that index in shown, and returns the bounding box of its four
            // vertices in mesh space, where y grows upward. Single throws if no quad, or more than
            // one, has that cluster.
            Rect Quad(char c, int nth = 0)
            {
                int cluster = shown.IndexOf(c);
                for (int k = 0; k < nth; k++) cluster = shown.IndexOf(c, cluster + 1);
                int q = Enumerable.Range(0, text.MeshGenerator.QuadCount).Single(i => text.MeshGenerator.Quads[i].cluster == cluster);
                var xs = vertices.Skip(q * 4).Take(4).Select(v => v.x).ToArray();
                var ys = vertices.Skip(q * 4).Take(4).Select(v => v.y).ToArray();
                return Rect.MinMaxRect(xs.Min(), ys.Min(), xs.Max(), ys.Max());
            }
            // Colour of the first vertex of the quad for the word's first glyph, found by cluster
            // the same way Quad does.
            Color32 ColorOf(string word) => colors[Enumerable.Range(0, text.MeshGenerator.QuadCount)
                .Single(i => text.MeshGenerator.Quads[i].cluster == shown.IndexOf(word)) * 4];

            // The colour tag covers both words, including words, which has wrapped to the second
            // line.
            Assert.Equal(new Color32(255, 0, 0, 255), ColorOf("red"));
            Assert.Equal(new Color32(255, 0, 0, 255), ColorOf("words"));
            // Outside the tag the glyphs keep text.color, white here.
            Assert.Equal(new Color32(255, 255, 255, 255), ColorOf("Plain"));
            Assert.Equal(new Color32(255, 255, 255, 255), ColorOf("end"));
            // Bold takes the family's bold face, not a thickened regular one.
            PositionedGlyph b = Enumerable.Range(0, text.Buffers.positionedGlyphs.count).Select(i => text.Buffers.positionedGlyphs.data[i]).First(g => g.cluster == shown.IndexOf("bold"));
            // The tests read fontId 1 as the second face Fonts lists and 0 as the first.
            Assert.Equal(1, b.fontId);
            Assert.False(b.syntheticBold);
            // The i of "big" at 200 % is twice the height of Plain's; its line is taller and sits below.
            Assert.Equal(2f * Quad('i', 0).height, Quad('i', 1).height, 2);
            // Mesh y grows upward, so a glyph on the second line has its top below the bottom of
            // the first line's P.
            Assert.True(Quad('w').yMax < Quad('P').yMin);
            TextLine first = text.Buffers.lines[0], second = text.Buffers.lines[1];
            // Line top and bottom grow downward, so bottom minus top is a line's height; the 200 %
            // run makes the second line more than 1.5 times as tall as the first.
            Assert.True(second.bottom - second.top > 1.5f * (first.bottom - first.top));
            // Lines start at the rect's left edge, and the words of a line follow in order.
            Assert.True(Quad('P').xMin < Quad('b').xMin && Quad('b').xMin < Quad('r').xMin);
            // With no alignment set, every line starts at x 0 of the layout.
            Assert.Equal(0f, first.left);
            Assert.Equal(0f, second.left);
        }

        internal static PositionedGlyph GlyphOf(UniText text, int cluster) => Enumerable.Range(0, text.Buffers.positionedGlyphs.count)
            .Select(i => text.Buffers.positionedGlyphs.data[i]).First(g => g.cluster == cluster);

        [Fact]
        public void Alignment_PlacesLinesAtTheStartInTheCentreAndAtTheRight()
        {
            UniText text = Label(300f, 200f, Tag("align", new AlignmentModifier()));
            // Three paragraphs: the first has no tag, the second is centred, and the third writes
            // its value with a capital R and is still right-aligned.
            text.Text = "start\n<align=center>middle</align>\n<align=Right>end</align>";
            Host.Frame();

            Assert.Equal(3, text.Buffers.lines.count);
            TextLine start = text.Buffers.lines[0], middle = text.Buffers.lines[1], end = text.Buffers.lines[2];
            Assert.Equal(0f, start.left);
            // Centred leaves equal space on both sides: a 100-wide line in the 300-wide rect
            // starts at 100.
            Assert.Equal((300f - middle.width) / 2f, middle.left, 3);
            // A right-aligned line ends at the rect's right edge, so its left is 300 less its
            // width.
            Assert.Equal(300f - end.width, end.left, 3);
            // The first glyph of end starts where its line starts, so glyph lefts and line lefts
            // share one coordinate space.
            Assert.Equal(end.left, GlyphOf(text, Shown(text).IndexOf("end")).left, 3);

            // The text's own alignment applies where no tag sets one.
            text.Alignment = HorizontalAlignment.Right;
            // Another frame lays the text out under the new alignment; the first line carries no
            // tag, so it now ends at the right edge.
            Host.Frame();
            Assert.Equal(300f - text.Buffers.lines[0].width, text.Buffers.lines[0].left, 3);
        }

        [Fact]
        public void Hebrew_LaysOutRightToLeftWithTheLatinWordLeftOfIt()
        {
            UniText text = Label(300f, 100f);
            // Four Hebrew letters, a space and a Latin word: clusters 0 to 3, 4 and 5 to 9.
            text.Text = "\u05E9\u05DC\u05D5\u05DD world";
            Host.Frame();

            TextLine line = text.Buffers.lines[0];
            // Level 1 is an odd bidi embedding level, so the first strong letter has made the
            // paragraph right-to-left.
            Assert.Equal(1, line.level);
            // Start is the right edge of a right-to-left paragraph.
            Assert.Equal(300f, line.left + line.width, 3);
            // Left edge of each cluster's glyph; the space at cluster 4 is skipped and held as 0
            // so array indexes match clusters.
            float[] x = Enumerable.Range(0, 10).Select(c => c == 4 ? 0f : GlyphOf(text, c).left).ToArray();
            // In logical order the Hebrew letters run leftward.
            Assert.True(x[0] > x[1] && x[1] > x[2] && x[2] > x[3]);
            // The Latin run still reads left to right, and its last letter lies left of the last
            // Hebrew letter, so the whole word sits left of the Hebrew.
            Assert.True(x[5] < x[6] && x[9] < x[3]);
        }

        [Fact]
        public void AutoSize_PicksTheLargestStepAtWhichTheTextFitsItsRect()
        {
            // Too long to fit 200 by 60 at the top size, so fitting has to shrink it, as the size
            // check below requires.
            const string words = "A fitted label shrinks until every line of its words fits inside the rect it was given";
            UniText text = Label(200f, 60f);
            text.AutoSize = true;
            text.MinFontSize = 8f;
            text.MaxFontSize = 40f;
            text.Text = words;
            Host.Frame();

            float size = text.CurrentFontSize;
            // The chosen size lies at least a quarter away from both the 8 and the 40 limits, so
            // neither limit decided it.
            Assert.InRange(size, 8.25f, 39.75f);
            Assert.True(text.TextProcessor.LayoutBounds.height <= 60f);
            // A second label, without auto size, set one FitSizeStep larger overflows the 60
            // height: the chosen size is the largest step that fits.
            UniText larger = Label(200f, 60f);
            larger.FontSize = size + TextProcessor.FitSizeStep;
            larger.Text = words;
            Host.Frame();
            Assert.True(larger.TextProcessor.LayoutBounds.height > 60f);

            // Tightening the letters first lets the text keep a size at least as large.
            text.FitSteps.Add(new TrackingFitStep());
            // Marks the layout dirty so the next frame runs the fit again with the tracking step
            // in the list.
            text.SetDirty(UniTextDirty.Layout);
            Host.Frame();
            Assert.True(text.CurrentFontSize >= size);
            // The height limit still holds after the refit.
            Assert.True(text.TextProcessor.LayoutBounds.height <= 60f);
        }

        [Fact]
        public void ByRule_SelectsTheMarkupOfTheRuleWithThatIdentity()
        {
            var bold = new TagRule("b");
            var color = new TagRule("color");
            // The selector's identity differs from the rule's only in letter case and still
            // matches.
            var selector = new ByRule { Identity = "TAG:b" };
            var modifier = new BoldModifier();
            Assert.Equal("tag:b", bold.Identity);
            Assert.True(selector.Matches(bold, modifier));
            Assert.False(selector.Matches(color, modifier));
            // A null rule never matches, and a selector with no identity matches nothing.
            Assert.False(selector.Matches(null, modifier));
            Assert.False(new ByRule().Matches(bold, modifier));
        }

        [Fact]
        public void DocumentLoader_ShowsALoadedFileInTheText()
        {
            UniText text = Label(300f, 200f, Tag("b", new BoldModifier()));
            string path = Path.Combine(Application.persistentDataPath, "document.txt");
            // The file goes under persistentDataPath; the source below names it by a path relative
            // to a root.
            File.WriteAllText(path, "first <b>line</b>\nsecond line");
            var source = new FileDocumentSource();
            // FromJsonOverwrite fills the source's serialized fields, as loading an asset would.
            JsonUtility.FromJsonOverwrite("{\"root\":1,\"path\":\"document.txt\"}", source);
            var loader = text.gameObject.AddComponent<UniTextDocumentLoader>();
            Rope loaded = null;
            // Loaded hands over the rope the loader produced; the test keeps it to compare with
            // the text's document.
            loader.Loaded += rope => loaded = rope;
            loader.Source = source;
            // One frame after the source is set, the document is loaded and shown.
            Host.Frame();

            Assert.Same(loaded, text.Document);
            // Tags in the file are parsed as markup, while its newline stays a shown character.
            Assert.Equal("first line\nsecond line", Shown(text));
            Assert.Equal(new[] { "first line\n", "second line" }, Lines(text));
            // Cluster 6 is the l of line, inside the b tag, so it is drawn with the bold face.
            Assert.Equal(1, GlyphOf(text, 6).fontId);

            // Setting the text again drops the document.
            text.Text = "plain";
            Host.Frame();
            Assert.Null(text.Document);
            Assert.Equal("plain", Shown(text));
        }

        [Fact]
        public void DocumentView_WheelScrollbarAndEndMoveTheShownPartAndAnOvershootSpringsBack()
        {
            UniText text = Label(200f, 100f);
            // Twenty short lines, far taller than the 100-high rect, so there is room to scroll.
            text.Text = string.Join("\n", Enumerable.Range(1, 20).Select(i => "line " + i));
            var view = new GameObject("View", typeof(RectTransform));
            // The view stays inactive while its components and serialized fields are set, and
            // wakes with them in place, as a scene load does.
            view.SetActive(false);
            view.transform.SetParent(text.canvas.transform, false);
            ((RectTransform)view.transform).sizeDelta = new Vector2(200f, 100f);
            // The label moves under the view, which then gets its scrollbar child and the view
            // component.
            text.transform.SetParent(view.transform, false);
            var bar = Ui("Scrollbar", view.transform, new Vector2(10f, 100f), typeof(Scrollbar)).GetComponent<Scrollbar>();
            var scroller = view.AddComponent<UniTextDocumentView>();
            Serialize(scroller, "verticalScrollbar", bar);
            Serialize(scroller, "scrollSensitivity", 40f);
            view.SetActive(true);
            Host.Frame();

            // The bar size check below treats the content height as MaxDocumentTop plus the
            // 100-high view.
            double max = text.MaxDocumentTop;
            Assert.InRange(max, 300.0, 500.0);
            Assert.Equal(0.0, text.DocumentTop);
            // This vertical scrollbar reads 1 at the start of the document and 0 at the end.
            Assert.Equal(1f, bar.value);
            // The thumb is the visible share: with max 400, 100 of 500 gives 0.2.
            Assert.Equal(100f / (float)(max + 100.0), bar.size, 4);
            // Top edge of the first quad in the mesh, a glyph of the first line.
            float TopOfFirstLine() => text.canvasRenderer.GetMesh().vertices.Take(4).Max(v => v.y);
            float atStart = TopOfFirstLine();

            // The end, then a wheel step back toward the start, and the bar half way.
            scroller.ScrollToEnd();
            Host.Frame();
            Assert.Equal(max, text.DocumentTop);
            Assert.Equal(0f, bar.value);
            // At the end the whole mesh is drawn max higher, since scrolling moves the content up.
            Assert.Equal(atStart + (float)max, TopOfFirstLine(), 3);
            // One wheel notch of +1 times the sensitivity 40 moves the top 40 back toward the
            // start.
            scroller.OnScroll(new PointerEventData(null) { scrollDelta = new Vector2(0f, 1f) });
            Assert.Equal(max - 40.0, text.DocumentTop, 3);
            // Setting the bar value drives DocumentTop at once, with no frame between: 0.5 maps to
            // half of max.
            bar.value = 0.5f;
            Assert.Equal(max * 0.5, text.DocumentTop, 3);

            // A wheel step past the start overshoots, drawn displaced, and the spring brings it back.
            scroller.ScrollToStart();
            // At top 0 the notch cannot scroll further, so its 40 goes into a displacement of -40
            // on y.
            scroller.OnScroll(new PointerEventData(null) { scrollDelta = new Vector2(0f, 1f) });
            Assert.Equal(0.0, text.DocumentTop);
            Assert.Equal(-40f, text.ScrollDisplacement.y);
            Host.Frame();
            // After one frame the first line is drawn lower than at rest, by less than the full
            // 40, since the spring has begun to pull it back.
            Assert.InRange(TopOfFirstLine(), atStart - 40f, atStart - 1f);
            // 120 frames let the displacement settle within 0.01 and the mesh return to its
            // resting place.
            for (int i = 0; i < 120; i++) Host.Frame();
            Assert.InRange(text.ScrollDisplacement.magnitude, 0f, 0.01f);
            Assert.Equal(atStart, TopOfFirstLine(), 1);

            // A new document starts at the top again.
            scroller.ScrollToEnd();
            // Scrolled to the end just before, so a top of 0 after SetDocument shows the reset.
            text.SetDocument(Rope.FromChars("one\ntwo".AsSpan()), true);
            Host.Frame();
            Assert.Equal(0.0, text.DocumentTop);
        }

        [Fact]
        public void Markup_AnUnclosedTagRunsToTheEndAnEscapedOrUnknownTagStaysText()
        {
            UniText text = Label(400f, 100f, Tag("b", new BoldModifier()));
            // In the C# literal one backslash precedes the first b tag and escapes it; u has no
            // rule here, and the last b tag is never closed.
            text.Text = "\\<b>not bold <u>as is</u> <b>bold to the end";
            Host.Frame();

            string shown = Shown(text);
            // The escape's backslash is dropped, the u tags stay as text, and only the last b tag
            // is taken out.
            Assert.Equal("<b>not bold <u>as is</u> bold to the end", shown);
            Assert.Equal(0, GlyphOf(text, shown.IndexOf("not")).fontId);
            Assert.Equal(0, GlyphOf(text, shown.IndexOf("as")).fontId);
            Assert.Equal(1, GlyphOf(text, shown.IndexOf("bold to")).fontId);
            Assert.Equal(1, GlyphOf(text, shown.IndexOf("end")).fontId);
        }

        // The dropdown as a scene file would hold it: a caption, an inactive list template with a
        // canvas, group and raycaster around a content rect with one item, and an inactive blocker.
        // Serialized fields are set before the objects wake, as loading a scene does.
        static void Serialize(object target, string field, object value) =>
            target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(target, value);

        /// <summary>
        /// Makes a child UI object of the given size under parent, adding each component type in
        /// order.
        /// </summary>
        static GameObject Ui(string name, Transform parent, Vector2 size, params Type[] components)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            ((RectTransform)go.transform).sizeDelta = size;
            foreach (Type type in components) go.AddComponent(type);
            return go;
        }

        /// <summary>
        /// Builds the parts a dropdown needs under an inactive root, sets the dropdown's private
        /// serialized fields, then activates the root so it wakes with them set. Options are added
        /// last, so the caption shows the first one. The event system is handed out for tests to
        /// read the selection and send events through.
        /// </summary>
        static UniTextDropdown Dropdown(out EventSystem events)
        {
            UniText caption = Label(160f, 30f);
            // The label's parent is the canvas Label made; it grows to 800 by 600 so the list and
            // the blocker fit.
            Transform canvas = caption.transform.parent;
            ((RectTransform)canvas).sizeDelta = new Vector2(800f, 600f);
            events = new GameObject("EventSystem").AddComponent<EventSystem>();
            GameObject root = Ui("Dropdown", canvas, new Vector2(160f, 30f));
            root.SetActive(false);
            caption.transform.SetParent(root.transform, false);
            // The list template carries its own canvas, group and raycaster and sits 90 below the
            // root.
            GameObject template = Ui("Template", root.transform, new Vector2(160f, 150f), typeof(Canvas), typeof(CanvasGroup), typeof(GraphicRaycaster));
            ((RectTransform)template.transform).anchoredPosition = new Vector2(0f, -90f);
            template.SetActive(false);
            GameObject content = Ui("Content", template.transform, new Vector2(160f, 150f));
            // The template's only item: a toggle with an item component, whose text field is
            // pointed at its label below.
            GameObject item = Ui("Item", content.transform, new Vector2(160f, 20f), typeof(Toggle), typeof(UniTextDropdownItem));
            UniText label = Ui("Item Label", item.transform, new Vector2(160f, 20f), typeof(UniText)).GetComponent<UniText>();
            // The item label shares the caption's font stack, since it is not built through Label.
            label.FontStack = caption.FontStack;
            Serialize(item.GetComponent<UniTextDropdownItem>(), "text", label);
            // The blocker spans the canvas and is a button with its image as target graphic; it
            // starts inactive.
            GameObject blocker = Ui("Blocker", canvas, new Vector2(800f, 600f), typeof(Canvas), typeof(GraphicRaycaster), typeof(Image), typeof(Button));
            blocker.GetComponent<Button>().targetGraphic = blocker.GetComponent<Image>();
            blocker.SetActive(false);

            var dropdown = root.AddComponent<UniTextDropdown>();
            Serialize(dropdown, "template", (RectTransform)template.transform);
            Serialize(dropdown, "blockerTemplate", blocker.GetComponent<Button>());
            Serialize(dropdown, "captionText", caption);
            Serialize(dropdown, "fadeDuration", 0.1f);
            root.SetActive(true);
            // Options go in after activation; the caption then shows option 0, as the test checks.
            dropdown.AddOptions(new[] { "640 x 480", "1280 x 720", "1920 x 1080" });
            return dropdown;
        }

        [Fact]
        public void Dropdown_APointerClickOnAnItemPicksItsOptionAndClosesTheList()
        {
            UniTextDropdown dropdown = Dropdown(out EventSystem events);
            var calls = new System.Collections.Generic.List<int>();
            // calls records each value OnValueChanged reports, in order.
            dropdown.OnValueChanged.AddListener(calls.Add);
            UniText caption = dropdown.GetComponentInChildren<UniText>();
            Assert.Equal("640 x 480", caption.Text);

            dropdown.Show();
            Host.Frame();
            Assert.True(dropdown.IsExpanded);
            // Only the shown copies are kept: their names begin with Item and a space, while the
            // template's item is named Item alone.
            UniTextDropdownItem[] items = dropdown.GetComponentsInChildren<UniTextDropdownItem>().Where(i => i.name.StartsWith("Item ")).ToArray();
            Assert.Equal(3, items.Length);
            Assert.Equal("1280 x 720", items[1].GetComponentInChildren<UniText>().Text);
            Assert.True(items[0].Toggle.isOn);
            // Opening the list selects the item of the current value in the event system.
            Assert.Same(items[0].gameObject, events.currentSelectedGameObject);
            // Item 0 sits on top: the items stack downward from it.
            Assert.True(items[0].transform.position.y > items[2].transform.position.y);

            // The click goes straight to the item through ExecuteEvents, with no raycast.
            ExecuteEvents.Execute(items[2].gameObject, new PointerEventData(events), ExecuteEvents.pointerClickHandler);
            Assert.Equal(2, dropdown.Value);
            Assert.Equal(new[] { 2 }, calls);
            Assert.Equal("1920 x 1080", caption.Text);
            // Ten frames of 0.02 make 0.2, longer than the 0.1 fadeDuration set in Dropdown, so
            // the list has finished closing.
            Host.Frames(10, 0.02f);
            Assert.False(dropdown.IsExpanded);
            // Closing hands the selection back to the dropdown.
            Assert.Same(dropdown.gameObject, events.currentSelectedGameObject);

            // Without notification the caption still follows; an index out of range is clamped.
            dropdown.SetValueWithoutNotify(1);
            Assert.Equal("1280 x 720", caption.Text);
            // 7 clamps to the last index 2 and -1 to 0; each assignment notifies, so calls gains 2
            // and then 0.
            dropdown.Value = 7;
            Assert.Equal(2, dropdown.Value);
            dropdown.Value = -1;
            Assert.Equal(0, dropdown.Value);
            Assert.Equal(new[] { 2, 2, 0 }, calls);
        }

        [Fact]
        public void Dropdown_CancelHidesTheListWithoutAChange()
        {
            UniTextDropdown dropdown = Dropdown(out EventSystem events);
            var calls = new System.Collections.Generic.List<int>();
            dropdown.OnValueChanged.AddListener(calls.Add);
            // A submit event on the dropdown opens the list and moves the selection to an item.
            ExecuteEvents.Execute(dropdown.gameObject, new BaseEventData(events), ExecuteEvents.submitHandler);
            Assert.True(dropdown.IsExpanded);
            GameObject item = events.currentSelectedGameObject;
            // Cancel is sent to that selected item, not to the dropdown.
            ExecuteEvents.Execute(item, new BaseEventData(events), ExecuteEvents.cancelHandler);
            Host.Frames(10, 0.02f);
            Assert.False(dropdown.IsExpanded);
            Assert.Equal(0, dropdown.Value);
            Assert.Empty(calls);

            // A click outside the list lands on the blocker, which hides it too.
            dropdown.Show();
            // The blocker shown for the open list is the active one whose name starts with
            // Blocker; the template blocker stays inactive and fails the activeSelf test.
            Button blocker = dropdown.transform.parent.GetComponentsInChildren<Button>().Single(b => b.name.StartsWith("Blocker") && b.gameObject.activeSelf);
            ExecuteEvents.Execute(blocker.gameObject, new PointerEventData(events), ExecuteEvents.pointerClickHandler);
            Host.Frames(10, 0.02f);
            Assert.False(dropdown.IsExpanded);
            Assert.Empty(calls);

            // Clearing the options leaves nothing to show.
            dropdown.ClearOptions();
            // With no options the value is -1, and Show leaves the list closed.
            Assert.Equal(-1, dropdown.Value);
            dropdown.Show();
            Assert.False(dropdown.IsExpanded);
        }

        [Fact]
        public void WholeText_ADashedStrikethroughCrossesTheGlyphsUntilCleared()
        {
            UniText text = Label(400f, 100f);
            text.color = new Color32(10, 200, 30, 255);
            text.Text = "Locked gun";
            Host.Frame();
            // Quads before the line is added: one per glyph of Locked gun, 9, as its one space
            // gets none.
            int glyphQuads = text.MeshGenerator.QuadCount;

            // The modifier is applied to the whole text from a settings string, with no markup in
            // Text.
            text.SetWholeText<StrikethroughModifier>("dashed,1px,0,false,inherit,true");
            Host.Frame();
            Vector3[] vertices = text.canvasRenderer.GetMesh().vertices;
            Color32[] colors = text.canvasRenderer.GetMesh().colors32;
            // The line's quads follow the glyph quads, so their first-vertex indexes start at
            // glyphQuads times four.
            var dashes = Enumerable.Range(glyphQuads, text.MeshGenerator.QuadCount - glyphQuads).Select(q => q * 4).ToArray();
            Assert.True(dashes.Length > 3);
            // Line baselines are measured downward from offsetY, so this gives the baseline in
            // mesh y, which grows upward.
            float baseline = text.MeshGenerator.offsetY - text.Buffers.lines[0].baseline;
            foreach (int v in dashes)
            {
                // Each dash is a 1 px bar (padding around it) above the baseline, in the text's colour.
                float top = vertices[v + 1].y, bottom = vertices[v].y;
                // Vertex v + 1 is taken as a dash's top and v as its bottom.
                Assert.Equal(1.5f, top - bottom, 3);
                Assert.InRange((top + bottom) / 2f - baseline, 3f, 9f);
                Assert.Equal(text.color, (Color)colors[v]);
            }
            // Dashes 3 px long with 2 px gaps run from the first glyph's pen to the last's.
            Assert.Equal(5f, vertices[dashes[1]].x - vertices[dashes[0]].x, 3);
            // The first dash starts 0.75 left of the first glyph's left edge, both taken in mesh x
            // through offsetX.
            Assert.Equal(text.MeshGenerator.offsetX + text.Buffers.positionedGlyphs.data[0].left - 0.75f, vertices[dashes[0]].x, 3);

            // An empty text under the line builds an empty mesh, without an error.
            var errors = new System.Collections.Generic.List<string>();
            // Collects any message that is not a plain log, such as a warning or an error.
            Application.logMessageReceived += (message, _, type) => { if (type != LogType.Log) errors.Add(message); };
            text.Text = "";
            Host.Frame();
            Assert.Empty(errors);
            // With no glyphs there is nothing for the line to cross, so the mesh has no quads at
            // all.
            Assert.Equal(0, text.MeshGenerator.QuadCount);

            text.Text = "Locked gun";
            text.ClearWholeText<StrikethroughModifier>();
            Host.Frame();
            // Once cleared, only the glyph quads remain: the count matches the one taken before
            // the line was added.
            Assert.Equal(glyphQuads, text.MeshGenerator.QuadCount);
        }
    
        [Fact]
        public void GlyphAtlas_PagesAreBoundAsAGlobalTextureWithItsTexelSize()
        {
            UniText text = Label(200f, 40f);
            text.Text = "Pages";
            Host.Frame();
            // The SDF atlas publishes its pages as one texture once a frame has drawn text.
            Texture pages = GlyphAtlas.GetInstance(UniTextRenderMode.SDF).PublishedTexture;
            Assert.NotNull(pages);
            Assert.Same(pages, Shader.GetGlobalTexture(ShaderIds.GlyphAtlas[(int)UniTextRenderMode.SDF]));
            // The texel-size vector follows Unity's order of 1/width, 1/height, width, height,
            // here for 1024 by 1024 pages.
            Assert.Equal(new Vector4(1f / 1024f, 1f / 1024f, 1024f, 1024f), Shader.GetGlobalVector(ShaderIds.GlyphAtlasTexelSize[(int)UniTextRenderMode.SDF]));
        }

        [Fact]
        public void BitmapStrikeFont_DrawsAtItsStrikesPixelSizeFromTilesWithItsPixels()
        {
            UniText text = Label(200f, 40f);
            text.FontStack = new FontStack { families = new[] { new FontFamily { name = "Terminus",
                fonts = new[] { UniTextFont.CreateFontAsset(File.ReadAllBytes("/usr/share/fonts/opentype/terminus/terminus-normal.otb"), 0, out _) } } } };
            // The font size is set to the strike's pixel size, so each pixel of the glyph becomes
            // one unit of the quad.
            text.FontSize = 12f;
            text.Text = "H";
            Host.Frame();

            // Terminus's 12 px strike draws 'H' 5 by 8 pixels: two stems of 8 and a bar of 3 between them.
            Vector3[] v = text.canvasRenderer.GetMesh().vertices;
            // Vertices 0 and 2 are taken as opposite corners of the single quad: 5 wide and 8
            // tall.
            Assert.Equal((5f, 8f), (v[2].x - v[0].x, v[2].y - v[0].y));
            UniTextFont.Core font = text.FontProvider.GetFont(0).Runtime;
            GlyphAtlas atlas = GlyphAtlas.GetInstance(UniTextRenderMode.SDF);
            // EnsureGlyph returns the atlas entry for the glyph the layout used, looked up by its
            // glyphId.
            GlyphAtlas.Entry entry = atlas.EnsureGlyph(font, text.Buffers.positionedGlyphs.data[0].glyphId, 32, 0f);
            // Its tile holds those 19 pixels inside the edge (above 0.5; 1 is the clear value around the glyph).
            int inked = 0;
            // Counts texels of the tile's first channel strictly between 0.5 and 1: 8 + 8 + 3 = 19
            // for the two stems and the bar.
            for (int y = 0; y < entry.tileSize; y++)
                for (int x = 0; x < entry.tileSize; x++) inked += UniTextTests.TileTexel(atlas, entry, x, y)[0] is > 0.5f and < 1f ? 1 : 0;
            Assert.Equal(19, inked);
        }
}
}

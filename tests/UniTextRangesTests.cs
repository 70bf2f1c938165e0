/*
 * Tests that drive UniText labels through the Host frame loop and assert what they lay out, draw
 * and register. Most tests build a label with Label, set Text, advance frames, then read glyph
 * pens, mesh quads and colours, child objects or semantic entries. The interactive tests add
 * LinkLabel's event system and input actions and move a pointer with InputStandIn. A Host.Frame()
 * call sits between each change and its assertion so the label rebuilds before it is checked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BelraLix;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>UniText's interactive ranges, timeline driving, semantics, decorations and inline media on the stand-in host.</summary>
    public class UniTextRangesTests
    {
        /// <summary>
        /// Font file read from disk by every label; a test fails at File.ReadAllBytes if it is
        /// absent.
        /// </summary>
        const string DejaVu = "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf";

        /// <summary>
        /// Builds a label of the given size under a new Canvas, using one DejaVu font at 20 px and
        /// the given styles; returns it before any frame has run.
        /// </summary>
        static UniText Label(float width, float height, params UniTextStyle[] styles)
        {
            // The Host must be started before any GameObject is created.
            Host.Start();
            var canvas = new GameObject("Canvas", typeof(RectTransform)).AddComponent<Canvas>();
            var go = new GameObject("Label", typeof(RectTransform));
            go.transform.SetParent(canvas.transform, false);
            ((RectTransform)go.transform).sizeDelta = new Vector2(width, height);
            var text = go.AddComponent<UniText>();
            text.FontStack = new FontStack
            {
                families = new[] { new FontFamily { name = "DejaVu Sans", fonts = new[] { UniTextFont.CreateFontAsset(File.ReadAllBytes(DejaVu), 0, out _) } } },
            };
            text.FontSize = 20f;
            // Styles are appended and then RefreshStyles runs, so modifiers are set up once with
            // the full list; LinkLabel relies on this to surface errors raised when a modifier
            // starts.
            text.StyleList.AddRange(styles);
            text.RefreshStyles();
            return text;
        }

        /// <summary>
        /// Pen x of the first result glyph whose cluster matches; First throws if no glyph carries
        /// that cluster, so a missing glyph fails the test here.
        /// </summary>
        static float PenOf(UniText text, int cluster) => text.ResultGlyphs.ToArray().First(g => g.cluster == cluster).x;

        // ------------------------------------------------------------------ inline media (job 34)

        static InlineObject Obj(string name, RectTransform source, float advance = 1f)
        {
            // Advance is in em, so 1.5 at FontSize 20 gives the 30 px checked below.
            var entry = new InlineObject { Name = name, Source = source, Advance = advance };
            return entry;
        }

        [Fact]
        public void InlineObject_AClonePlacedAtItsClusterTakesItsAdvanceAndMovesWithTheText()
        {
            // The provider is reached through the modifier's Provider property, so the entry is
            // added after the modifier exists but before the text is set.
            var modifier = new ObjModifier();
            UniText text = Label(400f, 100f, new UniTextStyle(new TagRule("obj"), modifier));
            var prefab = new GameObject("Icon", typeof(RectTransform));
            ((InlineObjProvider)modifier.Provider).Entries.Add(Obj("star", (RectTransform)prefab.transform, 1.5f));
            // After tag removal the codepoints are a(0) b(1) object(2) c(3) d(4).
            text.Text = "ab<obj=star/>cd";
            Host.Frame();

            // One replacement cluster stands for the object: "ab" then U+FFFC then "cd"; it draws no glyph.
            Assert.Equal(5, text.Buffers.codepoints.count);
            Assert.Equal(0xFFFC, text.Buffers.codepoints.data[2]);
            // No quad may carry cluster 2, since the object shows as a child object rather than a
            // glyph.
            Assert.DoesNotContain(Enumerable.Range(0, text.MeshGenerator.QuadCount), q => text.MeshGenerator.Quads[q].cluster == 2);
            // c follows the object by its advance: 1.5 em at 20 px.
            Assert.Equal(30f, PenOf(text, 3) - PenOf(text, 2), 2);

            // A clone of the source sits under the text, 1 em square, its bottom-left at the pen on the baseline.
            RectTransform clone = text.transform.Cast<Transform>().OfType<RectTransform>().Single(t => t.name.StartsWith("Icon"));
            // 1 em at 20 px gives a 20 × 20 clone.
            Assert.Equal(new Vector2(20f, 20f), clone.sizeDelta);
            Assert.Equal(PenOf(text, 2), clone.anchoredPosition.x, 2);
            float baseline = text.Buffers.lines[0].baseline;
            // The clone's y is the negated line baseline, so its bottom sits on the baseline.
            Assert.Equal(-baseline, clone.anchoredPosition.y, 2);

            // Text put before it moves the same clone along.
            float before = clone.anchoredPosition.x;
            text.Text = "abab<obj=star/>cd";
            Host.Frame();
            // Unity's overloaded null comparison makes a destroyed object equal null, so this
            // checks the same clone survived the text change.
            Assert.True(clone != null);
            Assert.True(clone.anchoredPosition.x > before + 10f);
            // With "abab" before it, the object is now cluster 4.
            Assert.Equal(PenOf(text, 4), clone.anchoredPosition.x, 2);

            // Without the tag the clone goes.
            text.Text = "abcd";
            Host.Frame();
            // The same comparison confirms the clone was destroyed once no tag produces it.
            Assert.True(clone == null);
        }

        [Fact]
        public void InlineSprite_AnUnknownNameIsLeftOutAndAnOverrideResizesAndTintsItsEntry()
        {
            // The text colour is set before the sprite is laid out so Inherit below has a
            // non-white value to copy.
            var modifier = new SpriteModifier();
            UniText text = Label(400f, 100f, new UniTextStyle(new TagRule("sprite"), modifier));
            text.color = new Color(0.2f, 0.4f, 0.6f, 1f);
            Sprite icon = Sprite.Create(new Texture2D(8, 8, TextureFormat.RGBA32, false, false), new Rect(0, 0, 8, 8), Vector2.zero, 100f);
            ((InlineSpriteProvider)modifier.Provider).Entries.Add(new InlineSprite { Name = "star", Sprite = icon, Color = new Color(1f, 0f, 0f, 1f) });
            // Key differs from the entry name only in case; NaN height means no height override,
            // keeping the entry's 1 em.
            modifier.Overrides.Add(new InlineSpriteOverride
            {
                Key = "STAR", Size = new Vector2(2f, float.NaN), Color = new SpriteColorRef { source = SpriteColorSource.Inherit },
            });
            // Clusters: a(0) moon(1) b(2) star(3) c(4).
            text.Text = "a<sprite=moon/>b<sprite=star/>c";
            Host.Frame();

            // moon: no room, no glyph, no image; star (matched ignoring case) is 2 em wide, keeps the entry's
            // 1 em height and takes the text's color instead of its own red.
            Assert.Equal(PenOf(text, 2), PenOf(text, 1), 2);
            // The unknown moon produces neither a quad nor an Image.
            Assert.DoesNotContain(Enumerable.Range(0, text.MeshGenerator.QuadCount), q => text.MeshGenerator.Quads[q].cluster == 1);
            // Single fails if moon had also produced an Image.
            UnityEngine.UI.Image image = text.GetComponentsInChildren<UnityEngine.UI.Image>().Single();
            Assert.Same(icon, image.sprite);
            // 2 em × 20 px = 40 wide; the kept 1 em gives 20 high.
            Assert.Equal(new Vector2(40f, 20f), image.rectTransform.sizeDelta);
            Assert.Equal(PenOf(text, 3), image.rectTransform.anchoredPosition.x, 2);
            // Inherit copies text.color (0.2, 0.4, 0.6) instead of the entry's red.
            Assert.Equal(text.color, image.color);
        }

        // ------------------------------------------------------------------ semantics (job 33)

        [Fact]
        public void Semantics_RangesAreRegisteredWithTheirRoleLabelAndStatesForTheScreenReader()
        {
            var link = new SemanticModifier { Role = TextSemanticRole.Link, Actions = TextSemanticActions.Activate };
            UniText text = Label(400f, 100f, new UniTextStyle(new TagRule("a"), link));
            // The second tag's value is comma separated: label, an empty field, hint, language,
            // role and state.
            text.Text = "Read <a>the docs</a> or <a=\"Home page,,Opens the start,en,button,disabled\">home</a>.";
            Host.Frame();

            Assert.True(UniTextSemantics.TryGet(text, out UniTextSemantics semantics));
            SemanticApplication[] entries = semantics.Entries.ToArray();
            // Exactly two entries, one per a tag, in text order.
            Assert.Equal(2, entries.Length);
            // The first takes the modifier's role and its shown text as the label.
            Assert.Equal((TextSemanticRole.Link, "the docs", TextSemanticActions.Activate), (entries[0].role, entries[0].label, entries[0].actions));
            // 5 is where "the docs" starts after "Read ", and 8 is its length in characters.
            Assert.Equal(new TextRange(5, 8), entries[0].segment.Range);
            // The second's markup names it, its hint, language, role and state.
            Assert.Equal(("Home page", "Opens the start", "en", TextSemanticRole.Button, TextSemanticStates.Disabled),
                (entries[1].label, entries[1].hint, entries[1].language, entries[1].role, entries[1].states));
        }

        [Fact]
        public void Semantics_TheHigherPriorityDescribesARangeAndADisabledModifierLeavesTheStructure()
        {
            var low = new SemanticModifier { Role = TextSemanticRole.Mention, Priority = 1 };
            // Both modifiers sit on one style for the same tag, so they describe the same range.
            var high = new SemanticModifier { Role = TextSemanticRole.Heading, Priority = 5, DeriveLabelFromText = false };
            var style = new UniTextStyle(new TagRule("h"), high);
            // The low-priority modifier is added after the high one, so the outcome cannot depend
            // on list order.
            style.modifiers.Add(low);
            UniText text = Label(400f, 100f, style);
            text.Text = "<h>Title</h> body";
            Host.Frame();

            // For returns the semantics object used for the rest of the test, so the later Empty
            // check sees the same instance.
            UniTextSemantics semantics = UniTextSemantics.For(text);
            SemanticApplication entry = Assert.Single(semantics.Entries);
            // Heading wins over the mention; with the label not derived it stays empty.
            Assert.Equal(TextSemanticRole.Heading, entry.role);
            Assert.True(string.IsNullOrEmpty(entry.label));

            text.StyleList.Clear();
            text.RefreshStyles();
            // With no styles the same semantics object holds no entries after the refresh.
            Assert.Empty(semantics.Entries);
        }

        // ------------------------------------------------------------------ decorations

        static Rect[] DecorationQuads(UniText text)
        {
            // Bars are drawn into a child named "Decorations Above"; Single fails if it is missing
            // or duplicated.
            Transform decorations = text.transform.Cast<Transform>().Single(t => t.name == "Decorations Above");
            Vector3[] vertices = decorations.GetComponent<CanvasRenderer>().GetMesh().vertices;
            // Each quad is four vertices; vertex 0 and vertex 2 are taken as opposite corners to
            // rebuild its rectangle.
            return Enumerable.Range(0, vertices.Length / 4).Select(q => Rect.MinMaxRect(vertices[q * 4].x, vertices[q * 4].y, vertices[q * 4 + 2].x, vertices[q * 4 + 2].y)).ToArray();
        }

        [Fact]
        public void CompositionUnderline_DrawsEachClauseUnderItsGlyphsTheTargetClauseTwiceAsThickAndGoesWhenDisposed()
        {
            // No styles: the label only supplies glyph positions for the underline.
            UniText text = Label(400f, 100f);
            text.Text = "Hello wor";
            Host.Frame();
            // The layer draws for this label until it is disposed.
            var layer = new CompositionUnderlineLayer(text);
            var overlay = new CompositionOverlay
            {
                textBuffer = "wor".ToCharArray(), textLength = 3, codepointCount = 3, clauseCount = 2,
                clauses = new[] { new CompositionClause(0, 1, CompositionClauseStyle.Converted), new CompositionClause(1, 3, CompositionClauseStyle.TargetConverted) },
            };
            // 6 is the text position of "w" in "Hello wor", where the composition starts.
            layer.Render(6, overlay);

            // "w" gets a 1 px bar (20 px × 0.05), "or" a 2 px one; both hang 0.08 em plus half a px under the baseline.
            Rect[] bars = DecorationQuads(text);
            Assert.Equal(2, bars.Length);
            // Pens are moved by the mesh offset into the same space as the decoration vertices.
            float Pen(int cluster) => text.MeshGenerator.offsetX + PenOf(text, cluster);
            // Baseline y in that space: the mesh y offset less the line's baseline.
            float baseline = text.MeshGenerator.offsetY - text.Buffers.lines[0].baseline;
            Assert.Equal((Pen(6), Pen(7), 1f), (bars[0].xMin, bars[0].xMax, bars[0].height));
            Assert.Equal((Pen(7), 2f), (bars[1].xMin, bars[1].height));
            // 0.08 em × 20 px = 1.6, plus 0.5 px, below the baseline.
            Assert.Equal(baseline - 1.6f - 0.5f, bars[0].yMax, 3);

            // Without clauses one bar spans the composition; disposing the layer leaves no bar.
            layer.Render(6, new CompositionOverlay { textBuffer = "wor".ToCharArray(), textLength = 3, codepointCount = 3 });
            // Single fails if a clause-less render still draws per-clause bars.
            Rect whole = Assert.Single(DecorationQuads(text));
            Assert.Equal((Pen(6), baseline - 1.6f), (whole.xMin, whole.yMax));
            // Disposing leaves the child but empties its mesh, so DecorationQuads returns an empty
            // array.
            layer.Dispose();
            Assert.Empty(DecorationQuads(text));
        }

        // ------------------------------------------------------------------ timeline driving (job 32)

        [Fact]
        public void DriverClip_RampsTheParameterAcrossItsRangesWithAStaggerWhileItsSpanLasts()
        {
            var color = new ColorModifier();
            UniText text = Label(400f, 100f, new UniTextStyle(new TagRule("w"), color));
            // Plain text "ab cd ef": the three members start at clusters 0, 3 and 6.
            text.Text = "<w>ab</w> <w>cd</w> <w>ef</w>";
            var driver = text.gameObject.AddComponent<UniTextDriver>();
            driver.Target = text;
            // Member k starts at Start + k × Stagger (1, 1.5, 2 s) and ramps for one second, so
            // the last one reaches To at 3 s.
            var clip = new UniTextDriverClip
            {
                Start = 1f, MemberDuration = 1f, Stagger = 0.5f,
                From = ColorModifier.Param.Color.Values.Write(new Color(0f, 0f, 0f, 1f)),
                To = ColorModifier.Param.Color.Values.Write(new Color(1f, 0f, 0f, 1f)),
            };
            // The clip is bound to this modifier's node and its Color parameter id.
            clip.SetTarget(color.NodeId, ColorModifier.Param.Color.Id.ToString());
            driver.Clips.Add(clip);
            // One frame builds the label before any sampling.
            Host.Frame();
            // Evaluates the driver at a time, rebuilds, and returns the colour of cluster 0.
            Color32 At(float time)
            {
                driver.Evaluate(time);
                Host.Frame();
                return QuadColour(text, 0);
            }
            // White is the label's colour with no driving; black and red are the clip's From and
            // To.
            Color32 white = new Color32(255, 255, 255, 255), black = new Color32(0, 0, 0, 255), red = new Color32(255, 0, 0, 255);

            // Before the clip starts the colour is as authored.
            Assert.Equal(white, At(0.5f));
            // Half a second in: the first member is half way, the second just starts, the third waits at From.
            Assert.InRange(At(1.5f).r, 120, 135);
            // At 1.5 s the second member is at progress 0, so it shows From.
            Assert.Equal(black, QuadColour(text, 3));
            // At 1.5 s the third member starts at 2 s, so it already holds From.
            Assert.Equal(black, QuadColour(text, 6));
            // At the end of its 2 s span (1 s ramp + 2 staggers) every member is at To; past it the parameter is free again.
            At(3f);
            // At 3 s every member has finished its ramp.
            Assert.Equal(new[] { red, red, red }, new[] { QuadColour(text, 0), QuadColour(text, 3), QuadColour(text, 6) });
            // 3.5 s is past the span, so the colour returns to the authored white.
            Assert.Equal(white, At(3.5f));

            // A clip whose target modifier is gone drives nothing.
            clip.SetTarget(new ColorModifier().NodeId, ColorModifier.Param.Color.Id.ToString());
            // 2 s lies inside the span, yet a fresh modifier's node is not on the label, so the
            // colour stays white.
            Assert.Equal(white, At(2f));
        }

        // ------------------------------------------------------------------ interactive ranges (job 31)

        /// <summary>A link-like modifier: the ranges of its tag are interactive.</summary>
        sealed class Link : InteractiveModifierBase
        {
        }

        /// <summary>
        /// Adds an action of the given type to the map and wraps it in a reference the input module
        /// can hold.
        /// </summary>
        static InputActionReference Action(InputActionMap map, string name, InputActionType type = InputActionType.Value)
        {
            var reference = ScriptableObject.CreateInstance<InputActionReference>();
            reference.Set(map.AddAction(name, type));
            return reference;
        }

        /// <summary>A label on an overlay canvas with a raycaster, fed by the BelraLix input module; the link
        /// style pairs the interactive modifier with a colour modifier the rules change.</summary>
        static UniText LinkLabel(out Link link, out ColorModifier color, Func<ColorModifier, RangeStateRule[]> rules)
        {
            // The rules must be stored on the modifier before Label runs RefreshStyles, which
            // starts it.
            link = new Link();
            color = new ColorModifier();
            // The private "rules" field is written by reflection; if it is renamed GetField
            // returns null and SetValue throws.
            typeof(InteractiveModifierBase).GetField("rules", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(link, rules(color));
            var style = new UniTextStyle(new TagRule("link"), link);
            style.modifiers.Add(color);
            UniText text = Label(400f, 100f, style);
            // A fresh settings instance per label before the event system is created.
            BelraLixSettings.SetInstance(ScriptableObject.CreateInstance<BelraLixSettings>());
            var events = new GameObject("EventSystem").AddComponent<BelraLixEventSystem>();
            InputActionMap ui = ScriptableObject.CreateInstance<InputActionAsset>().AddActionMap("UI");
            var module = events.gameObject.AddComponent<InputSystemUIInputModule>();
            module.actionsAsset = ui.asset;
            module.point = Action(ui, "Point");
            module.leftClick = Action(ui, "Click", InputActionType.Button);
            module.move = Action(ui, "Navigate");
            module.submit = Action(ui, "Submit", InputActionType.Button);
            module.cancel = Action(ui, "Cancel", InputActionType.Button);
            // The module is switched on after its actions are assigned.
            BelraLixSettings.UseBelraLixInputModule = true;
            // The raycaster lets the pointer hit the label's graphic.
            text.canvas.gameObject.AddComponent<GraphicRaycaster>();
            // Moves the label away from the canvas origin so screen positions are not trivially
            // zero.
            text.rectTransform.anchoredPosition = new Vector2(400f, 300f);
            // White makes untouched quads read 255, 255, 255, 255.
            text.color = Color.white;
            return text;
        }

        /// <summary>A rule: while the selector holds, the colour modifier's colour eases to the target.</summary>
        static RangeStateRule Recolour(ColorModifier color, RangeStateSelector selector, RangeStatePlayback playback, Color target)
        {
            // Targets the colour modifier's Color parameter with the rule's target colour.
            var change = new ParameterChange();
            change.SetTarget(color, ColorModifier.Param.Color, target);
            var rule = new RangeStateRule { Selector = selector, Playback = playback };
            // The rule holds exactly this one change.
            rule.Changes.ReplaceAll(new[] { change });
            return rule;
        }

        static Vector2 ScreenAt(UniText text, int cluster)
        {
            // First glyph of the cluster in layout order; First throws if the cluster has no
            // glyph.
            PositionedGlyph glyph = Enumerable.Range(0, text.Buffers.positionedGlyphs.count).Select(i => text.Buffers.positionedGlyphs.data[i]).First(g => g.cluster == cluster);
            TextLine line = text.Buffers.lines[glyph.line];
            // Horizontal centre of the glyph's advance, vertical middle of its line, both shifted
            // by the mesh offset.
            var local = new Vector3(text.MeshGenerator.offsetX + glyph.left + glyph.advance / 2f, text.MeshGenerator.offsetY - (line.top + line.bottom) / 2f, 0f);
            // Converted through the label's transform into the space the pointer position uses.
            return text.rectTransform.TransformPoint(local);
        }

        static void PointAt(Vector2 screen)
        {
            // Moves the pointer, then one frame lets the event system process it.
            InputStandIn.Perform("UI/Point", screen);
            Host.Frame();
        }

        static Color32 QuadColour(UniText text, int cluster)
        {
            // Single requires exactly one quad for the cluster, so a spaceless or duplicate
            // cluster fails.
            int q = Enumerable.Range(0, text.MeshGenerator.QuadCount).Single(i => text.MeshGenerator.Quads[i].cluster == cluster);
            // Each quad has four vertices; the colour of its first vertex stands for the quad.
            return text.canvasRenderer.GetMesh().colors32[q * 4];
        }

        [Fact]
        public void Link_APointerHoveringPressingAndLeavingItsRangeRecoloursItOverFramesAndActivatesIt()
        {
            var hovered = new InteractionRangeStateSelector { Required = InteractionSignalMask.Hovered };
            // One rule: while hovered, ease the link's colour to red.
            UniText text = LinkLabel(out Link link, out _, color => new[] { Recolour(color, hovered, new TransitionPlayback(), new Color(1f, 0f, 0f, 1f)) });
            var seen = new List<RangeInteractionKind>();
            // Every interaction kind is recorded in order for the sequence checks.
            link.Events.Interacted += interaction => seen.Add(interaction.Kind);
            text.Text = "Go <link=home>home</link> now";
            // Two frames build the label and let the modifier find its range.
            Host.Frames(2);
            // Cluster 3 is "h", the first letter of the link.
            Assert.Equal(new Color32(255, 255, 255, 255), QuadColour(text, 3));
            // The tag's value "home" is kept with the single interactive range.
            Assert.Equal("home", Assert.Single(link.InteractiveRanges.ToArray()).value);

            // Hovering the link starts the 0.12 s transition: part way after two frames, red after ten.
            PointAt(ScreenAt(text, 4));
            // One more frame so the transition has begun.
            Host.Frame();
            Assert.Equal(new[] { RangeInteractionKind.Enter }, seen);
            // Hover switches the cursor to the link cursor.
            Assert.Equal(CursorType.Link, Cursors.Current);
            Color32 midway = QuadColour(text, 4);
            Assert.InRange(midway.g, 1, 254);
            // Ten more frames complete the 0.12 s transition.
            Host.Frames(10);
            Assert.Equal(new Color32(255, 0, 0, 255), QuadColour(text, 4));
            // Only the link's range changes; "Go" keeps the text colour.
            Assert.Equal(new Color32(255, 255, 255, 255), QuadColour(text, 0));

            // A press and release on the range activates it; the hover holds.
            InputStandIn.Perform("UI/Click");
            Host.Frame();
            // While pressed the range holds both states at once.
            Assert.Equal(RangeState.Hovered | RangeState.Pressed, link.GetRangeState(link.InteractiveRanges[0]));
            InputStandIn.Release("UI/Click");
            Host.Frame();
            // The release on the same range adds Release then Activate.
            Assert.Equal(new[] { RangeInteractionKind.Enter, RangeInteractionKind.Press, RangeInteractionKind.Release, RangeInteractionKind.Activate }, seen);

            // Leaving eases back to white and gives the cursor back.
            PointAt(ScreenAt(text, 0));
            // Moving to "Go" (cluster 0) leaves the range.
            Assert.Equal(RangeInteractionKind.Exit, seen.Last());
            Assert.Equal(CursorType.Default, Cursors.Current);
            // Ten frames let the colour ease back.
            Host.Frames(10);
            Assert.Equal(new Color32(255, 255, 255, 255), QuadColour(text, 4));
        }

        [Fact]
        public void Selectors_ANotSelectorHoldsOffHoverAndAScalarComparisonMatchesOnlyPastItsThreshold()
        {
            Color red = new Color(1f, 0f, 0f, 1f), blue = new Color(0f, 0f, 1f, 1f);
            // The rule holds whenever the range is not hovered.
            var notHovered = new NotRangeStateSelector { Selector = new InteractionRangeStateSelector { Required = InteractionSignalMask.Hovered } };
            UniText text = LinkLabel(out _, out _, color => new[] { Recolour(color, notHovered, new TransitionPlayback(), red) });
            text.Text = "<link>Read</link> more";
            // Two frames give the range its first evaluation.
            Host.Frames(2);
            // Not hovered: the rule holds from the range's first evaluation, where the transition snaps.
            Assert.Equal(new Color32(255, 0, 0, 255), QuadColour(text, 0));
            // Hovered, it eases out over 0.1 s.
            PointAt(ScreenAt(text, 1));
            // One frame after hovering the colour is part way back to white.
            Host.Frame();
            Assert.InRange(QuadColour(text, 0).g, 1, 254);
            // Eight more frames complete the 0.1 s ease.
            Host.Frames(8);
            Assert.Equal(new Color32(255, 255, 255, 255), QuadColour(text, 0));

            // Long-press progress reaches 1 after 0.5 s: "at least 1" then matches, "more than 1" never does,
            // though its rule would win on priority.
            text = LinkLabel(out _, out _, color =>
            {
                // Instant playback applies the colour in the same frame the selector starts
                // holding.
                RangeStateRule atLeast = Recolour(color, new ScalarRangeStateSelector { Signal = BuiltInScalarSignal.LongPress, Comparison = ScalarSignalComparison.GreaterOrEqual, Threshold = 1f }, new InstantPlayback(), red);
                RangeStateRule past = Recolour(color, new ScalarRangeStateSelector { Signal = BuiltInScalarSignal.LongPress, Comparison = ScalarSignalComparison.Greater, Threshold = 1f }, new InstantPlayback(), blue);
                // Priority 1 would beat atLeast, so blue never showing proves Greater does not
                // match at 1.
                past.Priority = 1;
                return new[] { atLeast, past };
            });
            text.Text = "<link>Read</link> more";
            // A new label with its own event system replaces the first for this part.
            Host.Frame();
            PointAt(ScreenAt(text, 1));
            InputStandIn.Perform("UI/Click");
            // After 20 frames the long press has not reached 1, so the text is still white.
            Host.Frames(20);
            Assert.Equal(new Color32(255, 255, 255, 255), QuadColour(text, 0));
            // After 40 frames progress is 1, so only GreaterOrEqual holds and the colour is red.
            Host.Frames(20);
            Assert.Equal(new Color32(255, 0, 0, 255), QuadColour(text, 0));
            // Letting go ends the progress and the rule.
            InputStandIn.Release("UI/Click");
            // Instant playback drops the change as soon as the press ends.
            Host.Frames(2);
            Assert.Equal(new Color32(255, 255, 255, 255), QuadColour(text, 0));
        }

        [Fact]
        public void Rules_AChangeWithoutATargetIsRefusedWhenTheModifierStartsAndAnEmptyNotFailsItsEvaluation()
        {
            // A rule whose single change names no target.
            var untargeted = new RangeStateRule();
            untargeted.Changes.ReplaceAll(new[] { new ParameterChange() });
            // The throw comes from inside LinkLabel, when RefreshStyles starts the modifier with
            // this rule.
            var refused = Assert.Throws<InvalidOperationException>(() => LinkLabel(out _, out _, _ => new[] { untargeted }));
            Assert.Contains("changes no modifier", refused.Message);

            // A Not selector with no child is accepted at start and fails only when evaluated.
            UniText text = LinkLabel(out _, out _, color => new[] { Recolour(color, new NotRangeStateSelector(), new InstantPlayback(), Color.white) });
            text.Text = "<link>Read</link> more";
            var errors = new List<string>();
            // The error may be thrown out of the frame loop or logged as an exception, so both
            // paths are captured.
            Application.LogCallback log = (message, _, type) => { if (type == LogType.Exception) errors.Add(message); };
            Application.logMessageReceived += log;
            Exception thrown = Record.Exception(() => Host.Frames(2));
            // Unsubscribed before asserting so the handler does not stay attached for later tests.
            Application.logMessageReceived -= log;
            // Uses the thrown message if any, otherwise all logged exception messages joined.
            Assert.Contains("Not selector requires a child.", thrown?.Message ?? string.Join("|", errors));
        }
    }
}

using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BelraLix;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Tests
{
    /// <summary>UniText's interactive ranges, timeline driving, semantics, decorations and inline media on the stand-in host.</summary>
    public class UniTextRangesTests
    {
        const string DejaVu = "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf";

        static UniText Label(float width, float height, params UniTextStyle[] styles)
        {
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
            text.StyleList.AddRange(styles);
            text.RefreshStyles();
            return text;
        }

        static T Field<T>(object target, string field) =>
            (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);

        static float PenOf(UniText text, int cluster) => text.ResultGlyphs.ToArray().First(g => g.cluster == cluster).x;

        // ------------------------------------------------------------------ inline media (job 34)

        static InlineObject Obj(string name, RectTransform source, float advance = 1f)
        {
            var entry = new InlineObject { Name = name, Source = source, Advance = advance };
            return entry;
        }

        [Fact]
        public void InlineObject_AClonePlacedAtItsClusterTakesItsAdvanceAndMovesWithTheText()
        {
            var modifier = new ObjModifier();
            UniText text = Label(400f, 100f, new UniTextStyle(new TagRule("obj"), modifier));
            var prefab = new GameObject("Icon", typeof(RectTransform));
            Field<InlineObjProvider>(modifier, "provider").Entries.Add(Obj("star", (RectTransform)prefab.transform, 1.5f));
            text.Text = "ab<obj=star/>cd";
            Host.Frame();

            // One replacement cluster stands for the object: "ab" then U+FFFC then "cd"; it draws no glyph.
            Assert.Equal(5, text.Buffers.codepoints.count);
            Assert.Equal(0xFFFC, text.Buffers.codepoints.data[2]);
            Assert.DoesNotContain(Enumerable.Range(0, text.MeshGenerator.QuadCount), q => text.MeshGenerator.Quads[q].cluster == 2);
            // c follows the object by its advance: 1.5 em at 20 px.
            Assert.Equal(30f, PenOf(text, 3) - PenOf(text, 2), 2);

            // A clone of the source sits under the text, 1 em square, its bottom-left at the pen on the baseline.
            RectTransform clone = text.transform.Cast<Transform>().OfType<RectTransform>().Single(t => t.name.StartsWith("Icon"));
            Assert.Equal(new Vector2(20f, 20f), clone.sizeDelta);
            Assert.Equal(PenOf(text, 2), clone.anchoredPosition.x, 2);
            float baseline = text.Buffers.lines[0].baseline;
            Assert.Equal(-baseline, clone.anchoredPosition.y, 2);

            // Text put before it moves the same clone along.
            float before = clone.anchoredPosition.x;
            text.Text = "abab<obj=star/>cd";
            Host.Frame();
            Assert.True(clone != null);
            Assert.True(clone.anchoredPosition.x > before + 10f);
            Assert.Equal(PenOf(text, 4), clone.anchoredPosition.x, 2);

            // Without the tag the clone goes.
            text.Text = "abcd";
            Host.Frame();
            Assert.True(clone == null);
        }

        [Fact]
        public void InlineSprite_AnUnknownNameIsLeftOutAndAnOverrideResizesAndTintsItsEntry()
        {
            var modifier = new SpriteModifier();
            UniText text = Label(400f, 100f, new UniTextStyle(new TagRule("sprite"), modifier));
            text.color = new Color(0.2f, 0.4f, 0.6f, 1f);
            Sprite icon = Sprite.Create(new Texture2D(8, 8, TextureFormat.RGBA32, false, false), new Rect(0, 0, 8, 8), Vector2.zero, 100f);
            ((InlineSpriteProvider)modifier.Provider).Entries.Add(new InlineSprite { Name = "star", Sprite = icon, Color = new Color(1f, 0f, 0f, 1f) });
            modifier.Overrides.Add(new InlineSpriteOverride
            {
                Key = "STAR", Size = new Vector2(2f, float.NaN), Color = new SpriteColorRef { source = SpriteColorSource.Inherit },
            });
            text.Text = "a<sprite=moon/>b<sprite=star/>c";
            Host.Frame();

            // moon: no room, no glyph, no image; star (matched ignoring case) is 2 em wide, keeps the entry's
            // 1 em height and takes the text's color instead of its own red.
            Assert.Equal(PenOf(text, 2), PenOf(text, 1), 2);
            Assert.DoesNotContain(Enumerable.Range(0, text.MeshGenerator.QuadCount), q => text.MeshGenerator.Quads[q].cluster == 1);
            UnityEngine.UI.Image image = text.GetComponentsInChildren<UnityEngine.UI.Image>().Single();
            Assert.Same(icon, image.sprite);
            Assert.Equal(new Vector2(40f, 20f), image.rectTransform.sizeDelta);
            Assert.Equal(PenOf(text, 3), image.rectTransform.anchoredPosition.x, 2);
            Assert.Equal(text.color, image.color);
        }

        // ------------------------------------------------------------------ semantics (job 33)

        [Fact]
        public void Semantics_RangesAreRegisteredWithTheirRoleLabelAndStatesForTheScreenReader()
        {
            var link = new SemanticModifier { Role = TextSemanticRole.Link, Actions = TextSemanticActions.Activate };
            UniText text = Label(400f, 100f, new UniTextStyle(new TagRule("a"), link));
            text.Text = "Read <a>the docs</a> or <a=\"Home page,,Opens the start,en,button,disabled\">home</a>.";
            Host.Frame();

            Assert.True(UniTextSemantics.TryGet(text, out UniTextSemantics semantics));
            SemanticApplication[] entries = semantics.Entries.ToArray();
            Assert.Equal(2, entries.Length);
            // The first takes the modifier's role and its shown text as the label.
            Assert.Equal((TextSemanticRole.Link, "the docs", TextSemanticActions.Activate), (entries[0].role, entries[0].label, entries[0].actions));
            Assert.Equal(new TextRange(5, 8), entries[0].segment.Range);
            // The second's markup names it, its hint, language, role and state.
            Assert.Equal(("Home page", "Opens the start", "en", TextSemanticRole.Button, TextSemanticStates.Disabled),
                (entries[1].label, entries[1].hint, entries[1].language, entries[1].role, entries[1].states));
        }

        [Fact]
        public void Semantics_TheHigherPriorityDescribesARangeAndADisabledModifierLeavesTheStructure()
        {
            var low = new SemanticModifier { Role = TextSemanticRole.Mention, Priority = 1 };
            var high = new SemanticModifier { Role = TextSemanticRole.Heading, Priority = 5, DeriveLabelFromText = false };
            var style = new UniTextStyle(new TagRule("h"), high);
            style.modifiers.Add(low);
            UniText text = Label(400f, 100f, style);
            text.Text = "<h>Title</h> body";
            Host.Frame();

            UniTextSemantics semantics = UniTextSemantics.For(text);
            SemanticApplication entry = Assert.Single(semantics.Entries);
            // Heading wins over the mention; with the label not derived it stays empty.
            Assert.Equal(TextSemanticRole.Heading, entry.role);
            Assert.True(string.IsNullOrEmpty(entry.label));

            text.StyleList.Clear();
            text.RefreshStyles();
            Assert.Empty(semantics.Entries);
        }
    }
}

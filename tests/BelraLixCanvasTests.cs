using System;
using System.Collections.Generic;
using System.Linq;
using BelraLix;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;
using UnityEngine.UIElements;
using Xunit;

namespace Tests
{
    /// <summary>BelraLix Core's settings, shaders and shared materials, and its canvas visuals with their clipping and
    /// debug drawing, on the stand-in host.</summary>
    public class BelraLixCanvasTests
    {
        /// <summary>A play session with a settings asset made as the Inspector fills it: the shader features of the
        /// profile and the shaders the asset ships with builds.</summary>
        static BelraLixSettings Settings(BelraLixShaderFeature features, params (string name, Shader shader)[] shaders)
        {
            Host.Start();
            var settings = ScriptableObject.CreateInstance<BelraLixSettings>();
            settings.shaderFeatures = features;
            settings.shaders = Array.ConvertAll(shaders, s => new BelraLixSettings.ShaderEntry { name = s.name, shader = s.shader });
            BelraLixSettings.SetInstance(settings);
            return settings;
        }

        [Fact]
        public void Shaders_ResolveThroughTheSettingsListBeforeTheBuild()
        {
            // The asset's entry for BelraLix/UI references another shader asset, so the lookup shows which way it went.
            Shader shipped = Shader.Find("Project/Shipped UI");
            Settings(BelraLixShaderFeature.None, (BelraLixCore.Shaders.Ui, shipped), (string.Empty, Shader.Find("Project/Unnamed")));

            Assert.Same(shipped, BelraLixCore.Shaders.Require(BelraLixCore.Shaders.Ui));
            Assert.Same(shipped, BelraLixCore.Shaders.Find(BelraLixCore.Shaders.Ui));
            // A name the list lacks is looked up among the shaders in the build.
            Assert.Equal(BelraLixCore.Shaders.UiPaint, BelraLixCore.Shaders.Find(BelraLixCore.Shaders.UiPaint).name);
            // An entry without a name is no lookup key, and a shader nothing finds is refused.
            Assert.Null(BelraLixCore.Shaders.Find(string.Empty));
            Assert.Throws<InvalidOperationException>(() => BelraLixCore.Shaders.Require(string.Empty));
        }

        [Fact]
        public void ShaderFeatures_OfTheSettingsAssetSwitchTheGlobalKeywords()
        {
            Settings(BelraLixShaderFeature.Glyphs | BelraLixShaderFeature.RoundedRectangles);
            Assert.True(Shader.IsKeywordEnabled("BELRALIX_GLYPHS") && Shader.IsKeywordEnabled("BELRALIX_ROUNDED_RECTANGLES"));
            Assert.False(Shader.IsKeywordEnabled("BELRALIX_SHAPES") || Shader.IsKeywordEnabled("BELRALIX_ATLAS_QUADS"));

            // Another asset's profile replaces the whole set: Shapes drops rounded rectangles, and glyphs go off.
            var next = ScriptableObject.CreateInstance<BelraLixSettings>();
            next.shaderFeatures = BelraLixShaderFeature.Shapes | BelraLixShaderFeature.RoundedRectangles | BelraLixShaderFeature.AtlasQuads;
            BelraLixSettings.SetInstance(next);
            Assert.True(Shader.IsKeywordEnabled("BELRALIX_SHAPES") && Shader.IsKeywordEnabled("BELRALIX_ATLAS_QUADS"));
            Assert.False(Shader.IsKeywordEnabled("BELRALIX_GLYPHS") || Shader.IsKeywordEnabled("BELRALIX_ROUNDED_RECTANGLES"));
            Assert.Equal(next.shaderFeatures, BelraLixSettings.ShaderFeatures);
        }

        [Fact]
        public void ShaderFeatures_AnUnknownBitInTheAssetThrowsAndLeavesTheKeywords()
        {
            Settings(BelraLixShaderFeature.Glyphs);
            var broken = ScriptableObject.CreateInstance<BelraLixSettings>();
            broken.shaderFeatures = (BelraLixShaderFeature)(1 << 4) | BelraLixShaderFeature.Shapes;

            Assert.Throws<ArgumentOutOfRangeException>(() => BelraLixSettings.SetInstance(broken));
            Assert.True(Shader.IsKeywordEnabled("BELRALIX_GLYPHS"));
            Assert.False(Shader.IsKeywordEnabled("BELRALIX_SHAPES"));
        }

        [Fact]
        public void Materials_ShareOneMaterialPerTierAndWarmUpDrawsTheProfiledTiers()
        {
            Settings(BelraLixShaderFeature.Glyphs);
            Material text = BelraLixMaterials.Ui(BelraLixSurfaceTier.Text);
            Assert.Same(text, BelraLixMaterials.Ui(BelraLixSurfaceTier.Text));
            Assert.Equal("BelraLix UI Text", text.name);
            Assert.Equal(BelraLixCore.Shaders.Ui, text.shader.name);
            Assert.Equal(new[] { "BELRALIX_TIER_TEXT" }, text.shaderKeywords);
            Assert.Equal(HideFlags.HideAndDontSave | HideFlags.HideInInspector, text.hideFlags);

            // Text has no dithered ramp, so asking for one gives the plain material; styled text has its own.
            Assert.Same(text, BelraLixMaterials.Ui(BelraLixSurfaceTier.Text, true));
            Material styled = BelraLixMaterials.Ui(BelraLixSurfaceTier.StyledText, true);
            Assert.Equal("BelraLix UI StyledText Dithered", styled.name);
            Assert.Equal(new[] { "BELRALIX_RAMP_DITHER", "BELRALIX_TIER_STYLED_TEXT" }, styled.shaderKeywords.OrderBy(k => k, StringComparer.Ordinal));
            Assert.Empty(BelraLixMaterials.Ui(BelraLixSurfaceTier.Base).shaderKeywords);

            // Outside HDRP every tier has its own lit world material.
            Assert.False(BelraLixRenderPipeline.IsHdrp);
            Material lit = BelraLixMaterials.World(true, BelraLixSurfaceTier.Text);
            Assert.Equal(("BelraLix World Lit Text", BelraLixCore.Shaders.WorldLit), (lit.name, lit.shader.name));
            Assert.NotSame(lit, BelraLixMaterials.World(true, BelraLixSurfaceTier.EffectText));
            Assert.NotSame(lit, BelraLixMaterials.World(false, BelraLixSurfaceTier.Text));

            // Warming up draws each tier's material once into a small scratch target, handed back afterwards.
            BelraLixMaterials.WarmUpUi(BelraLixSurfaceTier.Text, BelraLixSurfaceTier.EffectText);
            RenderTexture scratch = RenderTexture.GetTemporary(4, 4, 24, RenderTextureFormat.Default);
            Assert.Equal(new[] { text, BelraLixMaterials.Ui(BelraLixSurfaceTier.EffectText) },
                Commands.DrawnInto(scratch).Select(draw => draw.Command.Material));
            RenderTexture.ReleaseTemporary(scratch);
        }

        [Fact]
        public void Materials_WarmUpRefusesATierTheShaderProfileLeavesOut()
        {
            Settings(BelraLixShaderFeature.Glyphs);
            Assert.Throws<ArgumentException>(() => BelraLixMaterials.WarmUpUi(BelraLixSurfaceTier.Text, BelraLixSurfaceTier.Shapes));
            // HDRP's validation is only for HDRP's lit material.
            Assert.Throws<InvalidOperationException>(() => BelraLixRenderPipeline.ValidateHdrpMaterial(BelraLixMaterials.Ui(BelraLixSurfaceTier.Text)));
        }

        /// <summary>What a user writes: a visual drawing one quad over its rect, hit only on its left half.</summary>
        sealed class Swatch : CanvasVisual
        {
            internal readonly List<(bool vertices, bool material)> rebuilds = new List<(bool, bool)>();
            Mesh mesh;

            protected override Material DefaultMaterial => BelraLixMaterials.Ui(BelraLixSurfaceTier.Base);

            public override bool Hit(Vector2 localPoint) => localPoint.x < 0f;

            protected override void Rebuild(bool vertices, bool material)
            {
                rebuilds.Add((vertices, material));
                if (vertices)
                {
                    mesh ??= new Mesh { name = "Swatch" };
                    Rect r = DrawBounds;
                    mesh.Clear();
                    mesh.SetVertices(new[] { new Vector3(r.xMin, r.yMin), new Vector3(r.xMin, r.yMax), new Vector3(r.xMax, r.yMax), new Vector3(r.xMax, r.yMin) });
                    mesh.SetTriangles(new[] { 0, 1, 2, 2, 3, 0 }, 0);
                    CanvasGeometry.SetMesh(CanvasRenderer, mesh);
                }
                if (material) CanvasRenderer.SetMaterial(MaterialForRendering, 0);
            }
        }

        /// <summary>An overlay canvas with a graphic raycaster and an event system, in a session with the settings.</summary>
        static Canvas Canvas()
        {
            Settings(BelraLixShaderFeature.None);
            new GameObject("EventSystem").AddComponent<BelraLixEventSystem>();
            var canvas = new GameObject("Canvas", typeof(RectTransform)).AddComponent<Canvas>();
            canvas.gameObject.AddComponent<GraphicRaycaster>();
            return canvas;
        }

        static T Place<T>(Transform parent, string name, Vector2 at, Vector2 size) where T : Component
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            var rect = (RectTransform)go.transform;
            rect.anchoredPosition = at;
            rect.sizeDelta = size;
            return go.AddComponent<T>();
        }

        static GameObject[] HitsAt(float x, float y)
        {
            var hits = new List<RaycastResult>();
            BelraLixEventSystem.Raycast(new PointerEventData(EventSystem.current) { position = new Vector2(x, y) }, hits);
            return hits.Select(hit => hit.gameObject).ToArray();
        }

        [Fact]
        public void CanvasVisual_RebuildsOnceBeforeTheCanvasRendersAndTakesThePointerWhereItHits()
        {
            Canvas canvas = Canvas();
            Image backdrop = Place<Image>(canvas.transform, "Backdrop", new Vector2(100f, 100f), new Vector2(300f, 300f));
            Swatch swatch = Place<Swatch>(canvas.transform, "Swatch", new Vector2(100f, 100f), new Vector2(100f, 100f));
            var tint = new Color(1f, 0.5f, 0f, 1f);
            swatch.Color = tint;
            Host.Frame();

            Assert.Equal(new[] { (true, true) }, swatch.rebuilds);
            Assert.Equal(4, swatch.CanvasRenderer.GetMesh().vertexCount);
            Assert.Same(BelraLixMaterials.Ui(BelraLixSurfaceTier.Base), swatch.CanvasRenderer.GetMaterial());
            Assert.Equal(tint, swatch.CanvasRenderer.GetColor());

            // Dirtied twice in a frame, the vertices are rebuilt once and the material is left alone.
            swatch.Host.SetVerticesDirty();
            swatch.Host.SetVerticesDirty();
            Host.Frame();
            Assert.Equal(new[] { (true, true), (true, false) }, swatch.rebuilds);

            // The canvas got the visual raycaster beside its graphic raycaster: the swatch is hit on its left half, above
            // the image drawn before it, and the right half falls through to the image.
            Assert.Equal(new[] { swatch.gameObject, backdrop.gameObject }, HitsAt(75f, 100f));
            Assert.Equal(new[] { backdrop.gameObject }, HitsAt(125f, 100f));
            swatch.RaycastTarget = false;
            Assert.Equal(new[] { backdrop.gameObject }, HitsAt(75f, 100f));
        }

        [Fact]
        public void RectMask_ClipsAVisualBelowItWithSoftnessAndCullsItOutsideTheClip()
        {
            Canvas canvas = Canvas();
            BelraLixRectMask mask = Place<BelraLixRectMask>(canvas.transform, "Mask", new Vector2(200f, 200f), new Vector2(200f, 100f));
            mask.Padding = new Vector4(10f, 0f, 10f, 0f);
            mask.Softness = new Vector2(4f, -2f);
            Swatch swatch = Place<Swatch>(mask.transform, "Swatch", Vector2.zero, new Vector2(50f, 50f));
            var visibility = new List<bool>();
            swatch.VisibilityChanged += visibility.Add;
            Host.Frame();

            // The clip is the padded mask rect in the canvas's space; softness is clamped to zero or more.
            CanvasRenderer renderer = swatch.CanvasRenderer;
            Assert.True(renderer.hasRectClipping);
            Assert.Equal(Rect.MinMaxRect(110f, 150f, 290f, 250f), renderer.clipRect);
            Assert.Equal(new Vector2(4f, 0f), renderer.clippingSoftness);
            Assert.False(renderer.cull);

            // Moved out of the clip it is culled, and back in it is shown again.
            ((RectTransform)swatch.transform).anchoredPosition = new Vector2(300f, 0f);
            Host.Frame();
            Assert.True(renderer.cull);
            Assert.False(swatch.IsVisible);
            ((RectTransform)swatch.transform).anchoredPosition = new Vector2(60f, 0f);
            Host.Frame();
            Assert.False(renderer.cull);
            Assert.Equal(new[] { false, true }, visibility);

            // Without the mask the visual is not clipped.
            mask.enabled = false;
            Host.Frame();
            Assert.False(renderer.hasRectClipping);
            Assert.Equal(Vector2.zero, renderer.clippingSoftness);
        }

        [Fact]
        public void RectMask_UnderARectMask2DClipsToTheOverlapOfBoth()
        {
            Canvas canvas = Canvas();
            var outer = Place<RectMask2D>(canvas.transform, "Outer", new Vector2(200f, 200f), new Vector2(100f, 100f));
            BelraLixRectMask mask = Place<BelraLixRectMask>(outer.transform, "Mask", new Vector2(40f, 0f), new Vector2(100f, 100f));
            Swatch swatch = Place<Swatch>(mask.transform, "Swatch", Vector2.zero, new Vector2(20f, 20f));
            Host.Frame();
            Host.Frame();

            // Outer spans 150..250 and the mask 190..290 across: the visual is clipped to 190..250.
            Assert.Equal(Rect.MinMaxRect(190f, 150f, 250f, 250f), swatch.CanvasRenderer.clipRect);
            Assert.True(swatch.CanvasRenderer.hasRectClipping);
        }

        [Fact]
        public void CanvasHost_RefusesAStencilSlotOutOfRange()
        {
            Canvas canvas = Canvas();
            Swatch swatch = Place<Swatch>(canvas.transform, "Swatch", Vector2.zero, new Vector2(20f, 20f));
            Material material = BelraLixMaterials.Ui(BelraLixSurfaceTier.Base);

            Assert.Same(material, swatch.Host.Resolve(material, CanvasHost.StencilSlots - 1));
            Assert.Throws<ArgumentOutOfRangeException>(() => swatch.Host.Resolve(material, CanvasHost.StencilSlots));
            Assert.Throws<ArgumentOutOfRangeException>(() => swatch.Host.Resolve(material, -1));
            Assert.Throws<ArgumentNullException>(() => swatch.Host.Resolve(null));
        }

        /// <summary>Clones of a material, one for each tint number, the tint written on every bind.</summary>
        sealed class TintClones : SharedMaterialClonePool<int>
        {
            internal int created;
            internal int rebinds;

            protected override Material CreateClone(in int key, UnityEngine.Object source)
            {
                created++;
                return new Material((Material)source) { name = "Tint " + key };
            }

            protected override void OnRebind(Material runtime, in int key, UnityEngine.Object source)
            {
                rebinds++;
                runtime.SetFloat("_Tint", key);
            }
        }

        [Fact]
        public void MaterialClones_AreSharedByKeyAndDestroyedOnceLeftIdleLongEnough()
        {
            Settings(BelraLixShaderFeature.None);
            var pool = new TintClones();
            Material source = BelraLixMaterials.Ui(BelraLixSurfaceTier.Base);
            var first = new MaterialCloneRef<int>();
            var second = new MaterialCloneRef<int>();

            Material one = first.Bind(pool, 1, source);
            Assert.Same(one, second.Bind(pool, 1, source));
            Assert.Same(one, first.Bind(pool, 1, source));
            Assert.Equal((1, 3), (pool.created, pool.rebinds));
            Assert.Equal(1f, one.GetFloat(Shader.PropertyToID("_Tint")));

            // Binding another key lets go of the old clone; the last holder leaving starts its idle time.
            Material two = second.Bind(pool, 2, source);
            Assert.NotSame(one, two);
            first.Release();
            Host.Frames(SharedMaterialClonePool<int>.IdleFrames - 1);
            Assert.True(one != null);
            Host.Frame();
            Assert.True(one == null);
            Assert.True(two != null);
            Assert.Equal(1, pool.Count);
        }

        [Fact]
        public void DebugDraw_StrokesLinesAndOutlinesOrFillsBoxesOnThePainter()
        {
            var red = new Color(1f, 0f, 0f, 1f);
            var green = new Color(0f, 1f, 0f, 1f);
            var blue = new Color(0f, 0f, 1f, 0.5f);
            var painter = new Painter2D();
            var draw = new UIToolkitDebugDraw();
            IDebugDraw overlay = draw;
            draw.Begin(painter, null, 400f);

            overlay.Line(Vector3.zero, new Vector3(10f, 20f, 0f), red, 3f);
            Assert.Equal(red, painter.strokeColor);
            Assert.Equal(3f, painter.lineWidth);
            Assert.Equal(LineCap.Round, painter.lineCap);

            overlay.Box(Vector3.zero, Vector3.right, Vector3.one, Vector3.up, green, false);
            Assert.Equal(green, painter.strokeColor);
            Assert.Equal(2f, painter.lineWidth);
            overlay.Box(Vector3.zero, Vector3.right, Vector3.one, Vector3.up, blue, true);
            Assert.Equal(blue, painter.fillColor);

            // After End the frame's painter is gone, so drawing needs a new Begin.
            overlay.End();
            Assert.Throws<NullReferenceException>(() => overlay.Line(Vector3.zero, Vector3.one, red, 1f));
        }
    }
}

using System;
using System.Collections.Generic;
using BelraLix;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.StandIn;
using Xunit;

namespace Tests
{
    /// <summary>BelraLix Core's captures and image passes on the stand-in host: the camera image canvases read (camera
    /// stages), world group captures over the world batcher, image pass chains over retained surfaces, and colour
    /// filters.</summary>
    public class BelraLixRenderTests
    {
        static readonly int ImageSource = Shader.PropertyToID("_ImageSource");
        static readonly int ImageOutputBounds = Shader.PropertyToID("_ImageOutputBounds");

        /// <summary>The colour a filter's matrix gives for an input colour: each row weighs r, g and b and adds w.</summary>
        static Color Filtered(ColorMatrix m, Color c) => new Color(
            m.r.x * c.r + m.r.y * c.g + m.r.z * c.b + m.r.w,
            m.g.x * c.r + m.g.y * c.g + m.g.z * c.b + m.g.w,
            m.b.x * c.r + m.b.y * c.g + m.b.z * c.b + m.b.w, c.a);

        static void Near(Color expected, Color actual)
        {
            Assert.Equal(expected.r, actual.r, 4);
            Assert.Equal(expected.g, actual.g, 4);
            Assert.Equal(expected.b, actual.b, 4);
        }

        [Fact]
        public void ColorFilterChain_EachFilterMatrixTakesTheColourThePreviousOneGave()
        {
            var grey = new Color(0.25f, 0.25f, 0.25f, 1f);
            // Halving the light and then opening one stop gives it back.
            var chain = new List<ColorFilter> { new BrightnessFilter { Amount = 0.5f }, new ExposureFilter { Stops = 1f } };
            Color color = grey;
            foreach (ColorFilter filter in chain) color = Filtered(filter.ToMatrix(), color);
            Near(grey, color);

            // Contrast 2 pushes a dark grey away from mid-grey, inverting mirrors it, a half turn of hue keeps a grey.
            chain = new List<ColorFilter> { new ContrastFilter { Amount = 2f }, new InvertFilter(), new HueRotateFilter { Degrees = 180f } };
            color = grey;
            foreach (ColorFilter filter in chain) color = Filtered(filter.ToMatrix(), color);
            Near(new Color(1f, 1f, 1f, 1f), color);

            // A setting changed in the chain is announced once, read by its accessor and reaches the matrix.
            var contrast = (ContrastFilter)chain[0];
            var changed = new List<StateMember>();
            contrast.Changed += (IStateChangeSource source, in StateChange change) => changed.Add(change.Member);
            contrast.Amount = 1f;
            Assert.Equal(new[] { ContrastFilter.Members.Amount }, changed);
            Assert.Equal(1f, ContrastFilter.StateAccess.Amount.Get(contrast));
            Near(grey, Filtered(contrast.ToMatrix(), grey));
        }

        /// <summary>A source image: a surface laid out over a 40 by 20 area at one texel a unit, cleared to red.</summary>
        static RenderSurface Source(out ImageFrame frame)
        {
            var surface = new RenderSurface("Test source");
            surface.Ensure(new RasterLayout(new Rect(0f, 0f, 40f, 20f), Vector2.one, Vector2.zero));
            var fill = new CommandBuffer();
            fill.SetRenderTarget(surface.Texture);
            fill.ClearRenderTarget(RTClearFlags.Color, new Color(1f, 0f, 0f, 1f));
            Graphics.ExecuteCommandBuffer(fill);
            frame = new ImageFrame(surface);
            return surface;
        }

        [Fact]
        public void ImagePassChain_RecordsEachPassIntoItsOwnRetainedSurface()
        {
            Host.Start();
            using RenderSurface source = Source(out ImageFrame image);
            var blur = new Material(Shader.Find("Test/Blur"));
            var layout = new RasterLayout(new Rect(-4f, -4f, 48f, 28f), new Vector2(0.5f, 0.5f), Vector2.zero);
            using var context = new ImageRenderContext();

            context.Begin();
            ImageFrame first = context.Draw(image, layout, blur, new MaterialPropertyBlock());
            ImageFrame second = context.Draw(first, layout, blur, new MaterialPropertyBlock(), pass: 1);
            context.Execute();

            Assert.Equal(2, context.PassCount);
            Assert.NotSame(first.Texture, second.Texture);
            // Each pass drew its quad once into its surface, reading the frame before it, inside the border.
            IReadOnlyList<Commands.Draw> drawn = Commands.DrawnInto(second.Texture);
            Commands.Draw draw = Assert.Single(drawn);
            Assert.Same(blur, draw.Command.Material);
            Assert.Equal(1, draw.Command.Pass);
            Assert.Same(first.Texture, draw.Command.Properties.GetTexture(ImageSource));
            Rect bounds = second.Layout.Bounds;
            Assert.Equal(new Vector4(bounds.x, bounds.y, bounds.width, bounds.height), draw.Command.Properties.GetVector(ImageOutputBounds));
            Assert.Equal(layout.Viewport, draw.Viewport);
            Assert.Equal(layout.ContentViewport, draw.Scissor);
            Assert.Same(image.Texture, Assert.Single(Commands.DrawnInto(first.Texture)).Command.Properties.GetTexture(ImageSource));
            // The frame maps the plane onto its texels: the layout's lower-left corner is texture coordinate 0.
            Assert.Equal(Vector3.zero, second.PlaneToTexture.MultiplyPoint3x4(new Vector3(bounds.x, bounds.y)));

            // The next sequence draws the same operations into the same surfaces; the first pass's surface was
            // cleared before it was drawn again, so it holds one draw.
            context.Begin();
            ImageFrame again = context.Draw(image, layout, blur, new MaterialPropertyBlock());
            context.Execute();
            Assert.Same(first.Texture, again.Texture);
            Assert.Single(Commands.DrawnInto(again.Texture));
        }

        [Fact]
        public void ImagePassChain_RecordedIntoACallersStreamRunsWhenTheCallerExecutesIt()
        {
            Host.Start();
            using RenderSurface source = Source(out ImageFrame image);
            var tint = new Material(Shader.Find("Test/Tint"));
            var layout = new RasterLayout(new Rect(0f, 0f, 40f, 20f), Vector2.one, Vector2.zero);
            using var context = new ImageRenderContext();
            var stream = new CommandBuffer { name = "Caller" };

            context.Begin(stream);
            int first = context.Reserve(2);
            ImageFrame later = context.Draw(image, layout, tint, new MaterialPropertyBlock(), slot: first + 1);
            context.BeginGroup("second group");
            context.Draw(image, layout, tint, new MaterialPropertyBlock());
            context.Execute();

            // Nothing ran yet: the stream holds each pass's target, clear, viewport, scissor, matrices and draw.
            Assert.Empty(Commands.DrawnInto(later.Texture));
            var names = new List<string>();
            foreach (Commands.Command command in Commands.Of(stream)) names.Add(command.Name);
            Assert.Equal(new[]
            {
                "SetRenderTarget", "ClearRenderTarget", "SetViewport", "EnableScissorRect", "SetViewProjectionMatrices", "DrawMesh", "DisableScissorRect",
                "SetRenderTarget", "ClearRenderTarget", "SetViewport", "EnableScissorRect", "SetViewProjectionMatrices", "DrawMesh", "DisableScissorRect",
            }, names);
            Graphics.ExecuteCommandBuffer(stream);
            Assert.Single(Commands.DrawnInto(later.Texture));
        }

        [Fact]
        public void ImagePassChain_RefusesPassesOutsideASequenceAndSlotsWrittenTwice()
        {
            Host.Start();
            using RenderSurface source = Source(out ImageFrame image);
            var material = new Material(Shader.Find("Test/Pass"));
            var layout = new RasterLayout(new Rect(0f, 0f, 40f, 20f), Vector2.one, Vector2.zero);
            using var context = new ImageRenderContext();

            Assert.Throws<InvalidOperationException>(() => context.Draw(image, layout, material, new MaterialPropertyBlock()));
            context.Begin();
            int slot = context.Reserve(1);
            context.Draw(image, layout, material, new MaterialPropertyBlock(), slot: slot);
            Assert.Throws<InvalidOperationException>(() => context.Draw(image, layout, material, new MaterialPropertyBlock(), slot: slot));
            // A slot never reserved, an empty source and a group entered twice are refused too.
            Assert.Throws<ArgumentOutOfRangeException>(() => context.Draw(image, layout, material, new MaterialPropertyBlock(), slot: 5));
            Assert.Throws<ArgumentException>(() => context.Draw(default, layout, material, new MaterialPropertyBlock()));
            context.BeginGroup("group");
            Assert.Throws<InvalidOperationException>(() => context.BeginGroup("group"));
            context.Execute();
            Assert.Throws<InvalidOperationException>(() => context.Execute());
        }

        [Fact]
        public void CanvasCaptureBatcher_DrawsARunOfEqualStylesAsOneCombinedMesh()
        {
            Host.Start();
            var material = new Material(Shader.Find("Hidden/BelraLix/Canvas Capture"));
            Mesh Quad(float x)
            {
                var mesh = new Mesh();
                mesh.SetVertices(new[] { new Vector3(x, 0f), new Vector3(x, 1f), new Vector3(x + 1f, 1f), new Vector3(x + 1f, 0f) });
                mesh.SetTriangles(SquareTriangles, 0);
                return mesh;
            }
            Mesh left = Quad(0f), right = Quad(2f);
            var wide = new CanvasCaptureStyle(material, null, null, new Rect(0f, 0f, 10f, 10f), Vector2.zero, false);
            var narrow = new CanvasCaptureStyle(material, null, null, new Rect(0f, 0f, 5f, 5f), new Vector2(1f, 1f), false);
            var batcher = new CanvasCaptureBatcher();
            var commands = new CommandBuffer();

            batcher.Begin(64, 32);
            batcher.Add(left, 1, 0, wide);
            batcher.Add(right, 1, 0, wide);
            batcher.Add(left, 1, 0, narrow);
            batcher.Record(commands);

            // The two draws of one style became one mesh; the draw of another clip went alone, from its own mesh.
            IReadOnlyList<Commands.Command> draws = Commands.Of(commands);
            Assert.Equal(2, draws.Count);
            Assert.Equal(8, draws[0].Mesh.vertexCount);
            Assert.Equal(new Vector4(0f, 0f, 10f, 10f), draws[0].Properties.GetVector(Shader.PropertyToID("_ClipRect")));
            Assert.Equal(new Vector4(64f, 32f, 1f + 1f / 64f, 1f + 1f / 32f), draws[0].Properties.GetVector(Shader.PropertyToID("_ScreenParams")));
            Assert.Same(left, draws[1].Mesh);
            Assert.Equal(new Vector4(0f, 0f, 5f, 5f), draws[1].Properties.GetVector(Shader.PropertyToID("_ClipRect")));
            batcher.Dispose();
        }

        /// <summary>Stands for a scriptable pipeline other than the Universal one, such as HDRP.</summary>
        sealed class OtherPipeline : RenderPipelineAsset
        {
        }

        /// <summary>
        /// A camera rendering into a 64 by 32 texture cleared to blue, and a canvas drawn over it that reads the
        /// camera image beneath it: its stage records the copy and one canvas draw each frame.
        /// </summary>
        static RenderTexture StageOverCameraImage(bool universal, bool hdr, out Material canvasMaterial)
        {
            Host.Start();
            // Made after the start, whose reset destroys every object made before it.
            GraphicsSettings.defaultRenderPipeline = universal
                ? ScriptableObject.CreateInstance<UnityEngine.Rendering.Universal.UniversalRenderPipelineAsset>() : null;
            RenderTexture image = RenderTexture.GetTemporary(64, 32);
            var fill = new CommandBuffer();
            fill.SetRenderTarget(image);
            fill.ClearRenderTarget(RTClearFlags.Color, new Color(0f, 0f, 1f, 1f));
            Graphics.ExecuteCommandBuffer(fill);
            var camera = new GameObject("Camera").AddComponent<Camera>();
            camera.targetTexture = image;
            camera.allowHDR = hdr;
            var canvas = new GameObject("Canvas", typeof(RectTransform)).AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceCamera;
            canvas.worldCamera = camera;
            var quad = new Mesh { name = "Canvas quad" };
            quad.SetVertices(Square);
            quad.SetTriangles(SquareTriangles, 0);
            Material material = canvasMaterial = new Material(Shader.Find("Test/Canvas"));

            CameraStage.BeginPlanning();
            CameraStage stage = CameraStage.Resolve(canvas);
            stage.Enqueue(commands => commands.DrawMesh(quad, Matrix4x4.identity, material), readsImage: true);
            CameraStage.EndPlanning();
            // The camera's beginCameraRendering publishes the stage, which it then renders in the same frame.
            Host.Frame();
            return stage.Texture;
        }

        [Fact]
        public void CameraStage_BuiltinCopiesTheCameraImageBeneathTheCanvasAndDrawsItOver()
        {
            try
            {
                RenderTexture stage = StageOverCameraImage(false, false, out Material material);

                Assert.Equal(new Vector2Int(64, 32), new Vector2Int(stage.width, stage.height));
                // The camera's blue image was copied in first, then the canvas drew over it with the camera's matrices.
                Assert.Equal(new byte[] { 0, 0, 255, 255 }, Gpu.Memory(stage).Slice(0, 4).ToArray());
                Commands.Draw draw = Assert.Single(Commands.DrawnInto(stage));
                Assert.Same(material, draw.Command.Material);
                Assert.Equal(new Rect(0f, 0f, 64f, 32f), draw.Viewport);
            }
            finally { CameraStage.ReleaseAll(); }
        }

        [Fact]
        public void CameraStage_UniversalCopiesTheCameraColourInItsRenderGraphPass()
        {
            try
            {
                RenderTexture stage = StageOverCameraImage(true, true, out Material material);

                // The Universal asset allows HDR, so the stage is half float; the blue came through the pass's copy.
                Assert.Equal(UnityEngine.Experimental.Rendering.GraphicsFormat.R16G16B16A16_SFloat, stage.graphicsFormat);
                Span<byte> texel = Gpu.Memory(stage).Slice(0, 8);
                Assert.Equal(new Color(0f, 0f, 1f, 1f), new Color(Mathf.HalfToFloat(BitConverter.ToUInt16(texel)),
                    Mathf.HalfToFloat(BitConverter.ToUInt16(texel.Slice(2))), Mathf.HalfToFloat(BitConverter.ToUInt16(texel.Slice(4))),
                    Mathf.HalfToFloat(BitConverter.ToUInt16(texel.Slice(6)))));
                Assert.Same(material, Assert.Single(Commands.DrawnInto(stage)).Command.Material);
            }
            finally
            {
                CameraStage.ReleaseAll();
                GraphicsSettings.defaultRenderPipeline = null;
            }
        }

        [Fact]
        public void CameraStage_AnotherScriptablePipelineCannotGiveACanvasTheCameraImage()
        {
            Host.Start();
            var canvas = new GameObject("Canvas", typeof(RectTransform)).AddComponent<Canvas>();
            GraphicsSettings.defaultRenderPipeline = ScriptableObject.CreateInstance<OtherPipeline>();
            try
            {
                var error = Assert.Throws<NotSupportedException>(() => CameraStage.Resolve(canvas));
                Assert.Contains("Canvas 'Canvas'", error.Message);
            }
            finally { GraphicsSettings.defaultRenderPipeline = null; }
        }

        /// <summary>A world-space shape as a renderer of the package writes it into the batcher.</summary>
        sealed class Shape : MonoBehaviour, IWorldBatchSource
        {
            public bool RenderSuppressed { get; set; }
            public bool CastShadows { get; set; }
            public float Opacity { get; set; } = 1f;
            public Color Tint { get; set; } = Color.white;
            public int SortingLayerID => 0;
            public int SortingOrder { get; set; }
        }

        static readonly Vector3[] Square = { new Vector3(-1f, -1f), new Vector3(-1f, 1f), new Vector3(1f, 1f), new Vector3(1f, -1f) };
        static readonly int[] SquareTriangles = { 0, 1, 2, 2, 3, 0 };

        /// <summary>A camera ten units in front of a group at the origin, the group, and a square shape in it.</summary>
        static Shape WorldGroup(out Transform root, out Shape presenter, Material material)
        {
            Host.Start();
            var camera = new GameObject("Camera").AddComponent<Camera>();
            camera.transform.position = new Vector3(0f, 0f, -10f);
            root = new GameObject("Group").transform;
            presenter = root.gameObject.AddComponent<Shape>();
            var shape = new GameObject("Square").AddComponent<Shape>();
            shape.transform.SetParent(root, false);
            var white = new[] { Color.white, Color.white, Color.white, Color.white };
            WorldBatcher.Shared.Write(shape, material, Square, white, SquareTriangles);
            return shape;
        }

        [Fact]
        public void WorldGroupCapture_DrawsTheGeometryItsSourcesWroteIntoTheBatcher()
        {
            var world = new Material(Shader.Find("BelraLix/World")) { name = "Square material" };
            Shape shape = WorldGroup(out Transform root, out Shape presenter, world);
            shape.Tint = new Color(0.5f, 1f, 1f, 1f);
            shape.Opacity = 0.5f;
            int completed = 0;
            using var capture = new WorldGroupCapture(root, presenter, () => new Rect(-1f, -1f, 2f, 2f), output => output, () => completed++);
            Host.Frame();

            Assert.Equal(1, completed);
            Assert.True(capture.IsReady);
            Assert.Equal(1UL, capture.Revision);
            Assert.Equal(new Rect(-1f, -1f, 2f, 2f), capture.SourceBounds);
            // The capture draws the square itself, so the batcher no longer does.
            Assert.False(WorldBatcher.Shared.IsDrawn(shape));
            Commands.Draw draw = Assert.Single(Commands.DrawnInto(capture.Frame.Texture));
            Assert.Equal(Square, draw.Command.Mesh.vertices);
            Assert.Equal(SquareTriangles, draw.Command.Mesh.GetIndices(0));
            // The segment's colours carry the tint on rgb and the opacity on alpha, converted to linear.
            var colors = new List<Color>();
            draw.Command.Mesh.GetColors(colors);
            Assert.Equal(Mathf.GammaToLinearSpace(0.5f), colors[0].r, 4);
            Assert.Equal(0.5f, colors[0].a, 4);
            // A world material is drawn through a capture clone on the UI shader.
            Assert.Equal("Square material (Canvas group)", draw.Command.Material.name);
            Assert.Equal("BelraLix/UI", draw.Command.Material.shader.name);
            // The image maps the group's plane onto the surface: the square's corner lies inside the border.
            Vector3 corner = capture.Frame.PlaneToTexture.MultiplyPoint3x4(new Vector3(-1f, -1f));
            Assert.InRange(corner.x, 0.001f, capture.Frame.Layout.UvRect.xMax);

            // Each frame draws the group anew, until it is frozen: then it keeps its image.
            Host.Frame();
            Assert.Equal(2UL, capture.Revision);
            capture.Frozen = true;
            Host.Frame();
            Assert.Equal(2UL, capture.Revision);
            capture.Dispose();
            Assert.True(WorldBatcher.Shared.IsDrawn(shape));
        }

        [Fact]
        public void WorldGroupCapture_AMaterialWithoutACapturePassFailsTheFrameAndClearsThePresenter()
        {
            var plain = new Material(Shader.Find("Test/Plain"));
            WorldGroup(out Transform root, out Shape presenter, plain);
            WorldBatcher.Shared.Write(presenter, new Material(Shader.Find("BelraLix/World")), Square,
                new[] { Color.white, Color.white, Color.white, Color.white }, SquareTriangles);
            var errors = new List<string>();
            Application.logMessageReceived += (message, _, type) => { if (type == LogType.Exception) errors.Add(message); };
            int completed = 0;
            using var capture = new WorldGroupCapture(root, presenter, () => new Rect(-1f, -1f, 2f, 2f), output => output, () => completed++);
            Host.Frame();

            Assert.False(capture.IsReady);
            Assert.Equal(1, completed);
            Assert.Contains(errors, e => e.Contains("Canvas group alpha contract"));
            Assert.Null(WorldBatcher.Shared.GeometryRevision(presenter));
        }

        [Fact]
        public void WorldBatcher_RefusesGeometryThatDoesNotHoldTogether()
        {
            Host.Start();
            var shape = new GameObject("Shape").AddComponent<Shape>();
            var material = new Material(Shader.Find("BelraLix/World"));
            var white = new[] { Color.white, Color.white, Color.white, Color.white };
            Assert.Throws<ArgumentOutOfRangeException>(() => WorldBatcher.Shared.Write(shape, material, Square, white, new[] { 0, 1, 4 }));
            Assert.Throws<ArgumentException>(() => WorldBatcher.Shared.Write(shape, material, Square, new[] { Color.white }, SquareTriangles));
            Assert.Throws<ArgumentException>(() => WorldBatcher.Shared.Write(shape, material, Square, white, new[] { 0, 1 }));
            Assert.Null(WorldBatcher.Shared.GeometryRevision(shape));

            // Two segments of one material are gathered back to back; each visit hands out its own run.
            WorldBatcher.Shared.Write(shape, material, Square, white, SquareTriangles);
            WorldBatcher.Shared.Write(shape, material, Square, white, SquareTriangles, uvs0: new Vector4[4]);
            var runs = new List<(int vertexOffset, int triangleOffset, bool uvs)>();
            unsafe
            {
                WorldBatcher.Shared.VisitGeometry(shape, segment => runs.Add((segment.vertexOffset, segment.triangleOffset, segment.uvs0 != null)));
            }
            Assert.Equal(new[] { (0, 0, false), (4, 6, true) }, runs);
            WorldBatcher.Shared.ClearRenderData(shape);
            Assert.Null(WorldBatcher.Shared.GeometryRevision(shape));
        }

        [Fact]
        public void RasterLayout_RefusesEmptyAreasAndImagesPastTheDeviceLimit()
        {
            Assert.Throws<ArgumentOutOfRangeException>(() => new RasterLayout(new Rect(0f, 0f, 0f, 10f), Vector2.one, Vector2.zero));
            Assert.Throws<ArgumentOutOfRangeException>(() => new RasterLayout(new Rect(0f, 0f, 10f, 10f), new Vector2(1f, float.NaN), Vector2.zero));
            // 10 units at 2000 texels a unit is wider than the 16384 texels a texture may have.
            Assert.Throws<InvalidOperationException>(() => new RasterLayout(new Rect(0f, 0f, 10f, 1f), new Vector2(2000f, 1f), Vector2.zero));

            // Edges snap outward to whole texels and take a two-texel border: x 10.3 at density 2 starts at texel 18.
            var layout = new RasterLayout(new Rect(10.3f, 0f, 100f, 50f), new Vector2(2f, 2f), Vector2.zero);
            Assert.Equal(9f, layout.Bounds.x, 4);
            Assert.Equal(new Vector2Int(205, 104), layout.Size);
            Assert.Equal(new Vector2Int(208, 104), layout.Capacity);
            Assert.Equal(new Rect(2f, 2f, 201f, 100f), layout.ContentViewport);
        }

        [Fact]
        public void RenderSurface_RefusesALayoutWithoutTexels()
        {
            Host.Start();
            using var surface = new RenderSurface("Empty");
            Assert.Throws<ArgumentException>(() => surface.Ensure(default(RasterLayout)));
        }

        [Fact]
        public void CanvasGroupCapture_DrawsTheGroupIntoItsImageAndHidesTheOriginalUntilDisposed()
        {
            Host.Start();
            var canvas = new GameObject("Canvas", typeof(RectTransform)).AddComponent<Canvas>();
            var source = new GameObject("Group", typeof(RectTransform)).GetComponent<RectTransform>();
            source.SetParent(canvas.transform, false);
            source.sizeDelta = new Vector2(200f, 100f);
            // A text label is the group's content: its glyph quads are what the capture draws.
            var image = new GameObject("Label", typeof(RectTransform)).AddComponent<UniText>();
            image.rectTransform.SetParent(source, false);
            image.rectTransform.sizeDelta = new Vector2(200f, 100f);
            image.FontStack = new FontStack { families = new[] { new FontFamily { name = "DejaVu Sans", fonts = new[] {
                UniTextFont.CreateFontAsset(System.IO.File.ReadAllBytes("/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf"), 0, out _) } } } };
            image.Text = "Captured";
            var presenter = new GameObject("Presenter", typeof(RectTransform), typeof(CanvasRenderer)).GetComponent<RectTransform>();
            presenter.SetParent(canvas.transform, false);
            Host.Frame();
            Material drawn = image.canvasRenderer.GetMaterial(0);
            int completed = 0;
            var capture = new CanvasGroupCapture(source, presenter, () => new Rect(-100f, -50f, 200f, 100f), () => completed++);
            Host.Frame();

            Assert.Equal(1, completed);
            Assert.True(capture.IsReady);
            Assert.Equal(1UL, capture.Revision);
            Assert.NotEmpty(Commands.DrawnInto(capture.Frame.Texture));
            // The label now shows through the capture: its own renderer draws with the suppressing material meanwhile.
            Assert.NotSame(drawn, image.canvasRenderer.GetMaterial(0));
            capture.Dispose();
            Assert.Same(drawn, image.canvasRenderer.GetMaterial(0));
        }
    }
}

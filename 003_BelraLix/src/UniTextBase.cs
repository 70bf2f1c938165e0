using System;
using System.Collections.Generic;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace BelraLix
{
    /// <summary>
    /// The text graphic: it shows <see cref="Text"/> (or a loaded <see cref="Document"/>) in its
    /// rect with the font stack, size, colour and alignment set on it, and the markup of its styles.
    /// A change marks what it affects dirty (<see cref="SetDirty"/>); when the canvases update, the
    /// text is parsed, its modifiers applied, shaped, laid out in the rect (shrunk to fit when
    /// <see cref="AutoSize"/> is on) and built into glyph quads that go to the canvas renderer.
    /// </summary>
    [ExecuteAlways]
    [DisallowMultipleComponent]
    public abstract partial class UniTextBase : MaskableGraphic
    {
        private const UniTextDirty Reshape = UniTextDirty.Text | UniTextDirty.Font | UniTextDirty.Direction;

        [SerializeField] private string text = string.Empty;
        [SerializeField] private FontStack fontStack;
        [SerializeField, Min(0f)] private float fontSize = 36f;
        [SerializeField] private HorizontalAlignment alignment = HorizontalAlignment.Start;
        [SerializeField] private VerticalAlignment verticalAlignment = VerticalAlignment.Top;
        [SerializeField] private bool wordWrap = true;
        [SerializeField, Min(0f)] private float lineSpacing = 1f;
        [Tooltip("Room kept free inside the rect: left, bottom, right, top.")]
        [SerializeField] private Vector4 padding;
        [SerializeField] private UniTextRenderMode renderMode = UniTextRenderMode.SDF;
        [SerializeField] private bool autoSize;
        [SerializeField, Min(0f)] private float minFontSize = 10f;
        [SerializeField, Min(0f)] private float maxFontSize = 72f;
        [Tooltip("Tried in order before the font size shrinks when the text does not fit.")]
        [SerializeReference] private List<FitStep> fitSteps = new List<FitStep>();

        [NonSerialized] private UniTextBuffers buffers;
        [NonSerialized] private TextProcessor textProcessor;
        [NonSerialized] private UniTextMeshGenerator meshGenerator;
        [NonSerialized] private UniTextFontProvider fontProvider;
        [NonSerialized] private FontStack providerStack;
        [NonSerialized] private ScanProfile scanProfile;
        [NonSerialized] private Rope document;
        [NonSerialized] private bool ownsDocument;
        [NonSerialized] private UniTextDirty dirty = UniTextDirty.All;
        [NonSerialized] private Rect laidOutRect;
        [NonSerialized] private float currentFontSize;
        [NonSerialized] private Mesh mesh;
        [NonSerialized] private readonly List<Action> postCommit = new List<Action>();
        [NonSerialized] private float phaseOrigin;

        /// <summary>Raised once per frame while the text is enabled, after its components updated.</summary>
        public event Action FrameUpdated;

        /// <summary>Raised after a text finished its processing and handed its mesh on.</summary>
        public static event Action ProcessingEnded;

        /// <summary>Raised after the lines were laid out anew.</summary>
        public event Action LayoutCommitted;

        /// <summary>Raised once a rebuild was handed to the renderer, with what it changed.</summary>
        public event Action<UniTextCommitChanges> Committed;

        /// <summary>Raised when the shown document was replaced.</summary>
        public event Action DocumentChanged;

        /// <summary>Runs before the glyph quads are built.</summary>
        public OrderedEvent BeforeGenerateMesh { get; } = new OrderedEvent();

        /// <summary>Resolves the width lines wrap at from the content box.</summary>
        public OrderedEvent<LayoutWidthContext> OnResolveLayoutWidth { get; } = new OrderedEvent<LayoutWidthContext>();

        /// <summary>The source text with its markup. Setting it drops a loaded document.</summary>
        public string Text
        {
            get => text;
            set
            {
                value ??= string.Empty;
                if (document == null && text == value) return;
                ReleaseDocument();
                text = value;
                SetDirty(UniTextDirty.Text);
            }
        }

        /// <summary>The loaded document the text shows, null when it shows <see cref="Text"/>.</summary>
        public Rope Document => document;

        public FontStack FontStack
        {
            get => fontStack;
            set { if (fontStack == value) return; fontStack = value; SetDirty(UniTextDirty.Font); }
        }

        /// <summary>The base font size in pixels.</summary>
        public float FontSize
        {
            get => fontSize;
            set { if (fontSize == value) return; fontSize = value; SetDirty(UniTextDirty.Layout); }
        }

        public HorizontalAlignment Alignment
        {
            get => alignment;
            set { if (alignment == value) return; alignment = value; SetDirty(UniTextDirty.Layout); }
        }

        public VerticalAlignment VerticalAlignment
        {
            get => verticalAlignment;
            set { if (verticalAlignment == value) return; verticalAlignment = value; SetDirty(UniTextDirty.Layout); }
        }

        public bool WordWrap
        {
            get => wordWrap;
            set { if (wordWrap == value) return; wordWrap = value; SetDirty(UniTextDirty.Layout); }
        }

        /// <summary>The line height as a multiple of the fonts' line height.</summary>
        public float LineSpacing
        {
            get => lineSpacing;
            set { if (lineSpacing == value) return; lineSpacing = value; SetDirty(UniTextDirty.Layout); }
        }

        /// <summary>Room kept free inside the rect: x left, y bottom, z right, w top.</summary>
        public Vector4 Padding
        {
            get => padding;
            set { if (padding == value) return; padding = value; SetDirty(UniTextDirty.Layout); }
        }

        public UniTextRenderMode RenderMode
        {
            get => renderMode;
            set { if (renderMode == value) return; renderMode = value; SetDirty(UniTextDirty.Mesh); }
        }

        /// <summary>Shrinks the size from <see cref="MaxFontSize"/> down to <see cref="MinFontSize"/> until the text fits the rect.</summary>
        public bool AutoSize
        {
            get => autoSize;
            set { if (autoSize == value) return; autoSize = value; SetDirty(UniTextDirty.Layout); }
        }

        public float MinFontSize
        {
            get => minFontSize;
            set { if (minFontSize == value) return; minFontSize = value; SetDirty(UniTextDirty.Layout); }
        }

        public float MaxFontSize
        {
            get => maxFontSize;
            set { if (maxFontSize == value) return; maxFontSize = value; SetDirty(UniTextDirty.Layout); }
        }

        /// <summary>The steps auto-size tries before the size shrinks; mark the text dirty after changing them.</summary>
        public List<FitStep> FitSteps => fitSteps;

        /// <summary>The size the text is laid out at: the fitted size with auto-size on, else <see cref="FontSize"/>.</summary>
        public float CurrentFontSize => currentFontSize > 0f ? currentFontSize : fontSize;

        /// <summary><see cref="CurrentFontSize"/> over <see cref="FontSize"/>.</summary>
        public float FontSizeScale => fontSize > 0f ? CurrentFontSize / fontSize : 1f;

        public UniTextBuffers Buffers => buffers ??= new UniTextBuffers();

        public TextProcessor TextProcessor => textProcessor ??= new TextProcessor(Buffers);

        public UniTextMeshGenerator MeshGenerator => meshGenerator ??= new UniTextMeshGenerator();

        /// <summary>The fonts of the stack, or of the settings' default stack when none is set or it has no family; null without fonts.</summary>
        public UniTextFontProvider FontProvider
        {
            get
            {
                FontStack stack = fontStack?.families?.Length > 0 ? fontStack : UniTextSettings.DefaultFontStack;
                if (stack != providerStack)
                {
                    providerStack = stack;
                    fontProvider = stack != null ? new UniTextFontProvider(stack) : null;
                    fontProvider?.SetNormalization(UniTextSettings.FontNormalizeMetric, UniTextSettings.FontNormalizeTarget);
                }
                return fontProvider;
            }
        }

        /// <summary>Which chars a document scan treats as markup triggers: those of the styles' rules.</summary>
        public ScanProfile ScanProfile
        {
            get
            {
                var triggers = new System.Text.StringBuilder();
                foreach (UniTextStyle style in Styles)
                    if (style?.rule != null) triggers.Append(style.rule.ScanTriggers);
                scanProfile ??= new ScanProfile();
                scanProfile.SetTriggers(triggers.ToString());
                return scanProfile;
            }
        }

        /// <summary>Seconds since the text was enabled; the phase animated modifiers run at.</summary>
        public float PhaseTime => Time.time - phaseOrigin;

        /// <summary>True once the text was laid out and handed on at least once.</summary>
        public bool HasCommittedLayout { get; private set; }

        /// <summary>The laid-out content's box in the rect's local space at the last commit.</summary>
        public Rect CommittedContentBounds { get; private set; }

        /// <summary>The markup styles the text parses with; none here.</summary>
        protected virtual IReadOnlyList<UniTextStyle> Styles => Array.Empty<UniTextStyle>();

        /// <summary>
        /// Shows the rope instead of <see cref="Text"/>; with takeOwnership the text disposes it
        /// when it is replaced or the text is destroyed.
        /// </summary>
        public void SetDocument(Rope rope, bool takeOwnership)
        {
            if (ReferenceEquals(rope, document))
            {
                ownsDocument |= takeOwnership;
                return;
            }
            ReleaseDocument();
            document = rope;
            ownsDocument = rope != null && takeOwnership;
            text = rope?.ToString() ?? string.Empty;
            SetDirty(UniTextDirty.Text);
            ResetViewPosition();
            DocumentChanged?.Invoke();
        }

        private void ReleaseDocument()
        {
            if (document == null) return;
            if (ownsDocument) document.Dispose();
            document = null;
            ownsDocument = false;
        }

        /// <summary>Marks what changed; the text rebuilds from there when the canvases next update.</summary>
        public void SetDirty(UniTextDirty flags)
        {
            if (flags == UniTextDirty.None) return;
            dirty |= flags;
            SetVerticesDirty();
        }

        /// <summary>Runs the action once, after the next rebuild was handed on.</summary>
        public void QueuePostCommit(Action action)
        {
            if (action == null) return;
            postCommit.Add(action);
            SetVerticesDirty();
        }

        public override Color color
        {
            get => base.color;
            set { if (base.color == value) return; base.color = value; dirty |= UniTextDirty.Mesh; }
        }

        protected override void OnEnable()
        {
            phaseOrigin = Time.time;
            dirty = UniTextDirty.All;
            base.OnEnable();
        }

        protected override void OnDestroy()
        {
            ReleaseDocument();
            buffers?.Dispose();
            buffers = null;
            meshGenerator?.ReleaseUnion();
            textProcessor = null;
            base.OnDestroy();
        }

        protected override void OnRectTransformDimensionsChange()
        {
            base.OnRectTransformDimensionsChange();
            SetDirty(UniTextDirty.Layout);
        }

        protected virtual void LateUpdate() => FrameUpdated?.Invoke();

        protected override void UpdateGeometry()
        {
            UniTextFontProvider fonts = FontProvider;
            if (fonts == null || fonts.FontCount == 0)
            {
                Debug.LogError($"{GetType().Name} on '{name}' has no font: set a font stack or the default one in UniTextSettings.", this);
                base.UpdateGeometry();
                return;
            }

            UniTextCommitChanges changes = UniTextCommitChanges.Appearance;
            Rect rect = rectTransform != null ? rectTransform.rect : default;
            if ((dirty & Reshape) != 0)
            {
                TextProcessor.Parse(text.AsSpan(), Styles, RevealedChars(text), MarkupChrome);
                TextProcessor.ApplyModifiers();
                TextProcessor.Shape(fonts, 2);
                changes |= UniTextCommitChanges.Content;
            }
            if ((dirty & (Reshape | UniTextDirty.Layout)) != 0 || rect != laidOutRect)
            {
                LayOut(rect);
                changes |= UniTextCommitChanges.Layout;
            }
            if ((dirty & (Reshape | UniTextDirty.Layout | UniTextDirty.Positions)) != 0) changes |= UniTextCommitChanges.GlyphGeometry;
            dirty = UniTextDirty.None;
            if ((changes & UniTextCommitChanges.Layout) != 0) LayoutCommitted?.Invoke();

            BeforeGenerateMesh.Invoke();
            Rect content = ContentBox(rect);
            Rect bounds = TextProcessor.LayoutBounds;
            float top = content.yMax;
            if (verticalAlignment == VerticalAlignment.Middle) top -= (content.height - bounds.height) * 0.5f;
            else if (verticalAlignment == VerticalAlignment.Bottom) top -= content.height - bounds.height;
            Vector2 scroll = CommitDocumentGeometry(bounds);
            top += scroll.y;
            MeshGenerator.Generate(Buffers, fonts, renderMode, new Vector2(content.xMin + scroll.x, top), content, color);
            GlyphAtlas.Flush();
            GlyphUnionTable.CommitDeferredFrees();
            GlyphUnionTable.Flush();
            HandOnMesh();
            CommittedContentBounds = new Rect(content.xMin + scroll.x + bounds.x, top - bounds.yMax, bounds.width, bounds.height);
            HasCommittedLayout = true;

            Committed?.Invoke(changes);
            if (postCommit.Count > 0)
            {
                Action[] queued = postCommit.ToArray();
                postCommit.Clear();
                foreach (Action action in queued) action();
            }
            ProcessingEnded?.Invoke();
        }

        private Rect ContentBox(Rect rect) =>
            new Rect(rect.xMin + padding.x, rect.yMin + padding.y,
                Math.Max(0f, rect.width - padding.x - padding.z), Math.Max(0f, rect.height - padding.y - padding.w));

        // Lays the lines out in the rect's content box, at the size that fits it with auto-size on.
        private void LayOut(Rect rect)
        {
            laidOutRect = rect;
            Rect content = ContentBox(rect);
            var widthContext = new LayoutWidthContext { box = content, width = content.width };
            OnResolveLayoutWidth.Invoke(ref widthContext);
            var settings = new TextProcessSettings
            {
                fontSize = fontSize, width = widthContext.width, height = content.height, wordWrap = wordWrap,
                alignment = alignment, verticalAlignment = verticalAlignment, lineSpacing = lineSpacing, direction = 2,
            };
            if (autoSize)
            {
                settings.fontSize = FitSolver.Solve(TextProcessor, fitSteps, minFontSize, maxFontSize, settings.width,
                    content.height, settings, true, out _);
            }
            else
            {
                TextProcessor.ResetFitAdjustments();
            }
            currentFontSize = settings.fontSize;
            TextProcessor.Layout(in settings);
        }

        // Packs the generator's quads into the mesh: position, colour, uv0 (atlas u, v, page or union
        // record, ems per uv) and uv1 (frame width, synthetic bold, cluster) in one stream, 16-bit
        // indices while they fit.
        private unsafe void HandOnMesh()
        {
            UniTextMeshGenerator generator = MeshGenerator;
            mesh ??= new Mesh { name = nameof(UniText) };
            mesh.Clear();
            int vertices = generator.VertexCount, indices = generator.TriangleCount;
            if (vertices > 0)
            {
                mesh.SetVertexBufferParams(vertices,
                    new VertexAttributeDescriptor(VertexAttribute.Position, VertexAttributeFormat.Float32, 3),
                    new VertexAttributeDescriptor(VertexAttribute.Color, VertexAttributeFormat.UNorm8, 4),
                    new VertexAttributeDescriptor(VertexAttribute.TexCoord0, VertexAttributeFormat.Float32, 4),
                    new VertexAttributeDescriptor(VertexAttribute.TexCoord1, VertexAttributeFormat.Float32, 4));
                var packed = new NativeArray<byte>(vertices * 48, Allocator.Temp);
                try
                {
                    fixed (Vector3* positions = generator.Vertices)
                    fixed (Color32* colors = generator.ColorData)
                    fixed (Vector4* uv0 = generator.Uv0)
                    fixed (Vector4* uv1 = generator.Uv1)
                    {
                        mesh.bounds = CanvasMeshBurst.Pack(positions, colors, uv0, uv1, null, null, vertices,
                            (byte*)NativeArrayUnsafeUtility.GetUnsafePtr(packed));
                    }
                    mesh.SetVertexBufferData(packed, 0, 0, packed.Length);
                }
                finally
                {
                    packed.Dispose();
                }
                if (vertices <= ushort.MaxValue + 1)
                {
                    var narrow = new ushort[indices];
                    fixed (int* source = generator.Triangles)
                    fixed (ushort* target = narrow)
                        CanvasMeshBurst.Narrow(source, target, indices);
                    mesh.SetIndexBufferParams(indices, IndexFormat.UInt16);
                    mesh.SetIndexBufferData(narrow, 0, 0, indices);
                }
                else
                {
                    mesh.SetIndexBufferParams(indices, IndexFormat.UInt32);
                    mesh.SetIndexBufferData(generator.Triangles, 0, 0, indices);
                }
                mesh.subMeshCount = 1;
                mesh.SetSubMesh(0, new SubMeshDescriptor(0, indices));
            }
            canvasRenderer.SetMesh(mesh);
        }
    }
}

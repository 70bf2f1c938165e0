/*
 * Captures a UI subtree into a render texture each frame and shows that image through a separate
 * presenter CanvasRenderer. Constructed captures are registered in static tables keyed by root
 * transform and by presenter renderer, and a pre-rendering tick keeps RenderAll subscribed at the
 * end of Canvas.willRenderCanvases. Each frame RenderAll resets per-frame state, collects every
 * capture's draws as open and pop brackets over the hierarchy, and prepares bounds depth first so
 * that producers come before their consumers. It then resolves camera stages, requests visible
 * areas, pushes input requests from consumers back to producers, and renders producers before
 * consumers, firing each completion callback once. A capture whose presenter appears among another
 * capture's draws is that capture's producer. Release unregisters the capture and unhooks the
 * event when the last capture goes.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace BelraLix
{
    public sealed partial class CanvasGroupCapture : GroupCapture
    {
        /// <summary>
        /// Every live capture; RenderAll copies it into ordered each frame so captures disposed
        /// during the frame do not disturb the iteration.
        /// </summary>
        private static readonly List<CanvasGroupCapture> captures = new();
        private static readonly List<CanvasGroupCapture> ordered = new();
        /// <summary>
        /// Captures that finished PrepareCapture, in completion order; a producer is always added
        /// before any consumer that depends on it.
        /// </summary>
        private static readonly List<CanvasGroupCapture> prepared = new();
        /// <summary>
        /// Captures grouped by rootKey and kept sorted by ascending order, so family[0] is the
        /// first composition step and family[^1] the last.
        /// </summary>
        private static readonly Dictionary<Transform, List<CanvasGroupCapture>> roots = new();
        /// <summary>
        /// Maps each presenter renderer to its capture; a draw of a key renderer marks that capture
        /// as a producer of the drawing capture.
        /// </summary>
        private static readonly Dictionary<CanvasRenderer, CanvasGroupCapture> presenters = new();
        private static readonly List<Canvas> beneath = new();
        private static readonly Comparison<Canvas> overlayOrder = OverlayOrder;
        private static readonly Comparison<Canvas> cameraOrder = CameraOrder;
        /// <summary>
        /// All canvases in the scene, found at most once per frame by CollectBeneath and cleared in
        /// RenderAll's finally block.
        /// </summary>
        private static Canvas[] canvases;
        private static readonly Action schedule = Schedule;
        private static readonly Canvas.WillRenderCanvases renderAll = RenderAll;
        private static FieldInfo canvasRenderEventField;
        /// <summary>
        /// The combined event delegate read right after renderAll was last added; Schedule compares
        /// against it to detect later changes.
        /// </summary>
        private static Canvas.WillRenderCanvases scheduledRenderEvent;
        private static TickHandle scheduleHandle;
        /// <summary>
        /// Reentrancy guard, so a nested willRenderCanvases call during RenderAll does nothing.
        /// </summary>
        private static bool rendering;

        /// <summary>
        /// Capture renderers cached across frames by CanvasRenderer; entries missing from
        /// membership at the end of CollectFrame are released.
        /// </summary>
        private readonly Dictionary<CanvasRenderer, CanvasCaptureRenderer> renderers = new();
        private readonly HashSet<CanvasRenderer> membership = new();
        private readonly List<CanvasCaptureRenderer> retired = new();
        private readonly List<CanvasGroup> alphaGroups = new();
        private readonly List<Matrix4x4> planes = new();
        private readonly Component root;
        private readonly CanvasRenderer rootRenderer;
        private readonly RectTransform source;
        private readonly Transform rootKey;
        private readonly bool beforeSource;
        private readonly Component underlay;
        private readonly CaptureScope scope;
        private readonly int order;
        private readonly Action completed;
        private readonly Action<CommandBuffer> recordSurface;
        private readonly Func<Rect, Rect> presentationBounds;
        private readonly CanvasCaptureBatcher batches = new();
        private float planeScale = 1f;
        /// <summary>
        /// This frame's bracketed draw list: an open entry when a renderer is added, and a pop
        /// entry once its children are collected.
        /// </summary>
        private PooledBuffer<Draw> draws;
        /// <summary>
        /// Index into planes that new draws use; 0 is the presenter's root canvas, and
        /// CollectBeneath changes it for other root canvases.
        /// </summary>
        private int plane;
        /// <summary>
        /// 0 not started, 1 rendering, 2 rendered, 3 failed; state 1 found again during recursion
        /// means a cycle.
        /// </summary>
        private int renderState;
        /// <summary>
        /// The transform where the capture's image is presented again; group alphas, masks and
        /// stencil depth are taken up to it.
        /// </summary>
        private Transform boundary;
        private Rect surfaceRect;
        /// <summary>
        /// 0 not started, 1 in progress, 2 prepared; the same cycle check as renderState, used by
        /// PrepareCapture.
        /// </summary>
        private int prepareState;
        /// <summary>
        /// True unless a consumer that is not before-source draws this capture's presenter, in
        /// which case only that consumer's requests size it.
        /// </summary>
        private bool presented;
        private bool completedFrame;
        private Rect visualBounds;
        private Vector2 gridOrigin;
        /// <summary>
        /// Maps source-local space to the presenter's root canvas plane; identity while the
        /// presenter is inactive.
        /// </summary>
        private Matrix4x4 sourceToCanvas;
        /// <summary>
        /// Set when a producer renders on a camera stage, so this surface is recorded through that
        /// stage instead of being executed at once.
        /// </summary>
        private bool deferredSurface;

        public CanvasGroupCapture(RectTransform source, Component presenter, Func<Rect> bounds,
            Action completed, CaptureScope scope = CaptureScope.Children, int order = 0,
            Func<Rect, Rect> requiredInput = null, bool beforeSource = false, Component underlay = null,
            Func<Rect, Rect> presentationBounds = null) : base("Canvas group", bounds, requiredInput)
        {
            // Caches the method group as one delegate so Stage.Enqueue gets the same instance
            // every frame.
            recordSurface = RecordSurface;
            if (source == null) throw new ArgumentNullException(nameof(source));
            this.source = source;
            if (presenter == null) throw new ArgumentNullException(nameof(presenter));
            root = presenter;
            if (!presenter.TryGetComponent(out CanvasRenderer presenterRenderer))
                throw new ArgumentException(presenter.name + " has no CanvasRenderer to present through.",
                    nameof(presenter));
            rootRenderer = presenterRenderer;
            if (underlay != null && !underlay.TryGetComponent(out CanvasRenderer _))
                throw new ArgumentException(underlay.name + " has no CanvasRenderer to present through.",
                    nameof(underlay));
            this.beforeSource = beforeSource;
            this.underlay = underlay;
            // Before-source captures are grouped under their presenter transform rather than the
            // source, so they do not share composition order with captures of the source itself.
            rootKey = beforeSource ? presenter.transform : source;
            this.scope = scope;
            this.order = order;
            this.presentationBounds = presentationBounds;
            this.completed = completed ?? throw new ArgumentNullException(nameof(completed));
            // A renderer can present one capture only, since presenters maps it to a single
            // producer.
            if (presenters.ContainsKey(rootRenderer))
                throw new ArgumentException("The presenter already presents a Canvas group capture.", nameof(presenter));
            // Two captures of one root with equal order would make the family order ambiguous, so
            // it is rejected.
            if (roots.TryGetValue(rootKey, out List<CanvasGroupCapture> existing) &&
                existing.Exists(item => item.order == order))
                throw new ArgumentException("The source already has a capture with this composition order.",
                    nameof(order));
            RequireCanvasEvent();
            CanvasCaptureRenderer.RequireResources();
            CanvasCaptureMaterialPool.RequireResources();
            // Accessing the instance creates the UI update registry if needed, so its own
            // willRenderCanvases handler is subscribed before renderAll is.
            _ = CanvasUpdateRegistry.instance;
            // The schedule tick is turned on only with the first capture and turned off again in
            // Release with the last one.
            if (captures.Count == 0) CoreLoop.CanvasPreRendering.Toggle(ref scheduleHandle, schedule, true);
            captures.Add(this);
            if (existing == null) roots.Add(rootKey, existing = new List<CanvasGroupCapture>());
            existing.Add(this);
            // Resorting after each add keeps ascending order; with orders 0 and 5, the order-5
            // capture collects the order-0 capture's presenter.
            existing.Sort(delegate(CanvasGroupCapture a, CanvasGroupCapture b) { return a.order.CompareTo(b.order); });
            presenters.Add(rootRenderer, this);
            Open();
        }

        public RenderTexture Texture => texture;
        public Rect Rect { get; private set; }
        public Matrix4x4 LocalToTexture { get; private set; }
        public RasterLayout Layout => surface.Layout;
        public Matrix4x4 LocalToPlane { get; private set; }
        internal bool Screen { get; set; }
        internal CameraStage Stage { get; private set; }
        internal bool Hdr { get; set; }
        internal bool HdrSurface { get; private set; }

        private protected override Transform Owner => source;

        private RenderTexture texture => surface.Texture;

        /// <summary>
        /// Resolves the private static backing field of Canvas.willRenderCanvases once, and throws
        /// at construction if it is missing or typed differently.
        /// </summary>
        private static void RequireCanvasEvent()
        {
            if (canvasRenderEventField != null) return;
            FieldInfo field = typeof(Canvas).GetField("willRenderCanvases", BindingFlags.Static |
                BindingFlags.NonPublic);
            if (field == null || field.FieldType != typeof(Canvas.WillRenderCanvases))
                throw new NotSupportedException("Canvas group capture requires the static Canvas.willRenderCanvases backing field of type Canvas.WillRenderCanvases.");
            // Reading the field once here makes a failure to read it appear in the constructor
            // rather than in the per-frame Schedule.
            _ = (Canvas.WillRenderCanvases)field.GetValue(null);
            canvasRenderEventField = field;
        }

        /// <summary>
        /// Keeps renderAll as the final subscriber of willRenderCanvases, so it runs after the
        /// other canvas handlers have updated geometry.
        /// </summary>
        private static void Schedule()
        {
            var current = (Canvas.WillRenderCanvases)canvasRenderEventField.GetValue(null);
            // If the event delegate still equals the one captured after the last resubscribe,
            // nothing has been added since and renderAll is still last.
            if (scheduledRenderEvent != null && current == scheduledRenderEvent) return;
            // Removing before adding moves renderAll to the end of the invocation list without
            // subscribing it twice.
            Canvas.willRenderCanvases -= renderAll; Canvas.willRenderCanvases += renderAll;
            scheduledRenderEvent = (Canvas.WillRenderCanvases)canvasRenderEventField.GetValue(null);
        }

        /// <summary>
        /// The frame pipeline; each phase runs over all captures before the next starts, because
        /// later phases read results that earlier phases wrote on other captures.
        /// </summary>
        private static void RenderAll()
        {
            if (rendering) return;
            rendering = true;
            CameraStage.BeginPlanning();
            try
            { ordered.Clear(); prepared.Clear(); ordered.AddRange(captures);
              for (int i = 0; i < ordered.Count; i++)
              { CanvasGroupCapture item = ordered[i];
                // A destroyed presenter or source cannot be collected, so the capture is disposed
                // and dropped from this frame; i-- keeps the next item from being skipped.
                if (item.root == null || item.source == null)
                { item.Dispose(); ordered.RemoveAt(i--);
                  UnityEngine.Debug.LogException(new InvalidOperationException("A Canvas group capture must be disposed before its presenter is destroyed.")); continue; }
                // Resets per-frame state; presented starts true and is cleared below for captures
                // that a consumer draws.
                item.renderState = 0; item.prepareState = 0; item.presented = true;
                item.completedFrame = false;
                item.requestedOutput = Rect.zero; item.inputBounds = Rect.zero;
                item.pixelDensity = Vector2.zero; }
              for (int i = 0; i < ordered.Count; i++)
              { CanvasGroupCapture item = ordered[i]; if (item.disposed) continue;
                try { item.CollectFrame(); }
                catch (Exception exception) { item.IsReady = false; item.renderState = 3; UnityEngine.Debug.LogException(exception, item.root); }
              }
              // Depth-first preparation; producers reached through a consumer's draws are prepared
              // and added to prepared first.
              for (int i = 0; i < ordered.Count; i++) PrepareCapture(ordered[i]);
              // Runs in prepared order, so each producer's Stage and HdrSurface are final before a
              // consumer reads them.
              for (int i = 0; i < prepared.Count; i++)
              { CanvasGroupCapture capture = prepared[i]; if (capture.disposed || capture.renderState == 3) continue;
                try { capture.ResolveStage(); }
                catch (Exception exception) { capture.Fail(exception); } }
              // A consumer that is not before-source shows its producers' images itself, so those
              // producers do not request their own visible area.
              for (int i = 0; i < prepared.Count; i++)
              { CanvasGroupCapture capture = prepared[i]; if (capture.disposed || capture.beforeSource) continue;
                for (int j = 0; j < capture.draws.count; j++) { CanvasGroupCapture producer = capture.Producer(capture.draws[j]); if (producer != null) producer.presented = false; } }
              for (int i = 0; i < prepared.Count; i++)
              { CanvasGroupCapture capture = prepared[i]; if (capture.disposed || !capture.presented) continue;
                try { capture.RequestVisible(); }
                catch (Exception exception) { capture.Fail(exception); } }
              // Reverse prepared order visits consumers before their producers, so each producer
              // has every request before it resolves its own input.
              for (int i = prepared.Count - 1; i >= 0; i--)
              { CanvasGroupCapture capture = prepared[i]; if (capture.disposed || capture.renderState == 3) continue;
                try { capture.PropagateInput(); }
                catch (Exception exception) { capture.Fail(exception); } }
              // Iterates ordered rather than prepared, so failed or unprepared captures still get
              // their completion callback.
              for (int i = 0; i < ordered.Count; i++)
              { CanvasGroupCapture capture = ordered[i]; if (capture.disposed) continue;
                if (capture.renderState == 3) CompleteCapture(capture);
                else RenderCapture(capture); }
            }
            finally { ordered.Clear(); prepared.Clear(); canvases = null; rendering = false; CameraStage.EndPlanning(); }
        }

        /// <summary>
        /// Picks the camera stage and HDR format; a stage applies only to a screen capture whose
        /// boundary is its root canvas, or is inherited from a producer on a stage.
        /// </summary>
        private void ResolveStage()
        {
            Canvas canvas = PresenterCanvas;
            Stage = Screen && canvas != null && boundary == canvas.rootCanvas.transform
                ? CameraStage.Resolve(canvas.rootCanvas) : null;
            deferredSurface = false;
            HdrSurface = Hdr || Stage != null && Stage.Hdr;
            for (int i = 0; i < draws.count; i++)
            {
                CanvasGroupCapture producer = Producer(draws[i]);
                if (producer == null) continue;
                HdrSurface |= producer.HdrSurface;
                if (producer.Stage == null) continue;
                // A surface can be recorded on only one stage, so producers on two different
                // stages cannot feed one consumer.
                if (Stage != null && Stage != producer.Stage)
                    throw new InvalidOperationException("Canvas group '" + source.name + "' consumes images of different camera stages.");
                Stage = producer.Stage; deferredSurface = true;
            }
        }

        private void Fail(Exception exception)
        {
            IsReady = false; renderState = 3; UnityEngine.Debug.LogException(exception, root);
        }

        /// <summary>
        /// Only open entries count, and a capture never counts as its own producer.
        /// </summary>
        private CanvasGroupCapture Producer(in Draw draw)
        {
            return !draw.Pop && presenters.TryGetValue(draw.Renderer.Renderer, out CanvasGroupCapture producer) && producer != this
                ? producer : null;
        }

        /// <summary>
        /// Computes sourceToCanvas, SourceBounds, outputBounds and visualBounds; returns false on
        /// failure, and a consumer without a snapshot fails with it.
        /// </summary>
        private static bool PrepareCapture(CanvasGroupCapture capture)
        {
            if (capture.disposed || capture.renderState == 3) return false;
            if (capture.prepareState == 2) return true;
            // Reaching a capture that is still in progress means its draws lead back to itself.
            if (capture.prepareState == 1)
            { capture.Fail(new InvalidOperationException("Canvas group '" + capture.source.name + "' has a cyclic image dependency.")); return false; }
            capture.prepareState = 1;
            try
            { bool active = IsActive(capture.root) && capture.PresenterCanvas != null;
              capture.sourceToCanvas = active
                  ? ImageBounds.PlaneTransform(capture.PresenterCanvas.rootCanvas.transform.worldToLocalMatrix *
                      capture.source.localToWorldMatrix) : Matrix4x4.identity;
              Matrix4x4 canvasToSource = capture.sourceToCanvas.inverse;
              bool hasSnapshot = capture.HasSnapshot;
              // With a snapshot, SourceBounds keeps its earlier value and non-producer draws are
              // skipped.
              if (!hasSnapshot) capture.SourceBounds = Rect.zero;
              for (int i = 0; i < capture.draws.count; i++)
              { Draw draw = capture.draws[i]; if (draw.Pop) continue;
                Matrix4x4 matrix; Rect bounds;
                CanvasGroupCapture producer = capture.Producer(draw);
                if (producer != null)
                { if (!PrepareCapture(producer) && !hasSnapshot) throw new InvalidOperationException("Canvas group '" + capture.source.name + "' depends on an image that failed to prepare.");
                  // Maps the producer's source space into this capture's source space; with
                  // producer plane scale 2 and this one 1, producer canvas units are doubled
                  // before the inverse is applied.
                  matrix = canvasToSource * Matrix4x4.Scale(Vector3.one * (producer.planeScale / capture.planeScale)) * producer.sourceToCanvas;
                  bounds = ImageBounds.Transform(matrix, producer.visualBounds); }
                else
                { if (hasSnapshot) continue;
                  // Snapshots the renderer's geometry in its plane so its content and bounds are
                  // current before they are read.
                  draw.Renderer.Snapshot(capture.planes[draw.Plane]);
                  if (!draw.Renderer.HasContent) continue;
                  bounds = ImageBounds.Transform(canvasToSource, draw.Renderer.Bounds); }
                if (!hasSnapshot) capture.SourceBounds = ImageBounds.Union(capture.SourceBounds, bounds); }
              // The bounds callback runs only while active; it can dispose this capture, which the
              // next line checks.
              capture.outputBounds = active ? capture.bounds() : Rect.zero;
              if (capture.disposed) return false;
              capture.RequireBounds(capture.outputBounds, "output");
              // The presentation callback may widen the drawn area beyond the output, such as for
              // an effect that spreads outward.
              capture.visualBounds = capture.presentationBounds != null ? capture.presentationBounds(capture.outputBounds) : capture.outputBounds;
              capture.RequireBounds(capture.visualBounds, "presentation");
              // Appending only after every producer has succeeded is what places producers ahead
              // of their consumers in prepared.
              capture.prepareState = 2; prepared.Add(capture); return true; }
            catch (Exception exception) { capture.Fail(exception); return false; }
        }

        /// <summary>
        /// Accumulates one request in source space: the area is clipped to outputBounds, unioned
        /// with earlier requests, density keeps the higher value, and the last origin wins.
        /// </summary>
        private void Request(Rect canvasArea, Vector2 density, Vector2 origin)
        {
            Rect output = outputBounds;
            Matrix4x4 canvasToSource = sourceToCanvas.inverse;
            Rect area = ImageBounds.Intersect(output, ImageBounds.Transform(canvasToSource, canvasArea));
            // An area that misses the output entirely adds nothing, not even density.
            if (area.width <= 0f || area.height <= 0f) return;
            requestedOutput = ImageBounds.Union(requestedOutput, area);
            pixelDensity = Vector2.Max(pixelDensity, density);
            gridOrigin = origin;
        }

        /// <summary>
        /// Converts this capture's resolved input to its canvas plane and requests it from each
        /// producer in that producer's units.
        /// </summary>
        private void PropagateInput()
        {
            if (!ResolveInput()) return;
            Rect presentationInput = ImageBounds.Transform(sourceToCanvas, inputBounds);
            for (int i = 0; i < draws.count; i++)
            {
                CanvasGroupCapture producer = Producer(draws[i]); if (producer == null) continue;
                // With this plane scale 1 and the producer's 2, scale is 0.5: a 100-unit width at
                // 4 px/unit becomes 50 units at 8 px/unit, still 400 pixels.
                float scale = planeScale / producer.planeScale;
                producer.Request(ImageBounds.Transform(Matrix4x4.Scale(Vector3.one * scale), presentationInput),
                    pixelDensity / scale, gridOrigin * scale);
            }
        }

        /// <summary>
        /// Renders producers before consumers through recursion; returns true only when this
        /// capture rendered, and always fires its completion.
        /// </summary>
        private static bool RenderCapture(CanvasGroupCapture capture)
        {
            if (capture.disposed || capture.renderState == 3) return false;
            if (capture.renderState == 2) return true;
            // This throw escapes to the consumer's catch, which then marks that consumer as
            // failed.
            if (capture.renderState == 1)
                throw new InvalidOperationException("Canvas group '" + capture.source.name + "' has a cyclic image dependency.");
            capture.renderState = 1;
            try
            { if (!capture.HasSnapshot && capture.inputBounds.width > 0f && capture.inputBounds.height > 0f)
                  for (int i = 0; i < capture.draws.count; i++)
                      if (presenters.TryGetValue(capture.draws[i].Renderer.Renderer, out CanvasGroupCapture producer) &&
                          producer != capture && !RenderCapture(producer))
                          throw new InvalidOperationException("Canvas group '" + capture.source.name + "' depends on an image that failed to render.");
              if (!capture.disposed) capture.Render();
              capture.renderState = 2; }
            catch (Exception exception) { capture.IsReady = false; capture.renderState = 3; UnityEngine.Debug.LogException(exception, capture.root); }
            finally { CompleteCapture(capture); }
            return !capture.disposed && capture.renderState == 2;
        }

        /// <summary>
        /// Fires the completion callback at most once per frame, clears the presenter's geometry on
        /// failure, and hides captured renderers.
        /// </summary>
        private static void CompleteCapture(CanvasGroupCapture capture)
        {
            if (capture.disposed || capture.completedFrame) return;
            capture.completedFrame = true;
            try { capture.completed(); }
            catch (Exception exception) { capture.IsReady = false; capture.renderState = 3; UnityEngine.Debug.LogException(exception, capture.root); }
            if (!capture.disposed && capture.renderState == 3 && capture.root != null) CanvasGeometry.Clear(capture.rootRenderer);
            if (capture.disposed || capture.beforeSource) return;
            // The captured renderers are shown only through the capture's image, so they are
            // suppressed; before-source captures leave them visible.
            foreach (var renderer in capture.renderers) renderer.Value.Suppress();
        }

        /// <summary>
        /// Rebuilds the draw list and plane list for this frame from the hierarchy, then releases
        /// cached renderers that were not reached.
        /// </summary>
        private void CollectFrame()
        {
            membership.Clear();
            PooledBuffer.Clear(ref draws);
            planes.Clear();
            plane = 0;
            if (root != null && IsActive(root) && PresenterCanvas != null)
            {
                Canvas presenter = PresenterCanvas.rootCanvas;
                planes.Add(presenter.transform.worldToLocalMatrix);
                // Renderers were acquired with the old scale factor, so all of them are released
                // and re-acquired at the new one.
                if (planeScale != presenter.scaleFactor)
                {
                    planeScale = presenter.scaleFactor;
                    foreach (var renderer in renderers) renderer.Value.Release(!beforeSource);
                    renderers.Clear();
                }
                boundary = source;
                List<CanvasGroupCapture> family = roots[rootKey];
                int index = family.IndexOf(this);
                // A before-source capture records what is drawn before the source, up to the
                // nearest enclosing capture root whose family scope is not ThisObject, or up to
                // the root canvas.
                if (beforeSource)
                {
                    boundary = presenter.transform;
                    for (Transform parent = source.parent; parent != null; parent = parent.parent)
                    {
                        if (roots.TryGetValue(parent, out List<CanvasGroupCapture> parents) &&
                            parents[0].scope != CaptureScope.ThisObject)
                        {
                            boundary = parent;
                            break;
                        }
                    }
                    // At the root canvas of a screen capture, canvases that sort below the
                    // source's sorting canvas are collected first, then its own content up to the
                    // source.
                    if (Screen && boundary == presenter.transform)
                    {
                        Canvas insertion = SortingCanvas(PresenterCanvas);
                        CollectBeneath(presenter, insertion);
                        CollectBefore(insertion.transform);
                    }
                    else CollectBefore(boundary);
                }
                else if (index > 0)
                    CollectPresenter(family[index - 1].root);
                else
                {
                    // The underlay is drawn first, beneath the source's own renderer and children.
                    if (underlay != null) CollectPresenter(underlay);
                    // With any scope other than Children, the source's own renderer opens a
                    // bracket around its children.
                    CanvasCaptureRenderer node = scope != CaptureScope.Children ? CollectRenderer(source) : null;
                    if (scope != CaptureScope.ThisObject)
                        for (int i = 0; i < source.childCount; i++) Collect(source.GetChild(i));
                    if (node != null) PooledBuffer.Add(ref draws, new Draw(node, true, plane));
                }
            }
            retired.Clear();
            foreach (var renderer in renderers)
                if (!membership.Contains(renderer.Key)) retired.Add(renderer.Value);
            for (int i = 0; i < retired.Count; i++)
            {
                renderers.Remove(retired[i].Renderer);
                retired[i].Release(!beforeSource);
            }
        }

        /// <summary>
        /// Renders the surface from the built draws; releases the target when inactive, when input
        /// is empty, or when nothing has content unless the capture is a screen capture.
        /// </summary>
        private void Render()
        {
            if (HasSnapshot) return;
            refresh = deferredSurface; IsReady = false; Rect = Rect.zero;
            if (root == null || !IsActive(root) || PresenterCanvas == null ||
                inputBounds.width <= 0f || inputBounds.height <= 0f) { ReleaseTarget(); return; }
            bool captureable = Screen;
            for (int i = 0; i < draws.count; i++)
                if (!draws[i].Pop) { if (Producer(draws[i]) != null) draws[i].Renderer.Snapshot(planes[draws[i].Plane]); captureable |= draws[i].Renderer.HasContent; }
            if (!captureable) { ReleaseTarget(); return; }
            LocalToPlane = sourceToCanvas;
            RasterLayout layout = new(ImageBounds.Transform(LocalToPlane, inputBounds), pixelDensity, gridOrigin, 2);
            // The clear applies only when Ensure reports true for a deferred surface, before the
            // stage records into it.
            if (surface.Ensure(layout, HdrSurface) && deferredSurface) surface.Clear();
            surfaceRect = layout.Bounds;
            // Rect is the surface's plane bounds mapped back into source space, so it covers the
            // rasterized area.
            Rect = ImageBounds.Transform(LocalToPlane.inverse, surfaceRect);
            LocalToTexture = layout.PlaneToTexture * LocalToPlane;
            BuildSurface();
            // Deferred surfaces are recorded later by the producer's stage; otherwise the commands
            // are recorded and executed now.
            if (deferredSurface) Stage.Enqueue(recordSurface, false);
            else { commands.Clear(); RecordSurface(commands); RenderSurface.Execute(commands, texture.sRGB); }
            IsReady = true; Revision++;
        }

        /// <summary>
        /// Collects one subtree into open and pop brackets; a capture root is replaced by its last
        /// capture's presenter.
        /// </summary>
        private void Collect(Transform transform, bool sortingScope = false)
        {
            if (underlay != null && transform == underlay.transform) return;
            if (!transform.gameObject.activeInHierarchy) return;
            // Canvases with override sorting draw in their own sorting slot, so they are skipped
            // unless they are the canvas CollectBeneath is collecting.
            if (!sortingScope && transform.TryGetComponent(out Canvas canvas) && canvas.isActiveAndEnabled &&
                canvas.overrideSorting) return;
            if (roots.TryGetValue(transform, out List<CanvasGroupCapture> family))
            {
                CanvasGroupCapture childmost = family[^1];
                CaptureScope leaf = family[0].scope;
                // With Children scope the root's own renderer still draws, wrapped around the
                // presenter that shows its captured children.
                CanvasCaptureRenderer own = leaf == CaptureScope.Children ? CollectRenderer(transform) : null;
                CollectPresenter(childmost.root);
                if (own != null) PooledBuffer.Add(ref draws, new Draw(own, true, plane));
                // Only ThisObject scope continues, drawing the children normally while the root's
                // own renderer comes from the presenter.
                if (leaf != CaptureScope.ThisObject) return;
            }
            CanvasCaptureRenderer node = roots.ContainsKey(transform) ? null : CollectRenderer(transform);
            for (int i = 0; i < transform.childCount; i++) Collect(transform.GetChild(i));
            if (node != null) PooledBuffer.Add(ref draws, new Draw(node, true, plane));
        }

        /// <summary>
        /// Collects the canvases that sort before the reader canvas in the same overlay display,
        /// camera, or world root, in ascending sort order.
        /// </summary>
        private void CollectBeneath(Canvas root, Canvas reader)
        {
            bool overlay = CanvasUtil.IsOverlay(root);
            bool world = root.renderMode == RenderMode.WorldSpace;
            // A world canvas that is its own reader has nothing of its own beneath it.
            if (world && reader == root) return;
            if (canvases == null) canvases = ObjectUtils.FindAll<Canvas>();
            beneath.Clear();
            for (int i = 0; i < canvases.Length; i++)
            {
                Canvas other = canvases[i];
                // Only root canvases and override-sorting canvases have their own sort position.
                if (other == null || !other.isActiveAndEnabled || !other.isRootCanvas && !other.overrideSorting) continue;
                Canvas rootCanvas = other.rootCanvas;
                if (overlay)
                {
                    if (!CanvasUtil.IsOverlay(rootCanvas) || rootCanvas.targetDisplay != root.targetDisplay ||
                        OverlayOrder(other, reader) >= 0) continue;
                }
                else if ((world ? rootCanvas != root :
                    rootCanvas.renderMode != RenderMode.ScreenSpaceCamera || rootCanvas.worldCamera != root.worldCamera) ||
                    CameraOrder(other, reader) >= 0) continue;
                beneath.Add(other);
            }
            beneath.Sort(overlay ? overlayOrder : cameraOrder);
            for (int i = 0; i < beneath.Count; i++)
            {
                Canvas child = beneath[i];
                Canvas presenter = child.rootCanvas;
                // Camera canvases with other roots get their own plane, scaled by the ratio of
                // scale factors; with 2 against 1, their units are doubled.
                if (!overlay && presenter != root)
                {
                    plane = planes.Count;
                    planes.Add(Matrix4x4.Scale(Vector3.one * (presenter.scaleFactor / root.scaleFactor)) *
                        presenter.transform.worldToLocalMatrix);
                }
                // Collection starts in sorting scope so the canvas itself is not skipped for
                // overriding sorting, and the plane returns to the presenter's afterwards.
                Collect(child.transform, true); plane = 0;
            }
            beneath.Clear();
        }

        /// <summary>
        /// Overlay canvases sort by sortingOrder, then by renderOrder.
        /// </summary>
        private static int OverlayOrder(Canvas a, Canvas b)
        {
            int order = a.sortingOrder.CompareTo(b.sortingOrder);
            return order == 0 ? a.renderOrder.CompareTo(b.renderOrder) : order;
        }

        /// <summary>
        /// Camera canvases sort by sorting layer value, then order, then plane distance with the
        /// farther canvas first, then renderOrder.
        /// </summary>
        private static int CameraOrder(Canvas a, Canvas b)
        {
            int layer = SortingLayer.GetLayerValueFromID(a.sortingLayerID)
                .CompareTo(SortingLayer.GetLayerValueFromID(b.sortingLayerID));
            if (layer != 0) return layer;
            int order = a.sortingOrder.CompareTo(b.sortingOrder);
            if (order != 0) return order;
            int distance = b.rootCanvas.planeDistance.CompareTo(a.rootCanvas.planeDistance);
            return distance == 0 ? a.renderOrder.CompareTo(b.renderOrder) : distance;
        }

        /// <summary>
        /// Returns the nearest active canvas at or above this one that owns a sort position, or the
        /// root canvas.
        /// </summary>
        private static Canvas SortingCanvas(Canvas canvas)
        {
            for (Transform current = canvas.transform; current != null; current = current.parent)
            {
                if (!current.TryGetComponent(out Canvas candidate) || !candidate.isActiveAndEnabled) continue;
                if (candidate.overrideSorting || candidate.isRootCanvas) return candidate;
            }
            return canvas.rootCanvas;
        }

        /// <summary>
        /// Walks toward the source: branches that do not contain it are collected whole, ancestors
        /// are bracketed, and the walk stops once the source branch is done, so later siblings are
        /// left out.
        /// </summary>
        private bool CollectBefore(Transform transform)
        {
            if (transform == source) return true;
            // The presenter's own transform and inactive objects are never drawn into the capture.
            if (transform == root.transform || !transform.gameObject.activeInHierarchy) return false;
            if (!source.IsChildOf(transform)) { Collect(transform); return false; }
            CanvasCaptureRenderer node = CollectRenderer(transform);
            bool found = false;
            for (int i = 0; i < transform.childCount && !found; i++) found = CollectBefore(transform.GetChild(i));
            if (node != null) PooledBuffer.Add(ref draws, new Draw(node, true, plane));
            return found;
        }

        /// <summary>
        /// Draws a presenter as an empty bracket, so its open entry is followed directly by its
        /// pop.
        /// </summary>
        private void CollectPresenter(Component presenter)
        {
            if (presenter == null || !IsActive(presenter)) return;
            CanvasCaptureRenderer node = AddRenderer(presenter.GetComponent<CanvasRenderer>(), presenter as Graphic);
            PooledBuffer.Add(ref draws, new Draw(node, true, plane));
        }

        private CanvasCaptureRenderer CollectRenderer(Transform transform)
        {
            // Presenters of any capture, and renderers hosted for one, are never drawn as ordinary
            // content.
            if (!transform.TryGetComponent(out CanvasRenderer renderer) || presenters.ContainsKey(renderer)) return null;
            if (CanvasHost.TryGet(renderer, out CanvasHost host) && presenters.ContainsKey(host.Renderer)) return null;
            transform.TryGetComponent(out Graphic graphic);
            if (graphic != null && !graphic.isActiveAndEnabled) return null;
            return AddRenderer(renderer, graphic);
        }

        private static bool IsActive(Component component)
        {
            // Behaviours count as active only when enabled; other components only need an active
            // game object.
            return component is Behaviour b ? b.isActiveAndEnabled : component.gameObject.activeInHierarchy;
        }

        /// <summary>
        /// The canvas the presenter draws into: a graphic's own canvas, a host's canvas, or the
        /// nearest parent canvas.
        /// </summary>
        private Canvas PresenterCanvas
        {
            get
            {
                if (root is Graphic graphic) return graphic.canvas;
                if (CanvasHost.TryGet(rootRenderer, out CanvasHost host)) return host.Canvas;
                return root.GetComponentInParent<Canvas>();
            }
        }

        /// <summary>
        /// Reuses the cached capture renderer when one exists, marks it reached this frame, and
        /// adds its open draw.
        /// </summary>
        private CanvasCaptureRenderer AddRenderer(CanvasRenderer renderer, Graphic graphic)
        {
            if (!renderers.TryGetValue(renderer, out CanvasCaptureRenderer node))
            { node = CanvasCaptureRenderer.Acquire(renderer, graphic, !beforeSource, planeScale);
              renderers.Add(renderer, node); }
            membership.Add(renderer); PooledBuffer.Add(ref draws, new Draw(node, false, plane)); return node;
        }

        /// <summary>
        /// Requests the part of the presentation bounds that is on screen, with pixels per canvas
        /// unit taken from the camera projection or from the overlay canvas pixel rect.
        /// </summary>
        private void RequestVisible()
        {
            if (PresenterCanvas == null || visualBounds.width <= 0f || visualBounds.height <= 0f) return;
            Canvas canvas = PresenterCanvas.rootCanvas;
            RectTransform canvasArea = (RectTransform)canvas.transform;
            Camera camera = BelraLixRaycaster.EventCameraOf(canvas);
            if (canvas.renderMode == RenderMode.WorldSpace && camera == null)
                throw new InvalidOperationException("Canvas group '" + root.name + "' needs a rendering camera to determine its surface resolution.");
            Rect outputArea = ImageBounds.Transform(sourceToCanvas, visualBounds);
            Vector2 density, origin;
            if (camera != null)
            { if (!RasterProjection.CameraRect(camera, canvasArea, outputArea, out outputArea, out density, out origin)) return; }
            else
            { Rect pixels = canvas.pixelRect;
              // The pixel rect's corners are mapped to canvas-local points; for 1920 by 1080
              // pixels on a 960 by 540 canvas area the density is 2.
              RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasArea, pixels.min, null, out Vector2 lower);
              RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasArea, pixels.max, null, out Vector2 upper);
              Rect full = Rect.MinMaxRect(Mathf.Min(lower.x, upper.x), Mathf.Min(lower.y, upper.y), Mathf.Max(lower.x, upper.x), Mathf.Max(lower.y, upper.y));
              outputArea = ImageBounds.Intersect(outputArea, full);
              if (outputArea.width <= 0f || outputArea.height <= 0f || full.width <= 0f || full.height <= 0f) return;
              density = new Vector2(pixels.width / full.width, pixels.height / full.height);
              origin = lower; }
            Request(outputArea, density, origin);
        }

        /// <summary>
        /// Records one pass over the surface with an orthographic projection of surfaceRect, depth
        /// test disabled through the UI z-test value, and the batched draws.
        /// </summary>
        private void RecordSurface(CommandBuffer target)
        {
            if (disposed || texture == null) return;
            surface.BeginPass(target, Matrix4x4.Ortho(surfaceRect.xMin, surfaceRect.xMax,
                surfaceRect.yMin, surfaceRect.yMax, -10000f, 10000f));
            target.SetGlobalFloat(CanvasShaderIds.GuiZTestMode, (float)CompareFunction.Always);
            batches.Record(target);
            target.DisableScissorRect();
            refresh = false;
        }

        /// <summary>
        /// Unregisters from every static table and frees the renderers and batches; the last
        /// capture also stops the schedule and releases the camera stages.
        /// </summary>
        private protected override void Release()
        {
            captures.Remove(this);
            List<CanvasGroupCapture> family = roots[rootKey];
            family.Remove(this);
            if (family.Count == 0) roots.Remove(rootKey);
            presenters.Remove(rootRenderer);
            foreach (var renderer in renderers) renderer.Value.Release(!beforeSource);
            renderers.Clear();
            batches.Dispose();
            if (captures.Count == 0)
            {
                CoreLoop.CanvasPreRendering.Toggle(ref scheduleHandle, schedule, false);
                Canvas.willRenderCanvases -= renderAll; scheduledRenderEvent = null;
                CameraStage.ReleaseAll();
            }
        }

        private void ReleaseTarget() { surface.Dispose(); }

        /// <summary>
        /// Fills the batches with this frame's draws, in their bracketed order: each renderer's own materials when
        /// its bracket opens and its pop materials when it closes, in the presenter's root canvas plane or the plane
        /// its entry names. Group alphas and masks are taken up to the boundary, where the capture's image is
        /// presented again and those above it apply once more.
        /// </summary>
        private void BuildSurface()
        {
            // In a linear colour space project the captured vertex colours are converted to linear, as the canvas
            // shaders would convert them.
            bool gamma = QualitySettings.activeColorSpace == ColorSpace.Gamma;
            int inheritedStencil = InheritedStencil();
            batches.Begin(texture.width, texture.height);
            // Every material clone copies its source's properties again, once, for this capture.
            CanvasCaptureMaterialPool.Instance.BeginCapture();
            for (int i = 0; i < draws.count; i++)
            {
                Draw draw = draws[i];
                draw.Renderer.Record(batches, boundary, draw.Pop, alphaGroups, inheritedStencil, planes[draw.Plane], gamma);
            }
        }

        /// <summary>
        /// The stencil bits that masks enclosing the boundary own: one per mask between it and its root canvas. Each
        /// nested mask takes the next bit, so two masks own bits 0 and 1, which is 3. Only eight bits exist.
        /// </summary>
        private int InheritedStencil()
        {
            Canvas canvas = PresenterCanvas;
            int depth = canvas != null ? MaskUtilities.GetStencilDepth(boundary, canvas.rootCanvas.transform) : 0;
            return depth <= 0 ? 0 : (1 << Mathf.Min(depth, 8)) - 1;
        }

        /// <summary>
        /// One entry of the bracketed draw list: the renderer, whether it opens (false) or closes
        /// (true) its bracket, and the index of its plane.
        /// </summary>
        private readonly struct Draw
        {
            internal readonly CanvasCaptureRenderer Renderer;
            internal readonly bool Pop;
            internal readonly int Plane;

            internal Draw(CanvasCaptureRenderer renderer, bool pop, int plane)
            { Renderer = renderer; Pop = pop; Plane = plane; }
        }
    }
}

/*
 * Captures a transform hierarchy of world batch sources into one image per capture root, and every
 * live capture is driven together from the batcher's Prepared event. A static registry holds the
 * captures and maps each root transform to its capture. This lets one capture find another nested
 * in its hierarchy and draw that capture's presenter in place of the sources that image already
 * holds. Each frame runs collect, prepare, camera request, input propagation and render as
 * separate passes over all captures, sorted deepest root first. As a result, a nested producer has
 * bounds before its consumer prepares and an image before the consumer renders, while input
 * requests travel from consumers down to producers in reversed order. An exception in any pass
 * marks only that capture as failed for the rest of the frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace BelraLix
    {
    /// <summary>
    /// Transform hierarchy actor for one world group membership.
    /// </summary>
    public sealed class WorldGroupCapture : GroupCapture
        {
        /// <summary>
        /// Every live capture; the Prepared handler is attached when this list gains its first
        /// entry and removed in Release when it empties.
        /// </summary>
        private static readonly List<WorldGroupCapture> captures = new List<WorldGroupCapture>();
        /// <summary>
        /// Scratch copy sorted each frame, so captures removed during the frame do not alter the
        /// list being iterated.
        /// </summary>
        private static readonly PooledList<WorldGroupCapture> ordered = new PooledList<WorldGroupCapture>();
        /// <summary>
        /// Sorts greater parent-chain depth first. A root with three ancestors has depth 4 and
        /// comes before a root of depth 2.
        /// </summary>
        private static readonly Comparison<WorldGroupCapture> deepestFirst = (a, b) => Depth(b.root).CompareTo(Depth(a.root));
        private static readonly Comparison<WorldCaptureSource> bySortingOrder = CompareSources;
        /// <summary>
        /// Maps each root transform to its capture; the constructor rejects a second capture for
        /// the same root.
        /// </summary>
        private static readonly Dictionary<Transform, WorldGroupCapture> roots = new Dictionary<Transform, WorldGroupCapture>();
        /// <summary>
        /// Guards RenderAll against reentry if Prepared fires while a frame is still in progress.
        /// </summary>
        private static bool rendering;
        /// <summary>
        /// Reused camera buffer, grown to a power of two; only the first cameraCount entries are
        /// current.
        /// </summary>
        private static Camera[] cameras = Array.Empty<Camera>();

        /// <summary>
        /// Multiplies every pixel density this capture requests; a value of 2 doubles the pixels
        /// per plane unit.
        /// </summary>
        public float ResolutionScale { get; set; } = 1f;

        private readonly Transform root;
        private readonly IWorldBatchSource presenter;
        private readonly CaptureScope scope;
        private readonly Action completed;
        private readonly WorldBatcher batcher;
        /// <summary>
        /// Actors persist across frames, keyed by source, so their meshes and the suppression they
        /// hold last until the source leaves the hierarchy.
        /// </summary>
        private readonly Dictionary<IWorldBatchSource, WorldCaptureSource> sources = new Dictionary<IWorldBatchSource, WorldCaptureSource>();
        /// <summary>
        /// This frame's sources in draw order, rebuilt by Collect.
        /// </summary>
        private readonly PooledList<WorldCaptureSource> draws = new PooledList<WorldCaptureSource>();
        private readonly List<WorldCaptureSource> retired = new List<WorldCaptureSource>();
        private readonly List<MonoBehaviour> components = new List<MonoBehaviour>();
        private readonly MaterialPropertyBlock properties = new MaterialPropertyBlock();
        /// <summary>
        /// Stamped on each actor reached in Collect; actors left with an older stamp are retired.
        /// </summary>
        private int membershipRevision;
        private bool failed;
        /// <summary>
        /// True unless another capture drew this one's presenter this frame; only presented
        /// captures ask cameras for output.
        /// </summary>
        private bool presented;

        /// <summary>
        /// Arguments are checked before the capture is registered, so a rejected root leaves the
        /// registry unchanged; Open runs last, after registration.
        /// </summary>
        public WorldGroupCapture(Transform root, IWorldBatchSource presenter, Func<Rect> bounds,
            Func<Rect, Rect> requiredInput, Action completed, CaptureScope scope = CaptureScope.ThisObjectAndChildren)
            : base("World group", bounds, requiredInput ?? throw new ArgumentNullException(nameof(requiredInput)))
            {
            if (root == null) throw new ArgumentNullException(nameof(root));
            this.root = root;
            this.presenter = presenter ?? throw new ArgumentNullException(nameof(presenter));
            this.completed = completed ?? throw new ArgumentNullException(nameof(completed));
            this.scope = scope;
            if (roots.ContainsKey(root)) throw new ArgumentException("The root already owns a world group capture.", nameof(root));
            batcher = WorldBatcher.Shared;
            // Subscribing only for the first capture keeps a single RenderAll per Prepared event.
            if (captures.Count == 0) WorldBatcher.Prepared += RenderAll;
            captures.Add(this);
            roots.Add(root, this);
            Open();
            }

        private protected override Transform Owner => root;

        private static void RenderAll()
            {
            if (rendering) return;
            rendering = true;
            try
                {
                ordered.Clear();
                for (int capture = 0; capture < captures.Count; capture++) ordered.Add(captures[capture]);
                ordered.Sort(deepestFirst);
                int cameraCount = Camera.allCamerasCount;
                // Example: 5 cameras with a 4-slot buffer allocate 8 slots; GetAllCameras then
                // returns how many slots it filled.
                if (cameras.Length < cameraCount) cameras = new Camera[Mathf.NextPowerOfTwo(cameraCount)];
                cameraCount = Camera.GetAllCameras(cameras);
                for (int captureIndex = 0; captureIndex < ordered.Count; captureIndex++)
                    {
                    WorldGroupCapture capture = ordered[captureIndex];
                    // Per-frame state is reset before collecting. The failure flag clears,
                    // presented is true until a consumer claims this capture, and requests and
                    // density start empty so Request can accumulate by union and max.
                    if (capture.disposed) continue;
                    capture.failed = false;
                    capture.presented = true;
                    capture.requestedOutput = Rect.zero;
                    capture.inputBounds = Rect.zero;
                    capture.pixelDensity = Vector2.zero;
                    try { capture.Collect(); }
                    catch (Exception exception) { capture.Fail(exception); }
                    }
                // Deepest first: a producer's root lies below its consumer's root, so the producer
                // sets outputBounds before the consumer reads it.
                for (int captureIndex = 0; captureIndex < ordered.Count; captureIndex++)
                    {
                    WorldGroupCapture capture = ordered[captureIndex];
                    if (!capture.disposed && !capture.failed)
                        {
                        try { capture.Prepare(); }
                        catch (Exception exception) { capture.Fail(exception); }
                        }
                    }
                // Only captures not drawn by another capture request output by camera visibility;
                // consumed captures receive their request in the input pass.
                for (int captureIndex = 0; captureIndex < ordered.Count; captureIndex++)
                    {
                    WorldGroupCapture capture = ordered[captureIndex];
                    if (!capture.disposed && !capture.failed && capture.presented)
                        {
                        try { capture.RequestVisible(cameraCount); }
                        catch (Exception exception) { capture.Fail(exception); }
                        }
                    }
                // Reverse order, shallowest first, so a consumer pushes its required input into
                // its producers' requests before those producers resolve their own input.
                for (int captureIndex = ordered.Count - 1; captureIndex >= 0; captureIndex--)
                    {
                    WorldGroupCapture capture = ordered[captureIndex];
                    if (!capture.disposed && !capture.failed)
                        {
                        try { capture.PropagateInput(); }
                        catch (Exception exception) { capture.Fail(exception); }
                        }
                    }
                // Producers render before their consumers, whose Render snapshots the producers'
                // presenters. completed also runs for failed captures, but not once a capture is
                // disposed.
                for (int captureIndex = 0; captureIndex < ordered.Count; captureIndex++)
                    {
                    WorldGroupCapture capture = ordered[captureIndex];
                    if (capture.disposed) continue;
                    try { if (!capture.failed) capture.Render(); }
                    catch (Exception exception) { capture.Fail(exception); }
                    if (!capture.disposed)
                        {
                        try { capture.completed(); }
                        catch (Exception exception) { capture.Fail(exception); }
                        }
                    }
                }
            finally
                {
                // The finally block clears the reentry guard even when a pass throws outside the
                // per-capture handlers.
                ordered.Clear();
                rendering = false;
                }
            }

        /// <summary>
        /// Marks the capture not ready for the remaining passes, clears the presenter's render data
        /// in the batcher, and logs the exception against the root.
        /// </summary>
        private void Fail(Exception exception)
            {
            failed = true;
            IsReady = false;
            batcher.ClearRenderData(presenter);
            Debug.LogException(exception, root);
            }

        private static int Depth(Transform value)
            {
            int depth = 0;
            for (; value != null; value = value.parent) depth++;
            return depth;
            }

        private void Collect()
            {
            membershipRevision++;
            draws.Clear();
            // A destroyed root disposes the capture, and RenderAll skips it from then on.
            if (root == null)
                {
                Dispose();
                return;
            }
            // ThisObject collects only the root's components, Children only its descendants, and
            // ThisObjectAndChildren both.
            if (scope != CaptureScope.Children) CollectSources(root);
            if (scope != CaptureScope.ThisObject)
                for (int child = 0; child < root.childCount; child++) CollectChild(root.GetChild(child));
            // Sources not reached under the new revision are removed and disposed, which ends
            // their suppression in the batcher.
            retired.Clear();
            foreach (KeyValuePair<IWorldBatchSource, WorldCaptureSource> pair in sources)
                if (pair.Value.MembershipRevision != membershipRevision) retired.Add(pair.Value);
            for (int source = 0; source < retired.Count; source++)
                {
                sources.Remove(retired[source].Source);
                retired[source].Dispose();
                }
            draws.Sort(bySortingOrder);
            }

        /// <summary>
        /// Orders by sorting layer value, then sorting order, then instance id, so sources equal on
        /// the first two keep a fixed order from frame to frame.
        /// </summary>
        private static int CompareSources(WorldCaptureSource a, WorldCaptureSource b)
            {
            int result = SortingLayer.GetLayerValueFromID(a.Source.SortingLayerID)
                .CompareTo(SortingLayer.GetLayerValueFromID(b.Source.SortingLayerID));
            if (result != 0) return result;
            result = a.Source.SortingOrder.CompareTo(b.Source.SortingOrder);
            return result == 0
                ? ObjectUtils.GetInstanceIdCompat((UnityEngine.Object)a.Source).CompareTo(ObjectUtils.GetInstanceIdCompat((UnityEngine.Object)b.Source))
                : result;
            }

        /// <summary>
        /// An inactive child contributes nothing, and neither do its descendants.
        /// </summary>
        private void CollectChild(Transform child)
            {
            if (!child.gameObject.activeInHierarchy) return;
            if (roots.TryGetValue(child, out WorldGroupCapture nested))
                {
                // This child is the current presentation of another world
                // capture.
                if (nested.scope == CaptureScope.Children) CollectSources(child);
                // The nested presenter stands in for whatever that capture's image holds. Under
                // Children that image lacks the child's own components, so they are collected just
                // above.
                Add(nested.presenter);
                // Under ThisObject the nested image holds only the child, so its descendants are
                // walked here; under the other scopes they are inside that image.
                if (nested.scope != CaptureScope.ThisObject) return;
                }
            else CollectSources(child);
            for (int grandchild = 0; grandchild < child.childCount; grandchild++)
                CollectChild(child.GetChild(grandchild));
            }

        /// <summary>
        /// Skips disabled components, components that are not IWorldBatchSource, this capture's
        /// presenter, and the presenter of a capture rooted at this transform; CollectChild adds
        /// that last one itself when needed.
        /// </summary>
        private void CollectSources(Transform source)
            {
            components.Clear();
            source.GetComponents(components);
            for (int component = 0; component < components.Count; component++)
                {
                if (components[component] == null || !components[component].isActiveAndEnabled) continue;
                if (!(components[component] is IWorldBatchSource value) || value == presenter) continue;
                if (roots.TryGetValue(source, out WorldGroupCapture owner) && value == owner.presenter) continue;
                Add(value);
                }
            }

        /// <summary>
        /// The first sight of a source creates its actor, which calls batcher.Suppress for that
        /// source until the actor is disposed.
        /// </summary>
        private void Add(IWorldBatchSource source)
            {
            if (!sources.TryGetValue(source, out WorldCaptureSource actor))
                {
                actor = new WorldCaptureSource(batcher, source);
                sources.Add(source, actor);
                }
            actor.MembershipRevision = membershipRevision;
            draws.Add(actor);
            }

        /// <summary>
        /// A draw is a producer only when its transform is a capture root and its source is that
        /// capture's presenter; other sources on such a root are drawn as ordinary geometry.
        /// </summary>
        private WorldGroupCapture Producer(WorldCaptureSource source)
            {
            if (!roots.TryGetValue(source.Transform, out WorldGroupCapture capture) ||
                capture.presenter != source.Source) return null;
            return capture;
            }

        /// <summary>
        /// With a snapshot, SourceBounds and the non-producer actors stay as they are, but
        /// producers are still marked as consumed. Without one, SourceBounds is rebuilt as the
        /// union of every contribution in root-local plane coordinates.
        /// </summary>
        private void Prepare()
            {
            bool snapshot = HasSnapshot;
            if (!snapshot) SourceBounds = Rect.zero;
            Matrix4x4 rootInverse = root.worldToLocalMatrix;
            for (int drawIndex = 0; drawIndex < draws.Count; drawIndex++)
                {
                WorldGroupCapture producer = Producer(draws[drawIndex]);
                Rect contribution;
                if (producer != null)
                    {
                    producer.presented = false;
                    // A failed producer is tolerated only while this capture keeps a snapshot.
                    if (producer.failed && !snapshot) throw new InvalidOperationException(
                        $"World group '{root.name}' depends on an image that failed to prepare.");
                    Matrix4x4 childToRoot = rootInverse * producer.root.localToWorldMatrix;
                    // The producer's output rectangle, in its root's plane, is carried into this
                    // root's plane.
                    contribution = ImageBounds.Transform(childToRoot, producer.outputBounds);
                    }
                else
                    {
                    if (snapshot) continue;
                    draws[drawIndex].Snapshot();
                    if (!draws[drawIndex].HasContent) continue;
                    contribution = draws[drawIndex].Bounds(rootInverse);
                    }
                if (!snapshot) SourceBounds = ImageBounds.Union(SourceBounds, contribution);
                }
            // bounds() can leave this capture disposed, so disposal is checked before the output
            // is validated.
            outputBounds = bounds();
            if (disposed) return;
            RequireBounds(outputBounds, "output");
            }

        private void RequestVisible(int cameraCount)
            {
            // An empty output requests nothing, so requestedOutput stays zero.
            if (outputBounds.width <= 0f || outputBounds.height <= 0f) return;
            Rect visible = Rect.zero;
            Vector2 density = Vector2.zero;
            for (int i = 0; i < cameraCount; i++) AccumulateCamera(cameras[i], outputBounds, ref visible, ref density);
            Request(visible, density);
            }

        /// <summary>
        /// Called both for camera visibility and by consumers. Each call is clipped to outputBounds
        /// and merged by union and largest density, so several requests in one frame combine
        /// instead of replacing each other.
        /// </summary>
        private void Request(Rect output, Vector2 density)
            {
            Rect visible = ImageBounds.Intersect(outputBounds, output);
            if (visible.width <= 0f || visible.height <= 0f) return;
            requestedOutput = ImageBounds.Union(requestedOutput, visible);
            pixelDensity = Vector2.Max(pixelDensity, density * ResolutionScale);
            }

        /// <summary>
        /// Once ResolveInput has set this capture's inputBounds, each producer is asked for that
        /// region in its own plane at the density it needs.
        /// </summary>
        private void PropagateInput()
            {
            if (!ResolveInput()) return;
            for (int drawIndex = 0; drawIndex < draws.Count; drawIndex++)
                {
                WorldGroupCapture producer = Producer(draws[drawIndex]);
                if (producer == null) continue;
                Matrix4x4 rootToProducer = ImageBounds.PlaneTransform(
                    root.worldToLocalMatrix * producer.root.localToWorldMatrix);
                // Pixels per producer unit come from the lengths of the producer's unit x and y
                // axes after mapping into this capture's pixels. Example: a producer scaled by 2
                // relative to this root, at 100 pixels per unit, gives 200 per unit on each axis.
                Matrix4x4 producerPixels = Matrix4x4.Scale(new Vector3(pixelDensity.x, pixelDensity.y, 1f)) * rootToProducer;
                Vector2 mapped = new Vector2(
                    ((Vector2)producerPixels.MultiplyVector(Vector3.right)).magnitude,
                    ((Vector2)producerPixels.MultiplyVector(Vector3.up)).magnitude);
                // The inverse carries the input rectangle from this root's plane into the
                // producer's plane.
                producer.Request(ImageBounds.Transform(rootToProducer.inverse, inputBounds), mapped);
                }
            }

        /// <summary>
        /// Draws the collected sources, in sorting order, into the surface laid out over the required input in the
        /// root's plane, and executes the composition at once. A producer's presenter is read again here, after the
        /// producer rendered this frame. A frozen snapshot is kept, and an empty input releases the surface.
        /// </summary>
        private void Render()
            {
            if (HasSnapshot) return;
            refresh = false;
            IsReady = false;
            if (inputBounds.width <= 0f || inputBounds.height <= 0f)
                {
                surface.Dispose();
                return;
                }
            // The root's plane is the image plane; the grid starts at its origin, since a world capture takes no
            // screen grid from its cameras.
            RasterLayout layout = new RasterLayout(inputBounds, pixelDensity, Vector2.zero, 2);
            surface.Ensure(layout, false);
            Rect area = layout.Bounds;
            // This is the same plane Prepare used for bounds, so the orthographic area and the
            // recorded geometry agree.
            Matrix4x4 worldToPlane = root.worldToLocalMatrix;
            commands.Clear();
            // The projection maps the laid out area onto the whole viewport; depth along the plane's normal is
            // kept within a wide slab so nothing in front of or behind the plane is clipped away.
            surface.BeginPass(commands, Matrix4x4.Ortho(area.xMin, area.xMax, area.yMin, area.yMax, -10000f, 10000f));
            for (int drawIndex = 0; drawIndex < draws.Count; drawIndex++)
                {
                WorldCaptureSource source = draws[drawIndex];
                // Non-producers keep the snapshot taken in Prepare.
                if (Producer(source) != null) source.Snapshot();
                source.Record(commands, worldToPlane, properties);
                }
            // Leaves no scissor rect active for what the stream records afterwards.
            commands.DisableScissorRect();
            RenderSurface.Execute(commands, surface.Texture.sRGB);
            // Revision increases only when a new image was drawn.
            IsReady = true;
            Revision++;
            }

        private void AccumulateCamera(Camera camera, Rect output, ref Rect visible, ref Vector2 density)
            {
            // Cameras whose culling mask excludes the root's layer add nothing.
            if (camera == null || (camera.cullingMask & (1 << root.gameObject.layer)) == 0) return;
            // The capture root commonly has no Renderer of its own, so
            // Renderer.isVisible is intentionally not its culling test.
            // Preserve complete shader output until every source is rendered
            // because a clipped contribution can still cast a partial shadow.
            if (presenter.CastShadows)
                {
                visible = ImageBounds.Union(visible, output);
                density = Vector2.Max(density, RasterProjection.UnclippedDensity(camera, root, output));
                return;
                }
            // A false return adds nothing for this camera. Otherwise the visible rectangle grows
            // by union, and the density keeps the largest value over all cameras.
            if (!RasterProjection.CameraRect(camera, root, output, out Rect projected,
                out Vector2 projectedDensity, out _)) return;
            visible = ImageBounds.Union(visible, projected);
            density = Vector2.Max(density, projectedDensity);
            }

        /// <summary>
        /// Disposing every actor ends its suppression. The draw list returns to its pool, the
        /// capture leaves both registries, and the last capture unsubscribes RenderAll.
        /// </summary>
        private protected override void Release()
            {
            foreach (KeyValuePair<IWorldBatchSource, WorldCaptureSource> pair in sources) pair.Value.Dispose();
            sources.Clear();
            draws.Return();
            captures.Remove(this);
            roots.Remove(root);
            if (captures.Count == 0) WorldBatcher.Prepared -= RenderAll;
            }
        }
    }

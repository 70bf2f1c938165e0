/*
 * Captures one CanvasRenderer's UI mesh and materials into a private dynamic mesh placed in a
 * caller-supplied canvas space, so they can be replayed through a CanvasCaptureBatcher. Instances
 * are shared per renderer and plane scale and are reference-counted through Acquire and Release. A
 * separate suppressor count decides when the renderer's own materials come back. Each frame,
 * Snapshot rebakes geometry only when it has been dirtied or its revision has moved, then reads
 * materials and textures. Record then applies CanvasGroup alpha, resolves clipping and adds one
 * draw per material slot. Suppress swaps slots to a shared substitute material that
 * RequireResources creates lazily, and Restore undoes only the slots that still hold it.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

#endregion

namespace BelraLix
{
    /// <summary>
    ///     Source vertices and materials from one Canvas owner living at its composited position.
    ///     Graphic-owned renderers use Unity's UI mesh; Host-owned renderers use the host mesh.
    /// </summary>
    internal sealed class CanvasCaptureRenderer
    {
        /// <summary>
        /// Keyed by renderer and plane scale, so one renderer captured at two scales gets two
        /// independent instances, each with its own mesh and variants.
        /// </summary>
        static readonly Dictionary<(CanvasRenderer renderer, float planeScale), CanvasCaptureRenderer> shared = new();
        /// <summary>
        /// Scratch list reused by ResolveClipping to collect a RectMask2D's ancestor canvases
        /// without allocating each call.
        /// </summary>
        static readonly List<Canvas> maskCanvases = new();
        /// <summary>
        /// Compared by reference in ReadMaterials and Restore to tell which slots currently hold
        /// the substitute rather than the renderer's own material.
        /// </summary>
        static Material suppressedMaterial;

        readonly float planeScale;
        /// <summary>
        /// Acquire calls not yet matched by Release; reaching zero removes the instance from the
        /// shared table and disposes it.
        /// </summary>
        int references;
        /// <summary>
        /// Acquirers that asked for suppression; Restore runs when the last of them releases.
        /// </summary>
        int suppressors;
        /// <summary>
        /// One pooled material variant per slot: main slots occupy indices from zero, pop slots
        /// follow at offset materials.Count.
        /// </summary>
        PooledBuffer<MaterialCloneRef<CanvasCaptureMaterialKey>> variants;
        readonly CanvasGeometry.Revision geometryRevision;
        readonly bool usesGraphicCallbacks;
        /// <summary>
        /// Geometry revision seen at the last bake; Snapshot compares it with the current value to
        /// skip rebaking.
        /// </summary>
        uint? lastGeometryRevision;
        /// <summary>
        /// Bumped whenever vertices or colors of drawMesh are re-uploaded and handed to the batcher
        /// alongside the mesh.
        /// </summary>
        int drawRevision;

        // Baked geometry, stored relative to the Canvas without Graphic.rectTransform.sizeDelta.
        readonly List<Material> materials = new();
        readonly List<Material> pops = new();
        /// <summary>
        /// Untransformed source vertices; transformed holds the same vertices after the last
        /// matrix, and colors and tinted pair up the same way.
        /// </summary>
        readonly List<Vector3> positions = new();
        readonly List<Vector3> transformed = new();
        readonly List<Color> colors = new();
        readonly List<Color> tinted = new();
        readonly List<Vector3> normals = new();
        readonly List<Vector4> tangents = new();
        readonly List<Vector4> uv = new();
        readonly List<int> indices = new();
        readonly List<RectMask2D> rectMasks = new();
        Mesh drawMesh;
        /// <summary>
        /// lastTransform, lastTint and lastGamma cache the inputs of the last upload, so frames
        /// with identical inputs skip re-uploading.
        /// </summary>
        Matrix4x4 lastTransform;
        Color lastTint;
        bool hasPop;
        bool lastGamma;
        /// <summary>
        /// meshDirty is set by dirty callbacks and forces a rebake; geometryDirty forces Record to
        /// rewrite colors after a rebake has cleared the mesh.
        /// </summary>
        bool meshDirty = true;
        bool geometryDirty = true;
        Texture mainTexture;
        Texture alphaTexture;

        static CanvasCaptureRenderer()
        {
            // Destroys the shared substitute material on quit; RequireResources recreates it if
            // needed again.
            Application.quitting += ReleaseResources;
        }

        CanvasCaptureRenderer(CanvasRenderer renderer, Graphic graphic, float planeScale)
        {
            this.planeScale = planeScale;
            Renderer = renderer;
            Graphic = graphic;
            if (graphic != null)
            {
                // Graphic-owned case: Unity's dirty-vertices callback marks the bake stale.
                graphic.RegisterDirtyVerticesCallback(Dirty);
            }
            else if (CanvasHost.TryGet(renderer, out var host) && ReferenceEquals(host.Renderer, renderer))
            {
                Host = host;
                host.VerticesDirtied += Dirty;
            }

            if (graphic is Text)
            {
                // A rebuilt font atlas changes glyph UVs without the Graphic's dirty callback
                // necessarily firing; FontChanged filters the event to this Text's font.
                Font.textureRebuilt += FontChanged;
            }

            geometryRevision = CanvasGeometry.GetRevision(renderer);
            // True only for Graphic types defined in Unity's UI assembly; Snapshot uses it to rely
            // on the dirty callback even when no geometry revision is available.
            usesGraphicCallbacks = graphic != null && graphic.GetType().Assembly == typeof(Graphic).Assembly;
        }

        internal CanvasRenderer Renderer { get; }
        internal Graphic Graphic { get; }
        internal CanvasHost Host { get; }

        internal bool HasContent => drawMesh != null && drawMesh.vertexCount > 0 && materials.Count > 0;

        /// <summary>
        /// Rectangle from the baked mesh's bounds in canvas space, built from the bounds' min and
        /// size; Rect.zero before the first bake.
        /// </summary>
        internal Rect Bounds => drawMesh == null
            ? Rect.zero
            : new Rect(drawMesh.bounds.min, drawMesh.bounds.size);

        /// <summary>
        /// The first call for a key creates and registers the instance, and every call adds a
        /// reference. The caller must later pass the same suppress flag to Release. For example,
        /// two Acquire calls with suppress true followed by one Release(true) leave suppressors at
        /// 1, so nothing is restored yet.
        /// </summary>
        internal static CanvasCaptureRenderer Acquire(CanvasRenderer renderer, Graphic graphic, bool suppress, float planeScale)
        {
            if (!shared.TryGetValue((renderer, planeScale), out var capture))
            {
                capture = new CanvasCaptureRenderer(renderer, graphic, planeScale);
                shared.Add((renderer, planeScale), capture);
            }

            ++capture.references;
            if (suppress)
            {
                ++capture.suppressors;
            }

            return capture;
        }

        internal void Release(bool suppress)
        {
            // The && means suppressors is decremented only for releases that requested
            // suppression.
            if (suppress && --suppressors == 0)
            {
                Restore();
            }

            if (--references != 0)
            {
                return;
            }

            // Dispose also restores materials, so a last release without suppress still puts the
            // originals back.
            shared.Remove((Renderer, planeScale));
            Dispose();
        }

        void Dirty()
        {
            meshDirty = true;
        }

        void FontChanged(Font font)
        {
            if (Graphic is Text text && text.font == font)
            {
                meshDirty = true;
            }
        }

        /// <summary>
        ///     Capture Unity's clipped, softness-expanded mesh while preserving the UI's cull state.
        /// </summary>
        /// <param name="worldToCanvas">Matrix from composited world space to the Canvas space used as generated UI space.</param>
        internal void Snapshot(in Matrix4x4 worldToCanvas)
        {
            var renderer = Renderer;
            // A culled renderer gets its Graphic rebuilt directly through CanvasGeometry;
            // otherwise a Host-owned renderer rebuilds its host immediately.
            if (renderer.cull && Graphic != null)
            {
                // Clean this owner without forcing a parent chain due to Culling/Mask descendants.
                CanvasGeometry.Rebuild(Graphic);
            }
            else if (Host != null)
            {
                Host.RebuildNow();
            }

            var revision = geometryRevision.Value;
            // Up to date means not dirtied, same revision, and either a Unity UI Graphic or an
            // available revision. For example, a custom Graphic with no revision (null equals
            // null) still fails the last test and is rebaked on every Snapshot.
            var upToDate = !meshDirty && revision == lastGeometryRevision && (usesGraphicCallbacks || revision.HasValue);
            if (!upToDate)
            {
                var sourceMesh = renderer.GetMesh();
                positions.Clear();
                colors.Clear();
                if (sourceMesh != null)
                {
                    if (drawMesh == null)
                    {
                        drawMesh = new Mesh
                        {
                            name = "Canvas capture geometry",
                            hideFlags = HideFlags.HideAndDontSave
                        };
                        // Marked dynamic because vertices and colors are re-uploaded often.
                        drawMesh.MarkDynamic();
                    }

                    drawMesh.Clear();
                    // Index format is copied before any indices are set, so sources using 32-bit
                    // indices fit.
                    drawMesh.indexFormat = sourceMesh.indexFormat;
                    sourceMesh.GetVertices(positions);
                    sourceMesh.GetColors(colors);
                    // Missing vertex colors default to white so Record always has one color per
                    // vertex to tint.
                    if (colors.Count == 0)
                    {
                        for (var i = 0; i < positions.Count; i++)
                        {
                            colors.Add(Color.white);
                        }
                    }

                    var matrix = worldToCanvas * renderer.transform.localToWorldMatrix;
                    // Vertices are set first; Unity requires per-vertex arrays such as normals and
                    // UVs to match the vertex count already on the mesh.
                    UpdatePositions(matrix);
                    sourceMesh.GetNormals(normals);
                    drawMesh.SetNormals(normals);
                    sourceMesh.GetTangents(tangents);
                    drawMesh.SetTangents(tangents);
                    for (var channel = 0; channel < 4; channel++)
                    {
                        sourceMesh.GetUVs(channel, uv);
                        // An empty UV channel is padded with zeros to the vertex count so every
                        // one of the four channels is populated.
                        if (uv.Count == 0)
                        {
                            for (var i = 0; i < positions.Count; i++)
                            {
                                uv.Add(Vector4.zero);
                            }
                        }

                        drawMesh.SetUVs(channel, uv);
                    }

                    drawMesh.subMeshCount = sourceMesh.subMeshCount;
                    for (var sub = 0; sub < sourceMesh.subMeshCount; sub++)
                    {
                        sourceMesh.GetIndices(indices, sub);
                        // Bounds are not recalculated here; the Bounds property relies on
                        // SetVertices in UpdatePositions.
                        drawMesh.SetIndices(indices, sourceMesh.GetTopology(sub), sub, false);
                    }
                }
                else if (drawMesh != null)
                {
                    // With no source mesh, the mesh object is kept but emptied; positions is
                    // already cleared, so HasContent is false and Record draws nothing.
                    drawMesh.Clear();
                }

                meshDirty = false;
                lastGeometryRevision = revision;
                // The rebake cleared the mesh's colors, so Record must re-upload them even if tint
                // and gamma are unchanged.
                geometryDirty = true;
            }

            var worldMatrix = worldToCanvas * renderer.transform.localToWorldMatrix;
            // Geometry that was not rebaked still follows the renderer's transform; right after a
            // rebake the matrices match and this is skipped.
            if (drawMesh != null && !lastTransform.Equals(worldMatrix))
            {
                UpdatePositions(worldMatrix);
            }

            // Reads current materials without suppressing; slots currently holding the substitute
            // keep their previously recorded material.
            ReadMaterials(materials, false, false);
            ReadMaterials(pops, true, false);
            hasPop = renderer.hasPopInstruction;
            mainTexture = Graphic != null
                ? Graphic.mainTexture
                : Host?.Client.MainTexture;
            // For an Image with an override sprite, the sprite's associated alpha-split texture is
            // passed to the draw style; otherwise it is null.
            alphaTexture = Graphic is Image image && image.overrideSprite != null
                ? image.overrideSprite.associatedAlphaSplitTexture
                : null;
        }

        /// <summary>Replace the renderer's material with BelraLix/Canvas Suppressed.</summary>
        internal void Suppress()
        {
            // Renderers that are missing or inactive in the hierarchy are left untouched.
            if (Renderer == null || !Renderer.gameObject.activeInHierarchy)
            {
                return;
            }

            // ReadMaterials records each slot's original before swapping in the substitute, so
            // Restore has something to put back.
            ReadMaterials(materials, false, true);
            ReadMaterials(pops, true, true);
        }

        void ReadMaterials(List<Material> originals, bool pop, bool suppress)
        {
            // The list is resized to the renderer's current slot count; slots added here stay null
            // until a non-substitute material is read into them.
            var count = pop ? Renderer.popMaterialCount : Renderer.materialCount;
            if (originals.Count > count)
            {
                originals.RemoveRange(count, originals.Count - count);
            }

            while (originals.Count < count)
            {
                originals.Add(null);
            }

            for (var i = 0; i < count; i++)
            {
                var material = pop ? Renderer.GetPopMaterial(i) : Renderer.GetMaterial(i);
                // SceneView teardown can capture CanvasMapper's suppressor after Restore and leave its
                // private substitute bound. Never retain that substitute as author state.
                if (material == suppressedMaterial)
                {
                    continue;
                }

                originals[i] = material;
                if (!suppress)
                {
                    continue;
                }

                if (pop)
                {
                    Renderer.SetPopMaterial(suppressedMaterial, i);
                }
                else
                {
                    Renderer.SetMaterial(suppressedMaterial, i);
                }
            }
        }

        internal void Restore()
        {
            if (Renderer == null)
            {
                return;
            }

            // Only slots still holding the substitute are restored, so a material assigned
            // elsewhere in the meantime is left alone. Min guards against the slot count having
            // shrunk.
            for (var i = 0; i < Mathf.Min(materials.Count, Renderer.materialCount); i++)
            {
                if (Renderer.GetMaterial(i) == suppressedMaterial)
                {
                    Renderer.SetMaterial(materials[i], i);
                }
            }

            for (var i = 0; i < Mathf.Min(pops.Count, Renderer.popMaterialCount); i++)
            {
                if (Renderer.GetPopMaterial(i) == suppressedMaterial)
                {
                    Renderer.SetPopMaterial(pops[i], i);
                }
            }
        }

        /// <param name="pop">Replay Pop materials and instructions. Main mode must not draw those commands.</param>
        /// <param name="alphaGroups">Reusable component buffer for the baked group alphas.</param>
        /// <param name="inheritedStencil">Stencil bits already owned by Stencil/Mask groups above this Canvas root.</param>
        internal void Record(
            CanvasCaptureBatcher batches,
            Transform root,
            bool pop,
            List<CanvasGroup> alphaGroups,
            int inheritedStencil,
            in Matrix4x4 worldToCanvas,
            bool gamma)
        {
            // Nothing baked yet, or the source had no geometry, so there is nothing to record.
            if (drawMesh == null || positions.Count == 0 || drawMesh.subMeshCount == 0)
            {
                return;
            }

            // Pop mode records only when the renderer actually has a pop instruction and pop
            // materials were read.
            if (pop && (!hasPop || pops.Count == 0))
            {
                return;
            }

            var matrix = worldToCanvas * Renderer.transform.localToWorldMatrix;
            // Tint starts as the renderer color, and active CanvasGroup alphas on each ancestor
            // below root multiply into it. The walk stops after a transform with an
            // ignoreParentGroups group, though every group on that same transform still applies.
            // For example, groups at 0.5 and 0.4 turn an alpha of 1 into 0.2.
            var tint = Renderer.GetColor();
            var ignoreParentGroups = false;
            for (var current = Renderer.transform;
                 current != null && current != root && !ignoreParentGroups;
                 current = current.parent)
            {
                alphaGroups.Clear();
                current.GetComponents(alphaGroups);
                foreach (var group in alphaGroups)
                {
                    if (!group.isActiveAndEnabled)
                    {
                        continue;
                    }

                    tint.a *= group.alpha;
                    ignoreParentGroups |= group.ignoreParentGroups;
                }
            }

            // Usually equal after Snapshot, but the transform may have moved between the two
            // calls.
            if (!lastTransform.Equals(matrix))
            {
                UpdatePositions(matrix);
            }

            // Each color is source color times tint, converted to linear unless gamma is set.
            // Color.linear converts RGB only, so a white vertex tinted to alpha 0.2 keeps alpha
            // 0.2.
            if (geometryDirty || !lastTint.Equals(tint) || lastGamma != gamma)
            {
                tinted.Clear();
                for (var i = 0; i < colors.Count; i++)
                {
                    var color = colors[i] * tint;
                    tinted.Add(gamma ? color : color.linear);
                }

                drawMesh.SetColors(tinted);
                lastTint = tint;
                lastGamma = gamma;
                ++drawRevision;
            }
            geometryDirty = false;

            var clipped = ResolveClipping(root, worldToCanvas, out var clipRect, out var softness);
            var source = pop ? pops : materials;
            // Pop slots share the variants buffer after the main slots, matching the layout
            // described on the field.
            var variantOffset = pop ? materials.Count : 0;
            // Grow the buffer, then release and drop surplus variants, so its length always equals
            // main plus pop slots.
            while (variants.count < materials.Count + pops.Count)
            {
                variants.Add(default);
            }

            for (var i = variants.count - 1; i >= materials.Count + pops.Count; i--)
            {
                var stale = variants[i];
                stale.Release();
                variants.RemoveAt(i);
            }

            for (var index = 0; index < source.Count; index++)
            {
                var material = source[index];
                if (material == null)
                {
                    // A null slot, which ReadMaterials can leave when the substitute occupied a
                    // newly added slot, aborts recording with the slot index.
                    throw new InvalidOperationException(
                        $"Canvas renderer '{Renderer.name}' has a missing material in slot {index}.");
                }

                // The variant key combines the source material, the inherited stencil bits and
                // whether clipping applies.
                var key = new CanvasCaptureMaterialKey(material, inheritedStencil, clipped);
                var variant = variants[variantOffset + index];
                var draw = variant.Bind(CanvasCaptureMaterialPool.Instance, key, material);
                // The bound reference is stored back into its slot so the next Record reuses it.
                variants[variantOffset + index] = variant;
                var texture = mainTexture;
                // Graphic or host textures take precedence; the material's own main texture is
                // only a fallback.
                if (texture == null && material.HasProperty(CanvasShaderIds.MainTexture))
                {
                    texture = material.GetTexture(CanvasShaderIds.MainTexture);
                }

                var style = new CanvasCaptureStyle(draw, texture, alphaTexture, clipRect, softness, gamma);
                // The submesh index is clamped, so surplus material slots reuse the last submesh.
                // For example, 3 materials and 2 submeshes make slot 2 draw submesh 1.
                batches.Add(drawMesh, drawRevision, Mathf.Min(index, drawMesh.subMeshCount - 1), style);
            }
        }

        void UpdatePositions(in Matrix4x4 matrix)
        {
            transformed.Clear();
            for (var i = 0; i < positions.Count; i++)
            {
                transformed.Add(matrix.MultiplyPoint3x4(positions[i]));
            }

            drawMesh.SetVertices(transformed);
            lastTransform = matrix;
            // Bumps the revision because vertex data changed and the batcher must see the new mesh
            // contents.
            ++drawRevision;
        }

        bool ResolveClipping(Transform root, in Matrix4x4 worldToCanvas, out Rect rect, out Vector2 softness)
        {
            // Starts with an effectively unbounded rectangle spanning ±1e10 in both axes; every
            // clip found below narrows it by intersection.
            rect = new Rect(-1e10f, -1e10f, 2e10f, 2e10f);
            softness = Vector2.zero;
            var rectClipping = Renderer.hasRectClipping;
            var clipped = false;
            var softnessSet = false;
            rectMasks.Clear();
            for (var transform = Renderer.transform; transform != null; transform = transform.parent)
            {
                if (transform.TryGetComponent<ICanvasClipSource>(out var source) &&
                    source.CanvasClipRect is { } sourceRect)
                {
                    // A clip source with zero or negative size hides everything, so the walk ends
                    // with an empty rect.
                    if (sourceRect.width <= 0f || sourceRect.height <= 0f)
                    {
                        rect = Rect.zero;
                        return true;
                    }

                    var matrix = worldToCanvas * transform.localToWorldMatrix;
                    rect = ImageBounds.Intersect(rect, ImageBounds.Transform(matrix, sourceRect));
                    clipped = true;
                }

                // Only ancestor RectMask2Ds count, never one on the renderer itself; softness
                // comes from the nearest mask or BelraLixRectMask.
                if (rectClipping &&
                    !ReferenceEquals(transform, Renderer.transform) &&
                    transform.TryGetComponent<RectMask2D>(out var mask) &&
                    mask.isActiveAndEnabled)
                {
                    if (!softnessSet)
                    {
                        softness = mask.softness;
                    }

                    softnessSet = true;
                    rectMasks.Add(mask);
                }

                // BelraLixRectMask clipping is applied only while no RectMask2D has been
                // collected yet.
                if (rectClipping &&
                    rectMasks.Count == 0 &&
                    !ReferenceEquals(transform, Renderer.transform) &&
                    transform.TryGetComponent<BelraLixRectMask>(out var rectMask) &&
                    rectMask.IsClipping)
                {
                    if (!softnessSet)
                    {
                        softness = rectMask.CanvasSoftness;
                    }

                    softnessSet = true;
                    var matrix = worldToCanvas * transform.localToWorldMatrix;
                    rect = ImageBounds.Intersect(rect, ImageBounds.Transform(matrix, rectMask.PaddedRect));
                    clipped = true;
                }

                // The walk stops at root or at a nested active Canvas with overrideSorting, which
                // bounds the clip context.
                if (transform == root ||
                    transform.TryGetComponent<Canvas>(out var canvas) && canvas.isActiveAndEnabled &&
                    canvas.overrideSorting)
                {
                    break;
                }
            }

            if (rectMasks.Count > 0)
            {
                // Clipping.FindCullAndClipWorldRect is the public API for the exact combined 2D-clip rect
                // used by Unity's UI batching. It intersects all RectMask2Ds in the nearest clip context.
                // Unity returns world space; mesh/geometry clipping below is in the generated UI space.
                var worldRect = Clipping.FindCullAndClipWorldRect(rectMasks, out _);
                // The last entry found is taken as the canvas whose space the combined rect is
                // compared against.
                rectMasks[0].GetComponentsInParent(false, maskCanvases);
                var maskCanvas = maskCanvases[^1].transform;
                var worldToCanvasSpace = maskCanvas.worldToLocalMatrix;
                // When the mask canvas's world-to-local matrix equals worldToCanvas, the rect is
                // intersected as-is; otherwise it is mapped through that canvas's local-to-world
                // and worldToCanvas first.
                if (!worldToCanvasSpace.Equals(worldToCanvas))
                {
                    var matrix = worldToCanvas * maskCanvas.localToWorldMatrix;
                    worldRect = ImageBounds.Transform(matrix, worldRect);
                }

                rect = ImageBounds.Intersect(rect, worldRect);
                clipped = true;
            }

            return clipped;
        }

        void Dispose()
        {
            // Restores materials, unsubscribes every callback added in the constructor, releases
            // pooled variants and destroys the private mesh.
            Restore();
            if (Graphic != null)
            {
                Graphic.UnregisterDirtyVerticesCallback(Dirty);
            }

            if (Host != null)
            {
                Host.VerticesDirtied -= Dirty;
            }

            if (Graphic is Text)
            {
                Font.textureRebuilt -= FontChanged;
            }

            for (var i = 0; i < variants.count; i++)
            {
                var variant = variants[i];
                variant.Release();
            }

            ObjectUtils.SafeDestroy(drawMesh);
        }

        static void ReleaseResources()
        {
            ObjectUtils.SafeDestroy(suppressedMaterial);
            suppressedMaterial = null;
        }

        internal static void RequireResources()
        {
            // The shared material is created once and reused until the application quits.
            if (suppressedMaterial != null)
            {
                return;
            }

            var shader = BelraLixCore.Shaders.Require("Hidden/BelraLix/Canvas Suppressed");
            suppressedMaterial = new Material(shader) { hideFlags = HideFlags.HideAndDontSave };
        }
    }
}

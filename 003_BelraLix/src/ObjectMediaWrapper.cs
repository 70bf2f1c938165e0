/*
 * Places a renderer wrapper either as a prefab copy instantiated under the text's render root or
 * as a borrowed scene RectTransform that stays in its own hierarchy. A borrowed object is checked
 * to be a scene object that does not contain the owning text and is not shown by another retained
 * wrapper. Its parent and positions are then recorded, its anchored position is marked as driven,
 * and it is registered in static lookup tables. While any are registered, a handler on UniText's
 * processing-end event repositions them all, first placing any borrowed ancestor and rejecting
 * cycles. Releasing restores the recorded position.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

namespace BelraLix
{
/// <summary>
/// Hosts either a scene RectTransform borrowed from the layout or a prefab instance rendered by the
/// UniText renderer. Borrowed objects remain parented in their own hierarchies and must stay scene objects.
/// </summary>
public sealed class ObjectMediaWrapper : MediaWrapper
{
    /// <summary>
    /// Prefab or scene object referenced by the object entry.
    /// </summary>
    public RectTransform source;

    /// <summary>
    /// Selects whether the renderer instantiates a prefab or borrows the authored scene object.
    /// </summary>
    public InlineObjectMode mode;

    /// <summary>
    /// Per-pass placement states: Idle means not yet placed, Active means being placed, so reaching
    /// it again means a cycle, and Complete means placed this pass.
    /// </summary>
    const byte PlacementIdle = 0;
    const byte PlacementActive = 1;
    const byte PlacementComplete = 2;

    bool borrowed;
    Transform initialParent;
    Vector3 initialPosition;
    Vector3 initialAnchoredPosition;
    RectTransform renderRoot;
    DrivenRectTransformTracker tracker;
    byte placementState;

    protected override bool TryCreate()
    {
        if (source == null) {
            return false;
        }

        borrowed = mode == InlineObjectMode.Existing;
        if (borrowed) {
            if (!source.gameObject.scene.IsValid()) {
                throw new InvalidOperationException("Existing inline objects must belong to a scene.");
            }
            if (owner.transform.IsChildOf(source)) {
                throw new InvalidOperationException("An inline scene object cannot contain its owning text.");
            }
            // A stale binding for the same transform, no longer retained or already pending
            // destruction, is destroyed before this wrapper takes the object over.
            if (bindingsByTransform.TryGetValue(source, out var existing)) {
                if (existing.retained && !existing.needDestroy) {
                    throw new InvalidOperationException(
                        $"Inline scene object '{source.name}' is already used by another visible occurrence.");
                }

                existing.Destroy();
            }

            instance = source;
        } else {
            instance = UnityEngine.Object.Instantiate(source, owner.RenderRoot);
        }

        return true;
    }

    protected override void InitializeInstance()
    {
        if (!borrowed) {
            base.InitializeInstance();
            return;
        }

        renderRoot = owner.RenderRoot;
        initialParent = instance.parent;
        // Both world and anchored positions are stored so release can restore whichever fits the
        // parent the object ends up under.
        initialPosition = instance.position;
        initialAnchoredPosition = instance.anchoredPosition3D;
        // Drives AnchoredPosition3D on the owner's behalf while borrowed; tracker.Clear on release
        // hands it back.
        tracker.Add(owner, instance, DrivenTransformProperties.AnchoredPosition3D);
        bindings.Add(this);
        bindingsByTransform.Add(instance, this);
        // The processing-end handler is shared: the first registration subscribes it and
        // ReleaseInstance unsubscribes it when the last binding leaves.
        if (bindings.Count == 1) {
            UniTextBase.ProcessingEnded += TrackSceneObjects;
        }
    }

    protected override void PositionInstance()
    {
        if (!borrowed) {
            base.PositionInstance();
            return;
        }
        // Checked again at each placement because the hierarchy can be rearranged after creation.
        if (owner.transform.IsChildOf(instance)) {
            throw new InvalidOperationException("An inline scene object cannot contain its owning text.");
        }

        // anchoredPosition is measured from the top-left corner of the render root's rect and
        // turned into a world point on that rect.
        var rect = renderRoot.rect;
        var position = renderRoot.TransformPoint(
            rect.xMin + anchoredPosition.x,
            rect.yMax + anchoredPosition.y,
            0);
        var textCanvas = renderRoot.GetComponentInParent<Canvas>(true);
        var targetCanvas = textCanvas != null ? instance.GetComponentInParent<Canvas>(true) : null;
        if (textCanvas != null) {
            textCanvas = textCanvas.rootCanvas;
        }
        if (targetCanvas != null) {
            targetCanvas = targetCanvas.rootCanvas;
        }
        // When the text and the object sit under different root canvases and at least one is not
        // world space, the point is mapped to the screen with the text canvas's camera and back
        // with the target canvas's camera; missing the target plane fails placement.
        if (textCanvas != targetCanvas && textCanvas != null && targetCanvas != null) {
            if (textCanvas.renderMode != RenderMode.WorldSpace ||
                targetCanvas.renderMode != RenderMode.WorldSpace)
            {
                var screen = RectTransformUtility.WorldToScreenPoint(
                    CanvasUtil.GetCanvasCamera(textCanvas), position);
                if (!RectTransformUtility.ScreenPointToWorldPointInRectangle(
                    (RectTransform)targetCanvas.transform, screen,
                    CanvasUtil.GetCanvasCamera(targetCanvas), out position))
                {
                    throw new InvalidOperationException(
                        "The inline scene object's canvas does not intersect the text's screen position.");
                }
            }
        }

        // Shifts from the wrapper's pivot to the object's own: wrapper pivot (0.5, 0.5), object
        // pivot (0, 1) and size 100 by 40 give extents (50, -20), putting the object's pivot 50
        // left and 20 up in local units.
        var extents = Vector2.Scale(pivot - instance.pivot, instance.rect.size);
        position -= instance.TransformVector(extents);
        if (!instance.position.Equals(position)) {
            instance.position = position;
        }
    }

    protected override void ReleaseInstance()
    {
        if (!borrowed) {
            base.ReleaseInstance();
            return;
        }

        bindings.Remove(this);
        bindingsByTransform.Remove(instance);
        if (bindings.Count == 0) {
            UniTextBase.ProcessingEnded -= TrackSceneObjects;
        }
        tracker.Clear();
        if (instance != null) {
            // Under the original parent the local anchored position is restored; after a reparent
            // the old world position is restored instead.
            if (instance.parent == initialParent) {
                instance.anchoredPosition3D = initialAnchoredPosition;
            } else {
                instance.position = initialPosition;
            }
        }
        renderRoot = null;
        initialParent = null;
        borrowed = false;
    }

    protected override void ApplyContent()
    {
    }

    static void TrackSceneObjects()
    {
        for (int i = bindings.Count - 1; i >= 0; --i) {
            var binding = bindings[i];
            // Bindings whose scene object was destroyed are torn down; the rest start the pass as
            // Idle.
            if (binding.instance == null) {
                binding.Destroy();
                continue;
            }

            binding.placementState = PlacementIdle;
        }

        for (int i = bindings.Count - 1; i >= 0; --i) {
            var binding = bindings[i];
            // Each placement is isolated, so a failing object is logged against its text and the
            // others are still placed.
            try {
                binding.PositionTrackedInstance();
            } catch (Exception exception) {
                Debug.LogException(exception, binding.owner);
            }
        }
    }

    void PositionTrackedInstance()
    {
        if (placementState == PlacementComplete) {
            return;
        }
        if (placementState == PlacementActive) {
            throw new InvalidOperationException(
                "Inline scene objects form a positioning cycle through their text owners or parents.");
        }

        placementState = PlacementActive;
        try {
            // With more than one binding, the nearest borrowed object enclosing the render root
            // and the nearest one enclosing this object's parent are placed first, because moving
            // them moves this object's reference frame.
            if (bindings.Count > 1) {
                PositionAncestor(renderRoot);
                PositionAncestor(instance.parent);
            }
            PositionInstance();
        } finally {
            // On failure the state falls back to Idle instead of Complete, so a later binding that
            // depends on this one retries it in the same pass.
            placementState = PlacementIdle;
        }
        placementState = PlacementComplete;
    }

    static void PositionAncestor(Transform transform)
    {
        // Stops at the first borrowed transform walking upward, so only the nearest tracked
        // ancestor is placed; a null start does nothing.
        for (; transform != null; transform = transform.parent) {
            if (bindingsByTransform.TryGetValue(transform, out var binding)) {
                binding.PositionTrackedInstance();
                return;
            }
        }
    }

    /// <summary>
    /// The list sets the order of each tracking pass; the dictionary finds the binding that borrows
    /// a given transform.
    /// </summary>
    static readonly List<ObjectMediaWrapper> bindings = new();
    static readonly Dictionary<Transform, ObjectMediaWrapper> bindingsByTransform = new();
}

}

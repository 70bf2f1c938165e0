using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// Mirrors a UI element horizontally for right-to-left layouts. When
    /// <see cref="InlineDirection"/> reports RTL for this transform, the local X-scale
    /// is driven to -1. Otherwise, and while the component is disabled, it is 1.
    /// The direction is re-evaluated when it changes and when the parent changes.
    /// </summary>
    [ExecuteAlways]
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    [AddComponentMenu("BelraLix/Core/RightToLeftMirror")]
    public sealed class RightToLeftMirror : MonoBehaviour
    {
        DrivenRectTransformTracker driven;

        void OnEnable()
        {
            InlineDirection.Changed += Apply;
            Apply();
        }

        void OnDisable()
        {
            InlineDirection.Changed -= Apply;
            // The drive is released, then X-scale is set back to 1, so a disabled element keeps
            // normal orientation.
            Drive(false);
            Mirror(false);
        }

        void OnTransformParentChanged()
        {
            // A parent change can arrive while inactive or disabled; OnDisable has already
            // restored scale 1, so only re-evaluate when active.
            if (isActiveAndEnabled) Apply();
        }

        void Apply()
        {
            Drive(true);
            Mirror(InlineDirection.IsRightToLeft(transform));
        }

        void Drive(bool on)
        {
            // Clearing first leaves one tracked ScaleX entry however often Apply runs.
            driven.Clear();
            if (on) driven.Add(this, (RectTransform)transform,
                                 DrivenTransformProperties.ScaleX);
        }

        float mirroredScale = 1f;

        void Mirror(bool mirrored)
        {
            Vector3 scale = transform.localScale;
            // X becomes exactly 1 or -1, so an X-scale of 2 is lost. Y and Z are kept.
            mirroredScale = mirrored ? -1f : 1f;
            // Exact equality, so the scale is only written when it changes.
            if (mirroredScale != scale.x)
                transform.localScale = new Vector3(mirroredScale, scale.y, scale.z);
        }
    }
}

using System;

namespace BelraLix
{
    /// <summary>
    /// Releases keyboard focus when the user cancels an edit.
    /// </summary>
    [Serializable]
    [TypeDescription("Release focus when editing is canceled")]
    [TypeGroup("Field", 4)]
    public sealed class DefocusOnCancelBehavior : InputBehavior
    {
        protected override void OnEnable()
        {
            // Subscribed only while enabled; OnDisable removes the same handler so a disabled
            // behavior never drops focus.
            editable.Cancelled += OnCanceled;
        }

        protected override void OnDisable()
        {
            editable.Cancelled -= OnCanceled;
        }

        private void OnCanceled() => editable.Defocus();
    }
}

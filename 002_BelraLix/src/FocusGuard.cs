using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// Keeps the keyboard focus where it is while the pointer presses this object or anything below it: a text field
    /// being edited stays the active editor while a command button or a context menu under the guard is pressed.
    /// </summary>
    [DisallowMultipleComponent]
    [AddComponentMenu(BelraLixCore.Menu.AddComponent.FocusGuard)]
    public sealed class FocusGuard : MonoBehaviour
    {
        /// <summary>Whether an enabled guard stands on the target or above it.</summary>
        public static bool Guards(GameObject target)
        {
            if (target == null) return false;
            FocusGuard guard = target.GetComponentInParent<FocusGuard>();
            return guard != null && guard.isActiveAndEnabled;
        }
    }
}

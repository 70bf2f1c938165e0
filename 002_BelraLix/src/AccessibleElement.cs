using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// Makes its GameObject an element the screen reader knows: registered with
    /// <see cref="ScreenReader"/> while enabled.
    /// </summary>
    [DisallowMultipleComponent]
    [AddComponentMenu("BelraLix/Core/AccessibleElement")]
    public sealed class AccessibleElement : MonoBehaviour
    {
        void OnEnable() => ScreenReader.Register(this);

        void OnDisable() => ScreenReader.Unregister(this);
    }
}

/*
 * Holds a zoom scale for a camera component, starting at one.
 */
using UnityEngine;
namespace Blinky.URP
{
    public sealed class BlinkyCameraEffects : MonoBehaviour
    {
        public float ZoomScale { get; set; } = 1.0f;
    }
}

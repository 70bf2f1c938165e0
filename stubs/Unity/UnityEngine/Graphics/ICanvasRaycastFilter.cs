// Stand-in for UnityEngine.ICanvasRaycastFilter (Unity UI module); written from Unity's documentation and this
// project's callers, not Unity's code. A component that can reject a raycast at a screen point on its UI element.
namespace UnityEngine
{
    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }
}

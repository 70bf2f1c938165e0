// Stand-in for UnityEngine.UI.IClipper (Unity UI package); written from Unity's documentation and this project's
// callers, not Unity's code. A clipper registered with ClipperRegistry is asked to clip once each canvas update,
// after the layout rebuild and before the graphics rebuild.
namespace UnityEngine.UI
{
    public interface IClipper
    {
        void PerformClipping();
    }
}

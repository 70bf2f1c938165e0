// Stand-in for UnityEngine.UI.IMaskable (Unity UI package); written from Unity's documentation and this project's
// callers, not Unity's code. An element told that the stencil masks above it changed.
namespace UnityEngine.UI
{
    public interface IMaskable
    {
        void RecalculateMasking();
    }
}

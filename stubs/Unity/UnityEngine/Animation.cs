// Stand-in for UnityEngine.Animator and the UnityEngine.Animations namespace (Unity animation module); written
// from Unity's documentation and this project's callers, not Unity's code. Nothing animates here: an Animator
// is a component a selectable may find, and Axis is the one type the namespace needs to exist.
namespace UnityEngine
{
    public class Animator : Behaviour { }
}

namespace UnityEngine.Animations
{
    [System.Flags]
    public enum Axis { None = 0, X = 1, Y = 2, Z = 4 }
}

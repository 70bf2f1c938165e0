// Stand-in for UnityEngine.Rendering.StencilOp, CompareFunction and ColorWriteMask (Unity engine core module); written
// from Unity's documentation and this project's callers, not Unity's code. Plain enums, numbered in the documented order.
namespace UnityEngine.Rendering
{
    public enum StencilOp { Keep = 0, Zero = 1, Replace = 2, IncrementSaturate = 3, DecrementSaturate = 4, Invert = 5, IncrementWrap = 6, DecrementWrap = 7 }

    public enum CompareFunction { Disabled = 0, Never = 1, Less = 2, Equal = 3, LessEqual = 4, Greater = 5, NotEqual = 6, GreaterEqual = 7, Always = 8 }

    [System.Flags]
    public enum ColorWriteMask { Alpha = 1, Blue = 2, Green = 4, Red = 8, All = 15 }
}

// Stand-in for UnityEngine.SortingLayer (Unity engine core module); written from Unity's documentation and this
// project's callers, not Unity's code. The stand-in's project has one sorting layer, Default, with id 0 at position 0.
namespace UnityEngine
{
    public struct SortingLayer
    {
        /// <summary>The layer's position in the sorting layer list, which sets its draw order: 0 for Default and, as the
        /// stand-in has no other layer, for any id.</summary>
        public static int GetLayerValueFromID(int id) => 0;
    }
}

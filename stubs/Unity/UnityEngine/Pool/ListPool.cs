// Stand-in for UnityEngine.Pool.ListPool (Unity engine core module); written from Unity's documentation and this
// project's callers, not Unity's code. Lends cleared lists and takes them back for reuse; a list is cleared when
// it is released. Main thread, as in Unity.
using System.Collections.Generic;

namespace UnityEngine.Pool
{
    public class ListPool<T>
    {
        static readonly Stack<List<T>> s_Free = new Stack<List<T>>();

        public static List<T> Get() => s_Free.Count > 0 ? s_Free.Pop() : new List<T>();

        public static void Release(List<T> toRelease)
        {
            if (toRelease == null) return;
            toRelease.Clear();
            if (!s_Free.Contains(toRelease)) s_Free.Push(toRelease);
        }
    }
}

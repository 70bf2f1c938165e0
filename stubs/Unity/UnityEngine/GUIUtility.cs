// Stand-in for UnityEngine.GUIUtility (Unity engine IMGUI module); written from Unity's documentation and this
// project's callers, not Unity's code. Only the system clipboard, kept in memory: there is no system to share it with.
namespace UnityEngine
{
    public static class GUIUtility
    {
        static string s_CopyBuffer = string.Empty;

        /// <summary>The system clipboard's text; null sets it empty.</summary>
        public static string systemCopyBuffer
        {
            get => s_CopyBuffer;
            set => s_CopyBuffer = value ?? string.Empty;
        }
    }
}

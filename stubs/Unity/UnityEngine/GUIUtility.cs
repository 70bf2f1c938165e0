// Stand-in for UnityEngine.GUIUtility (Unity engine IMGUI module); written from Unity's documentation and this
// project's callers, not Unity's code. systemCopyBuffer is the system clipboard's text: the stand-in keeps the text it
// is given, in the process, as the machine's clipboard would.
namespace UnityEngine
{
    public static class GUIUtility
    {
        static string s_CopyBuffer = string.Empty;

        static GUIUtility() => StandIn.Host.Resetting += () => s_CopyBuffer = string.Empty;

        public static string systemCopyBuffer
        {
            get => s_CopyBuffer;
            set => s_CopyBuffer = value ?? string.Empty;
        }
    }
}

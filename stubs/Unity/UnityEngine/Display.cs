// Stand-in for UnityEngine.Display (Unity engine core module); written from Unity's documentation and this project's
// callers, not Unity's code. The stand-in has one display, the screen: it renders at the screen's size, which is also
// its system size.
namespace UnityEngine
{
    public class Display
    {
        static readonly Display s_Main = new Display();

        Display() { }

        /// <summary>The primary display.</summary>
        public static Display main => s_Main;

        /// <summary>The connected displays, the primary first.</summary>
        public static Display[] displays { get; } = { s_Main };

        /// <summary>The size the display renders at, in pixels.</summary>
        public int renderingWidth => Screen.width;
        public int renderingHeight => Screen.height;

        /// <summary>The display's own size, in pixels.</summary>
        public int systemWidth => Screen.width;
        public int systemHeight => Screen.height;
    }
}

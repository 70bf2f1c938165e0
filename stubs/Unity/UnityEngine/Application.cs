// Stand-in for UnityEngine.Application (Unity engine core module); written from Unity's
// documentation and this project's callers, not Unity's code. persistentDataPath is a folder under the user's
// local application data, or the folder the environment variable UNITY_PERSISTENT_DATA_PATH names.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public delegate void LowMemoryCallback();

        public static event LogCallback logMessageReceived;
        public static event Action quitting;
        public static event LowMemoryCallback lowMemory;

        public static bool isPlaying => true;
        /// <summary>The stand-in host runs on a desktop.</summary>
        public static bool isMobilePlatform => false;
        public static int targetFrameRate { get; set; } = -1;
        const string companyName = "DefaultCompany", productName = "Program";

        public static bool IsPlaying(Object obj) => true;

        static string s_PersistentDataPath;

        public static string persistentDataPath
        {
            get
            {
                if (s_PersistentDataPath == null)
                {
                    var path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                    if (string.IsNullOrEmpty(path))
                        path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), companyName, productName);
                    Directory.CreateDirectory(path);
                    s_PersistentDataPath = path;
                }
                return s_PersistentDataPath;
            }
        }

        public static string dataPath => AppContext.BaseDirectory;

        public static string temporaryCachePath => Path.Combine(Path.GetTempPath(), companyName, productName);

        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

        /// <summary>Raises quitting; the host stops its loop when it sees StandIn.Host.QuitRequested.</summary>
        public static void Quit(int exitCode = 0)
        {
            if (StandIn.Host.QuitRequested) return;
            StandIn.Host.QuitRequested = true;
            quitting?.Invoke();
            PlayerPrefs.SaveIfLoaded();
        }

        /// <summary>Records and logs the address: the stand-in has no browser.</summary>
        public static void OpenURL(string url)
        {
            StandIn.Host.OpenedUrls.Add(url);
            Debug.Log("OpenURL " + url);
        }

        internal static void Log(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);

        internal static void Reset()
        {
            quitting = null;
            lowMemory = null;
            s_PersistentDataPath = null;
            targetFrameRate = -1;
        }
    }
}

// Stand-in for UnityEngine.Resources (Unity engine core module); written from Unity's documentation and this
// project's callers, not Unity's code. The Resources folder is the one beside the program's assemblies
// (AppContext.BaseDirectory/Resources), where the projects copy their resource files; a file there loads as a
// TextAsset by its path without the extension.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            if (!typeof(T).IsAssignableFrom(typeof(TextAsset))) return null;
            string folder = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path) ?? string.Empty);
            if (!Directory.Exists(folder)) return null;
            foreach (string file in Directory.EnumerateFiles(folder, Path.GetFileName(path) + ".*"))
            {
                if (Path.GetFileNameWithoutExtension(file) != Path.GetFileName(path)) continue;
                return (T)(Object)new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
            }
            return null;
        }
    }
}

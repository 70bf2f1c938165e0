// Stand-in for UnityEngine.Shader (Unity engine core module); written from Unity's documentation and this
// project's callers, not Unity's code. There is no shader compiler: a shader is a name, property names map to
// ids, and global values and keywords are kept so that a host can read them.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        static readonly Dictionary<string, Shader> s_Found = new Dictionary<string, Shader>();
        internal static readonly Dictionary<int, object> s_Globals = new Dictionary<int, object>();
        internal static readonly HashSet<string> s_Keywords = new HashSet<string>();

        Shader(string name) => this.name = name;

        /// <summary>Every name finds a shader, since the stand-in has no list of compiled shaders; no name finds none.</summary>
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (!s_Found.TryGetValue(name, out var shader) || !shader) s_Found[name] = shader = new Shader(name);
            return shader;
        }

        public static int PropertyToID(string name)
        {
            lock (s_Ids)
            {
                if (!s_Ids.TryGetValue(name, out int id)) s_Ids[name] = id = s_Ids.Count + 1;
                return id;
            }
        }

        public static void EnableKeyword(string keyword) => s_Keywords.Add(keyword);
        public static void DisableKeyword(string keyword) => s_Keywords.Remove(keyword);
        public static bool IsKeywordEnabled(string keyword) => s_Keywords.Contains(keyword);

        public static void SetGlobalVector(int nameID, Vector4 value) => s_Globals[nameID] = value;
        public static void SetGlobalFloat(int nameID, float value) => s_Globals[nameID] = value;
        public static void SetGlobalInt(string name, int value) => s_Globals[PropertyToID(name)] = value;
        public static int GetGlobalInt(string name) => s_Globals.TryGetValue(PropertyToID(name), out object value) && value is int i ? i : 0;
        public static void SetGlobalTexture(int nameID, Texture value) => s_Globals[nameID] = value;
        public static void SetGlobalTexture(string name, Texture value) => s_Globals[PropertyToID(name)] = value;
        public static void SetGlobalBuffer(string name, ComputeBuffer value) => s_Globals[PropertyToID(name)] = value;

        /// <summary>Global getters give the default value for a name never set.</summary>
        public static float GetGlobalFloat(int nameID) => s_Globals.TryGetValue(nameID, out var v) && v is float f ? f : v is int i ? i : 0f;
        public static Vector4 GetGlobalVector(int nameID) => s_Globals.TryGetValue(nameID, out var v) && v is Vector4 value ? value : default;
        public static Texture GetGlobalTexture(int nameID) => s_Globals.TryGetValue(nameID, out var v) ? v as Texture : null;
    }
}

// Stand-in for UnityEngine.Material (Unity engine core module); written from Unity's documentation and this
// project's callers, not Unity's code. It keeps the properties and local keywords set on it; a property it was never
// given is one its shader does not have. The stand-in's shaders have no compiled passes or tags: a shader counts one
// unnamed pass, and a tag is only one set on the material itself as an override tag.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        Dictionary<int, object> m_Properties = new Dictionary<int, object>();
        HashSet<string> m_Keywords = new HashSet<string>();
        Dictionary<string, string> m_Tags = new Dictionary<string, string>();

        public Shader shader { get; set; }

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader ? shader.name : string.Empty;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            m_Properties = new Dictionary<int, object>(source.m_Properties);
            m_Keywords = new HashSet<string>(source.m_Keywords);
            m_Tags = new Dictionary<string, string>(source.m_Tags);
        }

        internal override void AfterClone()
        {
            m_Properties = new Dictionary<int, object>(m_Properties);
            m_Keywords = new HashSet<string>(m_Keywords);
            m_Tags = new Dictionary<string, string>(m_Tags);
        }

        /// <summary>The shader's passes: one, unnamed, as the stand-in compiles no shader.</summary>
        public int passCount => shader != null ? 1 : 0;

        /// <summary>The index of the named pass; -1, since the stand-in's one pass has no name.</summary>
        public int FindPass(string passName) => -1;

        /// <summary>The override tag set on the material, else defaultValue (the stand-in's shaders have no tags).</summary>
        public string GetTag(string tag, bool searchFallbacks, string defaultValue = "")
            => m_Tags.TryGetValue(tag, out string value) ? value : defaultValue;

        public void SetOverrideTag(string tag, string val)
        {
            if (string.IsNullOrEmpty(val)) m_Tags.Remove(tag);
            else m_Tags[tag] = val;
        }

        public void EnableKeyword(string keyword) => m_Keywords.Add(keyword);
        public void DisableKeyword(string keyword) => m_Keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => m_Keywords.Contains(keyword);

        /// <summary>The local keywords enabled on the material, in no particular order.</summary>
        public string[] shaderKeywords
        {
            get => new List<string>(m_Keywords).ToArray();
            set => m_Keywords = new HashSet<string>(value ?? new string[0]);
        }

        /// <summary>Copies the other material's property values, keywords and override tags; the shader stays.</summary>
        public void CopyPropertiesFromMaterial(Material mat)
        {
            if (mat == null) throw new System.ArgumentNullException(nameof(mat));
            m_Properties = new Dictionary<int, object>(mat.m_Properties);
            m_Keywords = new HashSet<string>(mat.m_Keywords);
            m_Tags = new Dictionary<string, string>(mat.m_Tags);
        }

        public bool HasProperty(int nameID) => m_Properties.ContainsKey(nameID);
        public bool HasProperty(string name) => HasProperty(Shader.PropertyToID(name));

        public Color GetColor(int nameID) => m_Properties.TryGetValue(nameID, out var v) && v is Color c ? c : default;
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public void SetColor(int nameID, Color value) => m_Properties[nameID] = value;
        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);

        public void SetFloat(string name, float value) => m_Properties[Shader.PropertyToID(name)] = value;
        public void SetFloat(int nameID, float value) => m_Properties[nameID] = value;
        public float GetFloat(int nameID) => m_Properties.TryGetValue(nameID, out var v) ? v is float f ? f : v is int i ? i : 0f : 0f;

        /// <summary>Integers are kept as floats, as Unity's SetInt does.</summary>
        public void SetInt(int nameID, int value) => m_Properties[nameID] = (float)value;
        public int GetInt(int nameID) => (int)GetFloat(nameID);

        public Texture GetTexture(int nameID) => m_Properties.TryGetValue(nameID, out var v) ? v as Texture : null;
        public void SetTexture(int nameID, Texture value) => m_Properties[nameID] = value;

        public void SetTexture(string name, Texture value) => m_Properties[Shader.PropertyToID(name)] = value;
    }
}

// Stand-in for UnityEngine.MaterialPropertyBlock (Unity engine core module); written from Unity's documentation and
// this project's callers, not Unity's code. A block keeps the values set on it by property id, for a draw to use in
// place of its material's; a command buffer's draw takes a copy of it as it is when recorded.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class MaterialPropertyBlock
    {
        readonly Dictionary<int, object> m_Values;

        public MaterialPropertyBlock() => m_Values = new Dictionary<int, object>();

        internal MaterialPropertyBlock(MaterialPropertyBlock source) => m_Values = new Dictionary<int, object>(source.m_Values);

        public void Clear() => m_Values.Clear();

        public void SetFloat(int nameID, float value) => m_Values[nameID] = value;
        public void SetVector(int nameID, Vector4 value) => m_Values[nameID] = value;
        public void SetMatrix(int nameID, Matrix4x4 value) => m_Values[nameID] = value;
        public void SetTexture(int nameID, Texture value) => m_Values[nameID] = value;

        /// <summary>The getters give the default value for a property never set.</summary>
        public Vector4 GetVector(int nameID) => m_Values.TryGetValue(nameID, out object value) && value is Vector4 v ? v : default;
        public Texture GetTexture(int nameID) => m_Values.TryGetValue(nameID, out object value) ? value as Texture : null;
    }
}

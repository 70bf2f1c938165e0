// Stand-in for UnityEngine.TextAsset (Unity engine core module); written from Unity's documentation and this
// project's callers, not Unity's code. It holds the bytes it was made from; Resources.Load makes one from a file.
using System;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;

        public TextAsset(ReadOnlySpan<byte> bytes) => m_Bytes = bytes.ToArray();

        public byte[] bytes => (byte[])m_Bytes.Clone();
    }
}

// Stand-in for UnityEngine.Jobs.TransformAccess (Unity engine core module); written from Unity's documentation and
// this project's callers, not Unity's code. One transform of a TransformAccessArray as a transform job sees it.
namespace UnityEngine.Jobs
{
    public struct TransformAccess
    {
        readonly Transform m_Transform;

        internal TransformAccess(Transform transform) => m_Transform = transform;

        public Matrix4x4 localToWorldMatrix => m_Transform.localToWorldMatrix;
    }
}

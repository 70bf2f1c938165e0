// Stand-in for UnityEngine.Jobs.TransformAccessArray (Unity engine core module); written from Unity's documentation
// and this project's callers, not Unity's code. A list of transforms a transform job reads or writes, index by index.
// Like Unity's it is a handle: copies share one list until Dispose.
using System;
using System.Collections.Generic;

namespace UnityEngine.Jobs
{
    public struct TransformAccessArray : IDisposable
    {
        List<Transform> m_Transforms;

        public TransformAccessArray(int capacity, int desiredJobCount = -1)
        {
            if (capacity < 0) throw new ArgumentOutOfRangeException(nameof(capacity));
            m_Transforms = new List<Transform>(capacity);
        }

        public bool isCreated => m_Transforms != null;

        public int length => List.Count;

        public int capacity
        {
            get => List.Capacity;
            set => List.Capacity = value;
        }

        public Transform this[int index]
        {
            get => List[index];
            set => List[index] = value;
        }

        public void Add(Transform transform) => List.Add(transform);

        /// <summary>Moves the last transform into the index and drops the last slot.</summary>
        public void RemoveAtSwapBack(int index)
        {
            List<Transform> list = List;
            int last = list.Count - 1;
            list[index] = list[last];
            list.RemoveAt(last);
        }

        public void Dispose()
        {
            if (m_Transforms == null) throw new InvalidOperationException("The TransformAccessArray was not created or is disposed.");
            m_Transforms = null;
        }

        List<Transform> List => m_Transforms ?? throw new InvalidOperationException("The TransformAccessArray was not created or is disposed.");
    }
}

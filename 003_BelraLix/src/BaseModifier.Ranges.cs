using UnityEngine;

namespace BelraLix
{
    public abstract partial class BaseModifier
    {
        [SerializeField, HideInInspector] private StateNodeId nodeId;

        /// <summary>The modifier's identity in its text's graph, which range rules name their targets by; made on first use.</summary>
        public StateNodeId NodeId
        {
            get
            {
                if (!nodeId.IsValid) nodeId = StateNodeId.New();
                return nodeId;
            }
        }
    }
}

using System;
using System.CodeDom.Compiler;
using System.Globalization;

namespace BelraLix
{
    public sealed partial class ParameterChange : IStateLinkGraph
    {
        [NonSerialized] private IStateChangeSource __lsStateLinkSource_targetValue;
        [NonSerialized] private StateChangedHandler __lsStateLinkHandler_targetValue;
        [NonSerialized] private int __lsStateLinkRetainCount;

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public PropertyValue TargetValue
        {
            get => targetValue;
            set
            {
                if (ReferenceEquals(targetValue, value)) return;
                targetValue = value;
                __LS_SetStateLink_targetValue(__lsStateLinkRetainCount > 0);
                NotifyConfigurationChanged();
            }
        }

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public ParameterComposition Composition
        {
            get => composition;
            set
            {
                if (composition == value) return;
                composition = value;
                NotifyConfigurationChanged();
            }
        }

        private void SetTargetNodeState(StateNodeId candidate)
        {
            if (targetNode == candidate) return;
            targetNode = candidate;
            NotifyConfigurationChanged();
        }

        /// <summary>Keeps the descriptor's id as text; <see cref="ParameterId"/> reads it back.</summary>
        private void SetParameterIdState(int candidate)
        {
            string id = candidate.ToString(CultureInfo.InvariantCulture);
            if (string.Equals(parameterId, id, StringComparison.Ordinal)) return;
            parameterId = id;
            NotifyConfigurationChanged();
        }

        void IStateLinkGraph.RetainStateLinks()
        {
            if (__lsStateLinkRetainCount++ == 0) __LS_SetStateLink_targetValue(true);
        }

        void IStateLinkGraph.ReleaseStateLinks()
        {
            if (__lsStateLinkRetainCount == 0) return;
            if (--__lsStateLinkRetainCount == 0) __LS_SetStateLink_targetValue(false);
        }

        int IStateLinkGraph.FindStateGraphTargets(IStateLinkGraph sourceRoot, IStateChangeSource source, ref IStateMemberReplay target) => 0;

        private void __LS_SetStateLink_targetValue(bool retained)
        {
            IStateChangeSource next = retained ? targetValue : null;
            if (ReferenceEquals(__lsStateLinkSource_targetValue, next)) return;
            if (__lsStateLinkSource_targetValue != null) __lsStateLinkSource_targetValue.Changed -= __lsStateLinkHandler_targetValue;
            __lsStateLinkSource_targetValue = next;
            if (next == null) return;
            __lsStateLinkHandler_targetValue ??= OnTargetValueChanged;
            next.Changed += __lsStateLinkHandler_targetValue;
        }
    }
}

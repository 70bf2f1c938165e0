using System;
using System.Collections.Generic;
using UnityEngine.Serialization;

namespace BelraLix
{
    /// <summary>
    /// Changes one declared parameter slot inside one state node or pass group.
    /// </summary>
    [Serializable]
    [TypeDescription("Parameter: change a parameter of a modifier in this graph")]
    public sealed partial class ParameterChange : RangeConfigurationObject
    {
        [UnityEngine.SerializeField, StateField(nameof(NotifyConfigurationChanged))]
        private StateNodeId targetNode;
        /// <summary>
        /// Data saved under the old field name still loads into this field.
        /// </summary>
        [UnityEngine.SerializeField, FormerlySerializedAs("propertyId"), StateField(nameof(NotifyConfigurationChanged))]
        private string parameterId;
        /// <summary>Value applied to the parameter: the target for Replace, or the contribution for Add and Multiply.</summary>
        [UnityEngine.Tooltip("Value applied to the parameter: the target for Replace, or the contribution for Add and Multiply.")]
        [UnityEngine.SerializeReference, StateProperty(nameof(NotifyConfigurationChanged)), StateLink(nameof(OnTargetValueChanged))]
        private PropertyValue targetValue;
        /// <summary>How the value combines with the parameter's baseline and other active rules: replace, add, multiply or custom.</summary>
        [UnityEngine.Tooltip("How the value combines with the parameter's baseline and other active rules: replace, add, multiply or custom.")]
        [UnityEngine.SerializeField, StateProperty(nameof(NotifyConfigurationChanged))]
        private ParameterComposition composition;

        private void OnTargetValueChanged(IStateChangeSource owner, in StateChange change)
        {
            // A change inside the linked value counts as a change of this rule.
            NotifyConfigurationChanged();
        }

        protected override void OnConfigurationBound()
        {
            ((IStateLinkGraph)this).RetainStateLinks();
        }

        protected override void OnConfigurationUnbound()
        {
            ((IStateLinkGraph)this).ReleaseStateLinks();
        }

        /// <summary>Which modifier receives the change: a pass group on a node, or the modifier at the very end of the node.</summary>
        public StateNodeId TargetNode => targetNode;

        /// <summary>Which parameter of that scope's modifier receives the change.</summary>
        public string ParameterId => parameterId;

        internal void RemapTargetNode(IReadOnlyDictionary<StateNodeId, StateNodeId> identities)
        {
            // Node ids absent from the map keep their current target.
            if (identities.TryGetValue(targetNode, out StateNodeId identity))
            {
                SetTargetNodeState(identity);
            }
        }

        /// <summary>Sets the target parameter and value together while preserving one notification boundary.</summary>
        public void SetTarget<TModifier, TValue>(
            TModifier modifier,
            ParameterDescriptor<TModifier, TValue> parameter,
            TValue value)
            where TModifier : BaseModifier
        {
            if (modifier == null)
            {
                throw new ArgumentNullException(nameof(modifier));
            }

            if (parameter == null)
            {
                throw new ArgumentNullException(nameof(parameter));
            }

            // The descriptor must be the very instance the modifier declares under this id, so a
            // descriptor with the same id from another modifier type is rejected.
            if (ParameterDescriptor.Find(modifier, parameter.Id) != parameter)
            {
                throw new InvalidOperationException($"{modifier.GetType().Name} does not declare parameter '{parameter.Id}'.");
            }

            // The value is converted before the update opens, so a failing conversion leaves the
            // node, id and value unchanged.
            PropertyValue propertyValue = parameter.Values.Write(value);
            // The three setters below run inside one update so listeners see a single change, and
            // the finally block closes it even if a setter throws.
            BeginConfigurationUpdate();
            try
            {
                SetTargetNodeState(modifier.NodeId);
                SetParameterIdState(parameter.Id);
                TargetValue = propertyValue;
            }
            finally
            {
                EndConfigurationUpdate();
            }
        }
    }
}

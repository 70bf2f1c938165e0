using System;
using System.ComponentModel;
using UnityEngine;
using BelraLix;
using BelraLix.Motion;

namespace BelraLix {

/// <summary>
/// One driven stretch on the driver's timeline: a target parameter, the
/// ranges it queries, and the eased value change staggered across them.
/// </summary>
[Serializable, StateSource]
public sealed class UniTextDriverClip : IStateOwnershipContainer, IStateMemberReplay, IStateLinkGraph, IStateChangeSource, IStateAccessSource, IPropertySource, IStateCopyable {
    /// <summary>Second on the driver's timeline this clip starts at.</summary>
    [SerializeField, Min(0), StateProperty]
    [Tooltip("Second on the driver's timeline this clip starts at.")]
    private float start;

    /// <summary>The target node this clip writes into.</summary>
    [SerializeField, HideInInspector, StateProperty] private StateNodeId targetNode;

    /// <summary>Id of the target parameter.</summary>
    [SerializeField, HideInInspector, StateProperty] private string parameterId;

    /// <summary>Ranges this clip drives; filters follow text edits.</summary>
    [SerializeField, StateProperty, StateLink]
    [Tooltip("Ranges this clip drives; filters follow text edits.")]
    private RangeQueryDefinition query = new RangeQueryDefinition();

    /// <summary>First member's starting value and the shared rest value.</summary>
    [SerializeReference, StateProperty, StateLink] private PropertyValue from;

    /// <summary>Last member's target value.</summary>
    [SerializeReference, StateProperty, StateLink] private PropertyValue to;

    /// <summary>How the driven values combine with each range's cascade result.</summary>
    [SerializeField, StateProperty]
    [Tooltip("How the driven values combine with each range's cascade result.")]
    private ParameterComposition composition;

    /// <summary>Contribution priority against other owners of the same parameter.</summary>
    [SerializeField, StateProperty]
    [Tooltip("Contribution priority against other owners of the same parameter.")]
    private int priority;

    /// <summary>Seconds each member's ramp lasts.</summary>
    [SerializeField, Min(0), StateProperty]
    [Tooltip("Seconds each member's ramp lasts.")]
    private float memberDuration = 0.5f;

    /// <summary>Easing curve each member's ramp follows between From and To.</summary>
    [SerializeField, StateProperty]
    [Tooltip("Easing curve each member's ramp follows between From and To.")]
    private Ease easing = Ease.Of(EasingType.Linear);

    /// <summary>Seconds between the starts of adjacent members' ramps.</summary>
    [SerializeField, Min(0), StateProperty]
    [Tooltip("Seconds between the starts of adjacent members' ramps.")]
    private float stagger;

    /// <summary>Toggle shown on the timeline clip.</summary>
    [SerializeField, HideInInspector, StateProperty] private bool disabled;

    /// <summary>
    /// Index of the timeline track this clip belongs to; a passive
    /// serialized field, not a state member.
    /// </summary>
    [SerializeField, HideInInspector, Min(0), StatePassive] private int track;

    [NonSerialized] private IStateChangeSource __lsStateLinkSource_query;
    [NonSerialized] private StateChangedHandler __lsStateLinkHandler_query;
    [NonSerialized] private IStateChangeSource __lsStateLinkSource_from;
    [NonSerialized] private StateChangedHandler __lsStateLinkHandler_from;
    [NonSerialized] private IStateChangeSource __lsStateLinkSource_to;
    [NonSerialized] private StateChangedHandler __lsStateLinkHandler_to;
    [NonSerialized] private int __lsStateLinkRetainCount;
    [NonSerialized] private bool __lsStateLinkTraversalActive;

    /// <summary>Timeline track this clip is assigned to.</summary>
    internal int TimelineTrack => track;

    /// <summary>Clip length on the driver's timeline.</summary>
    internal float Length(int members) =>
        members > 0 ? memberDuration + stagger * (members - 1) : memberDuration;

    /// <summary>Points the clip at a target node and parameter.</summary>
    public void SetTarget(StateNodeId node, string parameter) {
        TargetNode = node;
        ParameterId = parameter;
    }

    [field: NonSerialized]
    public event StateChangedHandler Changed;

    private void PublishStateChange(StateMember member) {
        var change = new StateChange(member, StateChangeKind.Value, -1, -1);
        PublishStateChange((IStateChangeSource)this, in change);
    }

    private void PublishStateChange(IStateChangeSource source, in StateChange change) {
        Changed?.Invoke(source, in change);
    }

    StateAccessor[] IStateAccessSource.StateAccessors => StateAccess.All;

    StateAccessor[] IStateAccessSource.MarkedStateAccessors => StateAccess.Marked;

    IPropertyReader[] IPropertySource.PropertyAccessors => PropertyAccess.__LS_Table;

    /// <summary>Creates the empty instance a structural copy fills.</summary>
    private UniTextDriverClip __LS_CreateStateCopyCore() => new UniTextDriverClip();

    /// <summary>Copies every state member from an exact-type source.</summary>
    private void __LS_CopyStateCore(object source, StateCopyContext context) {
        UniTextDriverClip source_ = (UniTextDriverClip)source;
        start = source_.start;
        targetNode = source_.targetNode;
        parameterId = source_.parameterId;
        query = context.Copy(source_.query);
        from = context.Copy(source_.from);
        to = context.Copy(source_.to);
        composition = source_.composition;
        priority = source_.priority;
        memberDuration = source_.memberDuration;
        stagger = source_.stagger;
        easing = source_.easing.CaptureStateSnapshot();
        disabled = source_.disabled;
        track = source_.track;
    }

    /// <summary>
    /// Replays the state of an exact-type source onto this object through
    /// the write barriers.
    /// </summary>
    private void __LS_ReplayStateCore(object source, StateCopyContext context) {
        UniTextDriverClip source_ = (UniTextDriverClip)source;
        Start = source_.start;
        TargetNode = source_.targetNode;
        ParameterId = source_.parameterId;
        if (!context.TryReplay(query, source_.query)) {
            Query = context.Copy(source_.query);
        }
        if (!context.TryReplay(from, source_.from)) {
            From = context.Copy(source_.from);
        }
        if (!context.TryReplay(to, source_.to)) {
            To = context.Copy(source_.to);
        }
        Composition = source_.composition;
        Priority = source_.priority;
        MemberDuration = source_.memberDuration;
        Stagger = source_.stagger;
        Easing = source_.easing.CaptureStateSnapshot();
        Disabled = source_.disabled;
        track = source_.track;
    }

    /// <summary>Completion step shared by the whole copy path.</summary>
    private void __LS_FinishStateCopyCore() {
        __LS_InitializeOwnedStateCore();
        __LS_BindStateCollectionsCore();
    }

    /// <summary>Stable member tokens for this clip's state members.</summary>
    public static class Members {
        public static readonly StateMember Start = StateMember.Create<UniTextDriverClip>(1);
        public static readonly StateMember TargetNode = StateMember.Create<UniTextDriverClip>(2);
        public static readonly StateMember ParameterId = StateMember.Create<UniTextDriverClip>(3);
        public static readonly StateMember Query = StateMember.Create<UniTextDriverClip>(4);
        public static readonly StateMember From = StateMember.Create<UniTextDriverClip>(5);
        public static readonly StateMember To = StateMember.Create<UniTextDriverClip>(6);
        public static readonly StateMember Composition = StateMember.Create<UniTextDriverClip>(7);
        public static readonly StateMember Priority = StateMember.Create<UniTextDriverClip>(8);
        public static readonly StateMember MemberDuration = StateMember.Create<UniTextDriverClip>(9);
        public static readonly StateMember Stagger = StateMember.Create<UniTextDriverClip>(10);
        public static readonly StateMember Easing = StateMember.Create<UniTextDriverClip>(11);
        public static readonly StateMember Disabled = StateMember.Create<UniTextDriverClip>(12);
    }

    /// <summary>Typed accessors for this clip's state members.</summary>
    public static class StateAccess {
        public static readonly StateAccessor<UniTextDriverClip, float> Start = new StateAccessor<UniTextDriverClip, float>(
            Members.Start, "start", (UniTextDriverClip __lsOwner) => __lsOwner.start, (UniTextDriverClip __lsOwner, float __lsValue) => __lsOwner.__LS_Set_start(__lsValue), null,
            PropertyValueAdapters.Get<float>());
        public static readonly StateAccessor<UniTextDriverClip, StateNodeId> TargetNode = new StateAccessor<UniTextDriverClip, StateNodeId>(
            Members.TargetNode, "targetNode", (UniTextDriverClip __lsOwner) => __lsOwner.targetNode, (UniTextDriverClip __lsOwner, StateNodeId __lsValue) => __lsOwner.__LS_Set_targetNode(__lsValue), null,
            GeneratedPropertyValues.__Value_BelraLix_002eStateNodeId.Adapter);
        public static readonly StateAccessor<UniTextDriverClip, string> ParameterId = new StateAccessor<UniTextDriverClip, string>(
            Members.ParameterId, "parameterId", (UniTextDriverClip __lsOwner) => __lsOwner.parameterId, (UniTextDriverClip __lsOwner, string __lsValue) => __lsOwner.__LS_Set_parameterId(__lsValue), null,
            PropertyValueAdapters.Get<string>());
        public static readonly StateAccessor<UniTextDriverClip, RangeQueryDefinition> Query = new StateAccessor<UniTextDriverClip, RangeQueryDefinition>(
            Members.Query, "query", (UniTextDriverClip __lsOwner) => __lsOwner.query, (UniTextDriverClip __lsOwner, RangeQueryDefinition __lsValue) => __lsOwner.__LS_Set_query(__lsValue), null,
            GeneratedPropertyValues.__Value_BelraLix_002eRangeQueryDefinition.Adapter);
        public static readonly StateAccessor<UniTextDriverClip, PropertyValue> From = new StateAccessor<UniTextDriverClip, PropertyValue>(
            Members.From, "from", (UniTextDriverClip __lsOwner) => __lsOwner.from, (UniTextDriverClip __lsOwner, PropertyValue __lsValue) => __lsOwner.__LS_Set_from(__lsValue), null,
            GeneratedPropertyValues.__Value_BelraLix_002ePropertyValue.Adapter);
        public static readonly StateAccessor<UniTextDriverClip, PropertyValue> To = new StateAccessor<UniTextDriverClip, PropertyValue>(
            Members.To, "to", (UniTextDriverClip __lsOwner) => __lsOwner.to, (UniTextDriverClip __lsOwner, PropertyValue __lsValue) => __lsOwner.__LS_Set_to(__lsValue), null,
            GeneratedPropertyValues.__Value_BelraLix_002ePropertyValue.Adapter);
        public static readonly StateAccessor<UniTextDriverClip, ParameterComposition> Composition = new StateAccessor<UniTextDriverClip, ParameterComposition>(
            Members.Composition, "composition", (UniTextDriverClip __lsOwner) => __lsOwner.composition, (UniTextDriverClip __lsOwner, ParameterComposition __lsValue) => __lsOwner.__LS_Set_composition(__lsValue), null,
            PropertyValueAdapters.Enum<ParameterComposition>((ParameterComposition value) => (byte)value, (long value) => (ParameterComposition)(byte)value));
        public static readonly StateAccessor<UniTextDriverClip, int> Priority = new StateAccessor<UniTextDriverClip, int>(
            Members.Priority, "priority", (UniTextDriverClip __lsOwner) => __lsOwner.priority, (UniTextDriverClip __lsOwner, int __lsValue) => __lsOwner.__LS_Set_priority(__lsValue), null,
            PropertyValueAdapters.Get<int>());
        public static readonly StateAccessor<UniTextDriverClip, float> MemberDuration = new StateAccessor<UniTextDriverClip, float>(
            Members.MemberDuration, "memberDuration", (UniTextDriverClip __lsOwner) => __lsOwner.memberDuration, (UniTextDriverClip __lsOwner, float __lsValue) => __lsOwner.__LS_Set_memberDuration(__lsValue), null,
            PropertyValueAdapters.Get<float>());
        public static readonly StateAccessor<UniTextDriverClip, float> Stagger = new StateAccessor<UniTextDriverClip, float>(
            Members.Stagger, "stagger", (UniTextDriverClip __lsOwner) => __lsOwner.stagger, (UniTextDriverClip __lsOwner, float __lsValue) => __lsOwner.__LS_Set_stagger(__lsValue), null,
            PropertyValueAdapters.Get<float>());
        public static readonly StateAccessor<UniTextDriverClip, Ease> Easing = new StateAccessor<UniTextDriverClip, Ease>(
            Members.Easing, "easing", (UniTextDriverClip __lsOwner) => __lsOwner.easing, (UniTextDriverClip __lsOwner, Ease __lsValue) => __lsOwner.__LS_Set_easing(__lsValue), null,
            GeneratedPropertyValues.__Value_BelraLix_002eEase.Adapter);
        public static readonly StateAccessor<UniTextDriverClip, bool> Disabled = new StateAccessor<UniTextDriverClip, bool>(
            Members.Disabled, "disabled", (UniTextDriverClip __lsOwner) => __lsOwner.disabled, (UniTextDriverClip __lsOwner, bool __lsValue) => __lsOwner.__LS_Set_disabled(__lsValue), null,
            PropertyValueAdapters.Get<bool>());
        private static readonly StateAccessor[] __lsOwnAccess = new StateAccessor[]{
            Start,
            TargetNode,
            ParameterId,
            Query,
            From,
            To,
            Composition,
            Priority,
            MemberDuration,
            Stagger,
            Easing,
            Disabled};

        public static readonly StateAccessor[] All = __lsOwnAccess;

        private static readonly StateAccessor[] __lsOwnMarked = StateAccessors.None;

        public static readonly StateAccessor[] Marked = __lsOwnMarked;
    }

    /// <summary>Property readers for this clip's state members.</summary>
    public static class PropertyAccess {
        private static readonly IPropertyReader[] __lsOwnProperties = new IPropertyReader[]{
            StateAccess.Start,
            StateAccess.TargetNode,
            StateAccess.ParameterId,
            StateAccess.Query,
            StateAccess.From,
            StateAccess.To,
            StateAccess.Composition,
            StateAccess.Priority,
            StateAccess.MemberDuration,
            StateAccess.Stagger,
            StateAccess.Easing,
            StateAccess.Disabled
        };

        public static readonly IPropertyReader[] __LS_Table = __lsOwnProperties;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public struct __LS_ValueSnapshot {
        internal UniTextDriverClip value;
        internal float state_start;
        internal StateNodeId state_targetNode;
        internal string state_parameterId;
        internal RangeQueryDefinition state_query;
        internal PropertyValue state_from;
        internal PropertyValue state_to;
        internal ParameterComposition state_composition;
        internal int state_priority;
        internal float state_memberDuration;
        internal float state_stagger;
        internal Ease state_easing;
        internal bool state_disabled;

        public bool StateEquals(UniTextDriverClip current) {
            if (current == null) {
                return value == null;
            }
            if (value == null) {
                return false;
            }
            if (!ReferenceEquals(value, current)) {
                return false;
            }
            if (!state_start.Equals(current.start)) {
                return false;
            }
            if (!global::BelraLix.ValueEquality<StateNodeId>.Same(state_targetNode, current.targetNode)) {
                return false;
            }
            if (!string.Equals(state_parameterId, current.parameterId, StringComparison.Ordinal)) {
                return false;
            }
            if (!ReferenceEquals(state_query, current.query)) {
                return false;
            }
            if (!ReferenceEquals(state_from, current.from)) {
                return false;
            }
            if (!ReferenceEquals(state_to, current.to)) {
                return false;
            }
            if (!global::BelraLix.ValueEquality<ParameterComposition>.Same(state_composition, current.composition)) {
                return false;
            }
            if (!global::BelraLix.ValueEquality<int>.Same(state_priority, current.priority)) {
                return false;
            }
            if (!state_memberDuration.Equals(current.memberDuration)) {
                return false;
            }
            if (!state_stagger.Equals(current.stagger)) {
                return false;
            }
            if (!current.easing.StateEquals(state_easing)) {
                return false;
            }
            if (!global::BelraLix.ValueEquality<bool>.Same(state_disabled, current.disabled)) {
                return false;
            }
            return true;
        }

        public bool StateEquals(in __LS_ValueSnapshot current) {
            if (value == null != (current.value == null)) {
                return false;
            }
            if (value == null) {
                return true;
            }
            if (!ReferenceEquals(value, current.value)) {
                return false;
            }
            if (!state_start.Equals(current.state_start)) {
                return false;
            }
            if (!global::BelraLix.ValueEquality<StateNodeId>.Same(state_targetNode, current.state_targetNode)) {
                return false;
            }
            if (!string.Equals(state_parameterId, current.state_parameterId, StringComparison.Ordinal)) {
                return false;
            }
            if (!ReferenceEquals(state_query, current.state_query)) {
                return false;
            }
            if (!ReferenceEquals(state_from, current.state_from)) {
                return false;
            }
            if (!ReferenceEquals(state_to, current.state_to)) {
                return false;
            }
            if (!global::BelraLix.ValueEquality<ParameterComposition>.Same(state_composition, current.state_composition)) {
                return false;
            }
            if (!global::BelraLix.ValueEquality<int>.Same(state_priority, current.state_priority)) {
                return false;
            }
            if (!state_memberDuration.Equals(current.state_memberDuration)) {
                return false;
            }
            if (!state_stagger.Equals(current.state_stagger)) {
                return false;
            }
            Ease current_ = current.state_easing;
            if (!current_.StateEquals(state_easing)) {
                return false;
            }
            if (!global::BelraLix.ValueEquality<bool>.Same(state_disabled, current.state_disabled)) {
                return false;
            }
            return true;
        }

        public UniTextDriverClip Restore() {
            if (value == null) {
                return null;
            }
            value.__LS_RestoreValueSnapshot(in this);
            value.__LS_BindStateCollectionsCore();
            return value;
        }

        public void CopyFrom(in __LS_ValueSnapshot source) {
            if (source.value == null) {
                this = default;
                return;
            }
            value = source.value;
            state_start = source.state_start;
            state_targetNode = source.state_targetNode;
            state_parameterId = source.state_parameterId;
            state_query = source.state_query;
            state_from = source.state_from;
            state_to = source.state_to;
            state_composition = source.state_composition;
            state_priority = source.state_priority;
            state_memberDuration = source.state_memberDuration;
            state_stagger = source.state_stagger;
            state_easing = source.state_easing.CaptureStateSnapshot();
            state_disabled = source.state_disabled;
        }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public readonly struct __LS_ValueSnapshotStrategy : IStateCollectionElementSnapshot<UniTextDriverClip, __LS_ValueSnapshot> {
        public void Capture(UniTextDriverClip value, ref __LS_ValueSnapshot snapshot) {
            if (value == null) {
                snapshot = default;
                return;
            }
            value.__LS_CaptureValueSnapshot(ref snapshot);
        }

        public void CopySnapshot(in __LS_ValueSnapshot source, ref __LS_ValueSnapshot destination) {
            destination.CopyFrom(source);
        }

        public bool StateEquals(UniTextDriverClip value, in __LS_ValueSnapshot snapshot) {
            __LS_ValueSnapshot snapshot_ = snapshot;
            return snapshot_.StateEquals(value);
        }

        public bool SnapshotEquals(in __LS_ValueSnapshot previous, in __LS_ValueSnapshot current) {
            __LS_ValueSnapshot previous_ = previous;
            return previous_.StateEquals(current);
        }

        public bool SnapshotValuesEqual(in __LS_ValueSnapshot previous, in __LS_ValueSnapshot current) {
            return UniTextDriverClip.__LS_ValueEquals(previous.value, current.value);
        }

        public UniTextDriverClip Restore(in __LS_ValueSnapshot snapshot) {
            __LS_ValueSnapshot snapshot_ = snapshot;
            return snapshot_.Restore();
        }

        public UniTextDriverClip SnapshotValue(in __LS_ValueSnapshot snapshot) {
            return snapshot.value;
        }

        public bool ValuesEqual(UniTextDriverClip previous, UniTextDriverClip current) {
            return UniTextDriverClip.__LS_ValueEquals(previous, current);
        }
    }

    internal static bool __LS_ValueEquals(UniTextDriverClip previous, UniTextDriverClip current) {
        return ReferenceEquals(previous, current);
    }

    internal void __LS_CaptureValueSnapshot(ref __LS_ValueSnapshot snapshot) {
        snapshot.value = this;
        snapshot.state_start = start;
        snapshot.state_targetNode = targetNode;
        snapshot.state_parameterId = parameterId;
        snapshot.state_query = query;
        snapshot.state_from = from;
        snapshot.state_to = to;
        snapshot.state_composition = composition;
        snapshot.state_priority = priority;
        snapshot.state_memberDuration = memberDuration;
        snapshot.state_stagger = stagger;
        snapshot.state_easing = easing.CaptureStateSnapshot();
        snapshot.state_disabled = disabled;
    }

    internal void __LS_RestoreValueSnapshot(in __LS_ValueSnapshot snapshot) {
        start = snapshot.state_start;
        targetNode = snapshot.state_targetNode;
        parameterId = snapshot.state_parameterId;
        query = snapshot.state_query;
        from = snapshot.state_from;
        to = snapshot.state_to;
        composition = snapshot.state_composition;
        priority = snapshot.state_priority;
        memberDuration = snapshot.state_memberDuration;
        stagger = snapshot.state_stagger;
        var __lsValue = snapshot.state_easing;
        easing = __lsValue.CaptureStateSnapshot();
        disabled = snapshot.state_disabled;
        __LS_SetStateLink_query(__LS_StateLinksRetained);
        __LS_SetStateLink_from(__LS_StateLinksRetained);
        __LS_SetStateLink_to(__LS_StateLinksRetained);
    }

    /// <summary>start — generated value write barrier for start.</summary>
    [System.CodeDom.Compiler.GeneratedCode("BelraLix.StateCodeGen", "1.0")]
    public float Start {
        get => start;
        set => __LS_Set_start(value);
    }

    private void __LS_Set_start(float candidate) {
        if (start.Equals(candidate)) {
            start = candidate;
            return;
        }
        var state_previous = start;
        start = candidate;
        try {
            PublishStateChange(Members.Start);
        } catch (Exception publish) {
            _ = start;
            start = state_previous;
            try {
                PublishStateChange(Members.Start);
            } catch (Exception restore) {
                throw new AggregateException("State transition failed and its rollback also failed.", publish, restore);
            }
            throw;
        }
    }

    /// <summary>targetNode — generated value write barrier for targetNode.</summary>
    [System.CodeDom.Compiler.GeneratedCode("BelraLix.StateCodeGen", "1.0")]
    public StateNodeId TargetNode {
        get => targetNode;
        set => __LS_Set_targetNode(value);
    }

    private void __LS_Set_targetNode(StateNodeId candidate) {
        if (global::BelraLix.ValueEquality<StateNodeId>.Same(targetNode, candidate)) {
            targetNode = candidate;
            return;
        }
        var state_previous = targetNode;
        targetNode = candidate;
        try {
            PublishStateChange(Members.TargetNode);
        } catch (Exception publish) {
            _ = targetNode;
            targetNode = state_previous;
            try {
                PublishStateChange(Members.TargetNode);
            } catch (Exception restore) {
                throw new AggregateException("State transition failed and its rollback also failed.", publish, restore);
            }
            throw;
        }
    }

    /// <summary>parameterId — generated value write barrier for parameterId.</summary>
    [System.CodeDom.Compiler.GeneratedCode("BelraLix.StateCodeGen", "1.0")]
    public string ParameterId {
        get => parameterId;
        set => __LS_Set_parameterId(value);
    }

    private void __LS_Set_parameterId(string candidate) {
        if (string.Equals(parameterId, candidate, StringComparison.Ordinal)) {
            parameterId = candidate;
            return;
        }
        var state_previous = parameterId;
        parameterId = candidate;
        try {
            PublishStateChange(Members.ParameterId);
        } catch (Exception publish) {
            _ = parameterId;
            parameterId = state_previous;
            try {
                PublishStateChange(Members.ParameterId);
            } catch (Exception restore) {
                throw new AggregateException("State transition failed and its rollback also failed.", publish, restore);
            }
            throw;
        }
    }

    /// <summary>query — generated value write barrier for query.</summary>
    [System.CodeDom.Compiler.GeneratedCode("BelraLix.StateCodeGen", "1.0")]
    public RangeQueryDefinition Query {
        get => query;
        set => __LS_Set_query(value);
    }

    private void __LS_Set_query(RangeQueryDefinition candidate) {
        if (ReferenceEquals(query, candidate)) {
            query = candidate;
            return;
        }
        var state_previous = query;
        query = candidate;
        try {
            __LS_SetStateLink_query(__LS_StateLinksRetained);
            PublishStateChange(Members.Query);
        } catch (Exception publish) {
            _ = query;
            query = state_previous;
            try {
                __LS_SetStateLink_query(__LS_StateLinksRetained);
                PublishStateChange(Members.Query);
            } catch (Exception restore) {
                throw new AggregateException("State transition failed and its rollback also failed.", publish, restore);
            }
            throw;
        }
    }

    /// <summary>from — generated value write barrier for from.</summary>
    [System.CodeDom.Compiler.GeneratedCode("BelraLix.StateCodeGen", "1.0")]
    public PropertyValue From {
        get => from;
        set => __LS_Set_from(value);
    }

    private void __LS_Set_from(PropertyValue candidate) {
        if (ReferenceEquals(from, candidate)) {
            from = candidate;
            return;
        }
        var state_previous = from;
        from = candidate;
        try {
            __LS_SetStateLink_from(__LS_StateLinksRetained);
            PublishStateChange(Members.From);
        } catch (Exception publish) {
            _ = from;
            from = state_previous;
            try {
                __LS_SetStateLink_from(__LS_StateLinksRetained);
                PublishStateChange(Members.From);
            } catch (Exception restore) {
                throw new AggregateException("State transition failed and its rollback also failed.", publish, restore);
            }
            throw;
        }
    }

    /// <summary>to — generated value write barrier for to.</summary>
    [System.CodeDom.Compiler.GeneratedCode("BelraLix.StateCodeGen", "1.0")]
    public PropertyValue To {
        get => to;
        set => __LS_Set_to(value);
    }

    private void __LS_Set_to(PropertyValue candidate) {
        if (ReferenceEquals(to, candidate)) {
            to = candidate;
            return;
        }
        var state_previous = to;
        to = candidate;
        try {
            __LS_SetStateLink_to(__LS_StateLinksRetained);
            PublishStateChange(Members.To);
        } catch (Exception publish) {
            _ = to;
            to = state_previous;
            try {
                __LS_SetStateLink_to(__LS_StateLinksRetained);
                PublishStateChange(Members.To);
            } catch (Exception restore) {
                throw new AggregateException("State transition failed and its rollback also failed.", publish, restore);
            }
            throw;
        }
    }

    /// <summary>composition — generated value write barrier for composition.</summary>
    [System.CodeDom.Compiler.GeneratedCode("BelraLix.StateCodeGen", "1.0")]
    public ParameterComposition Composition {
        get => composition;
        set => __LS_Set_composition(value);
    }

    private void __LS_Set_composition(ParameterComposition candidate) {
        if (global::BelraLix.ValueEquality<ParameterComposition>.Same(composition, candidate)) {
            composition = candidate;
            return;
        }
        var state_previous = composition;
        composition = candidate;
        try {
            PublishStateChange(Members.Composition);
        } catch (Exception publish) {
            _ = composition;
            composition = state_previous;
            try {
                PublishStateChange(Members.Composition);
            } catch (Exception restore) {
                throw new AggregateException("State transition failed and its rollback also failed.", publish, restore);
            }
            throw;
        }
    }

    /// <summary>priority — generated value write barrier for priority.</summary>
    [System.CodeDom.Compiler.GeneratedCode("BelraLix.StateCodeGen", "1.0")]
    public int Priority {
        get => priority;
        set => __LS_Set_priority(value);
    }

    private void __LS_Set_priority(int candidate) {
        if (global::BelraLix.ValueEquality<int>.Same(priority, candidate)) {
            priority = candidate;
            return;
        }
        var state_previous = priority;
        priority = candidate;
        try {
            PublishStateChange(Members.Priority);
        } catch (Exception publish) {
            _ = priority;
            priority = state_previous;
            try {
                PublishStateChange(Members.Priority);
            } catch (Exception restore) {
                throw new AggregateException("State transition failed and its rollback also failed.", publish, restore);
            }
            throw;
        }
    }

    /// <summary>memberDuration — generated value write barrier for memberDuration.</summary>
    [System.CodeDom.Compiler.GeneratedCode("BelraLix.StateCodeGen", "1.0")]
    public float MemberDuration {
        get => memberDuration;
        set => __LS_Set_memberDuration(value);
    }

    private void __LS_Set_memberDuration(float candidate) {
        if (memberDuration.Equals(candidate)) {
            memberDuration = candidate;
            return;
        }
        var state_previous = memberDuration;
        memberDuration = candidate;
        try {
            PublishStateChange(Members.MemberDuration);
        } catch (Exception publish) {
            _ = memberDuration;
            memberDuration = state_previous;
            try {
                PublishStateChange(Members.MemberDuration);
            } catch (Exception restore) {
                throw new AggregateException("State transition failed and its rollback also failed.", publish, restore);
            }
            throw;
        }
    }

    /// <summary>stagger — generated value write barrier for stagger.</summary>
    [System.CodeDom.Compiler.GeneratedCode("BelraLix.StateCodeGen", "1.0")]
    public float Stagger {
        get => stagger;
        set => __LS_Set_stagger(value);
    }

    private void __LS_Set_stagger(float candidate) {
        if (stagger.Equals(candidate)) {
            stagger = candidate;
            return;
        }
        var state_previous = stagger;
        stagger = candidate;
        try {
            PublishStateChange(Members.Stagger);
        } catch (Exception publish) {
            _ = stagger;
            stagger = state_previous;
            try {
                PublishStateChange(Members.Stagger);
            } catch (Exception restore) {
                throw new AggregateException("State transition failed and its rollback also failed.", publish, restore);
            }
            throw;
        }
    }

    /// <summary>easing — generated value write barrier for easing.</summary>
    [System.CodeDom.Compiler.GeneratedCode("BelraLix.StateCodeGen", "1.0")]
    public Ease Easing {
        get => easing;
        set => __LS_Set_easing(value);
    }

    private void __LS_Set_easing(Ease candidate) {
        if (candidate.StateEquals(easing)) {
            easing = candidate;
            return;
        }
        var state_previous = easing.CaptureStateSnapshot();
        easing = candidate;
        try {
            PublishStateChange(Members.Easing);
        } catch (Exception publish) {
            easing.CaptureStateSnapshot();
            easing = state_previous;
            try {
                PublishStateChange(Members.Easing);
            } catch (Exception restore) {
                throw new AggregateException("State transition failed and its rollback also failed.", publish, restore);
            }
            throw;
        }
    }

    /// <summary>disabled — generated value write barrier for disabled.</summary>
    [System.CodeDom.Compiler.GeneratedCode("BelraLix.StateCodeGen", "1.0")]
    public bool Disabled {
        get => disabled;
        set => __LS_Set_disabled(value);
    }

    private void __LS_Set_disabled(bool candidate) {
        if (global::BelraLix.ValueEquality<bool>.Same(disabled, candidate)) {
            disabled = candidate;
            return;
        }
        var state_previous = disabled;
        disabled = candidate;
        try {
            PublishStateChange(Members.Disabled);
        } catch (Exception publish) {
            _ = disabled;
            disabled = state_previous;
            try {
                PublishStateChange(Members.Disabled);
            } catch (Exception restore) {
                throw new AggregateException("State transition failed and its rollback also failed.", publish, restore);
            }
            throw;
        }
    }

    private void __LS_VisitOwnedStateCore(IStateOwnershipVisitor visitor) {
    }

    private void __LS_InitializeOwnedStateCore() => StateOwnership.Initialize((IStateOwnershipContainer)this);

    void IStateOwnershipContainer.VisitOwnedState(IStateOwnershipVisitor visitor) => __LS_VisitOwnedStateCore(visitor);

    bool IStateMemberReplay.ReplayStateMember(IStateMemberReplay source, StateMember member) {
        if (source == null) {
            throw new ArgumentNullException(nameof(source));
        }
        if (!member.IsValid) {
            throw new ArgumentException("A generated member token is required.", nameof(member));
        }
        return __LS_ReplayStateMemberCore(source, member);
    }

    [System.CodeDom.Compiler.GeneratedCode("BelraLix.StateCodeGen", "1.0")]
    private void CaptureStateAfterDeserialize() {
        __LS_ValidateDeserializedStateCore();
        __LS_InitializeOwnedStateCore();
        __LS_BindStateCollectionsCore();
    }

    /// <summary>Collection lifecycle propagation.</summary>
    private void __LS_BindStateCollectionsCore() {
    }

    /// <summary>Invariant check after a successful deserialize.</summary>
    private void __LS_ValidateDeserializedStateCore() {
    }

    /// <summary>query — StateLink source retention/rebinding.</summary>
    private void __LS_OnStateLink_query(IStateChangeSource source, in StateChange change) {
        PublishStateChange(source, change);
    }

    private void __LS_SetStateLink_query(bool retained) {
        var newSource = retained ? query as IStateChangeSource : null;
        if (ReferenceEquals(__lsStateLinkSource_query, newSource)) {
            return;
        }
        var previousSource = __lsStateLinkSource_query;
        if (previousSource != null) {
            previousSource.Changed -= __lsStateLinkHandler_query;
            if (previousSource is IStateLinkGraph previousGraph) {
                previousGraph.ReleaseStateLinks();
            }
        }
        __lsStateLinkSource_query = null;
        if (newSource == null) {
            return;
        }
        if (newSource is IStateLinkGraph nextGraph) {
            nextGraph.RetainStateLinks();
        }
        __lsStateLinkSource_query = newSource;
        if (__lsStateLinkHandler_query == null) {
            __lsStateLinkHandler_query = __LS_OnStateLink_query;
        }
        newSource.Changed += __lsStateLinkHandler_query;
    }

    /// <summary>from — StateLink source retention/rebinding.</summary>
    private void __LS_OnStateLink_from(IStateChangeSource source, in StateChange change) {
        PublishStateChange(source, change);
    }

    private void __LS_SetStateLink_from(bool retained) {
        var newSource = retained ? from as IStateChangeSource : null;
        if (ReferenceEquals(__lsStateLinkSource_from, newSource)) {
            return;
        }
        var previousSource = __lsStateLinkSource_from;
        if (previousSource != null) {
            previousSource.Changed -= __lsStateLinkHandler_from;
            if (previousSource is IStateLinkGraph previousGraph) {
                previousGraph.ReleaseStateLinks();
            }
        }
        __lsStateLinkSource_from = null;
        if (newSource == null) {
            return;
        }
        if (newSource is IStateLinkGraph nextGraph) {
            nextGraph.RetainStateLinks();
        }
        __lsStateLinkSource_from = newSource;
        if (__lsStateLinkHandler_from == null) {
            __lsStateLinkHandler_from = __LS_OnStateLink_from;
        }
        newSource.Changed += __lsStateLinkHandler_from;
    }

    /// <summary>to — StateLink source retention/rebinding.</summary>
    private void __LS_OnStateLink_to(IStateChangeSource source, in StateChange change) {
        PublishStateChange(source, change);
    }

    private void __LS_SetStateLink_to(bool retained) {
        var newSource = retained ? to as IStateChangeSource : null;
        if (ReferenceEquals(__lsStateLinkSource_to, newSource)) {
            return;
        }
        var previousSource = __lsStateLinkSource_to;
        if (previousSource != null) {
            previousSource.Changed -= __lsStateLinkHandler_to;
            if (previousSource is IStateLinkGraph previousGraph) {
                previousGraph.ReleaseStateLinks();
            }
        }
        __lsStateLinkSource_to = null;
        if (newSource == null) {
            return;
        }
        if (newSource is IStateLinkGraph nextGraph) {
            nextGraph.RetainStateLinks();
        }
        __lsStateLinkSource_to = newSource;
        if (__lsStateLinkHandler_to == null) {
            __lsStateLinkHandler_to = __LS_OnStateLink_to;
        }
        newSource.Changed += __lsStateLinkHandler_to;
    }

    private void __LS_SetStateLinksRetainedCore(bool retained) {
        __LS_SetStateLink_query(retained);
        __LS_SetStateLink_from(retained);
        __LS_SetStateLink_to(retained);
    }

    private bool __LS_ReplayStateMemberCore(IStateMemberReplay source, StateMember member) {
        if (source is UniTextDriverClip source_) {
            if (member == Members.Start) {
                __LS_Set_start(source_.start);
                return true;
            }
            if (member == Members.TargetNode) {
                __LS_Set_targetNode(source_.targetNode);
                return true;
            }
            if (member == Members.ParameterId) {
                __LS_Set_parameterId(source_.parameterId);
                return true;
            }
            if (member == Members.Composition) {
                __LS_Set_composition(source_.composition);
                return true;
            }
            if (member == Members.Priority) {
                __LS_Set_priority(source_.priority);
                return true;
            }
            if (member == Members.MemberDuration) {
                __LS_Set_memberDuration(source_.memberDuration);
                return true;
            }
            if (member == Members.Stagger) {
                __LS_Set_stagger(source_.stagger);
                return true;
            }
            if (member == Members.Easing) {
                __LS_Set_easing(source_.easing.CaptureStateSnapshot());
                return true;
            }
            if (member == Members.Disabled) {
                __LS_Set_disabled(source_.disabled);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Finds, among the linked members, the replay targets matching the
    /// linked parts of the source root that correspond to <paramref name="source"/>.
    /// </summary>
    private int __LS_FindStateGraphTargetsCore(IStateLinkGraph sourceRoot, IStateChangeSource source, ref IStateMemberReplay target) {
        var count = 0;
        if (sourceRoot is UniTextDriverClip sourcePart) {
            var sourceRef_query = sourcePart.query as IStateChangeSource;
            var ownRef_query = query as IStateChangeSource;
            if (sourceRef_query is IStateLinkGraph sourceGraph_query && ownRef_query is IStateLinkGraph ownGraph_query) {
                count += ownGraph_query.FindStateGraphTargets(sourceGraph_query, source, ref target);
            } else if (ReferenceEquals(sourceRef_query, source) && sourceRef_query is IStateMemberReplay && ownRef_query is IStateMemberReplay ownTarget_query) {
                target = ownTarget_query;
                count++;
            }
            var sourceRef_from = sourcePart.from as IStateChangeSource;
            var ownRef_from = from as IStateChangeSource;
            if (sourceRef_from is IStateLinkGraph sourceGraph_from && ownRef_from is IStateLinkGraph ownGraph_from) {
                count += ownGraph_from.FindStateGraphTargets(sourceGraph_from, source, ref target);
            } else if (ReferenceEquals(sourceRef_from, source) && sourceRef_from is IStateMemberReplay && ownRef_from is IStateMemberReplay ownTarget_from) {
                target = ownTarget_from;
                count++;
            }
            var sourceRef_to = sourcePart.to as IStateChangeSource;
            var ownRef_to = to as IStateChangeSource;
            if (sourceRef_to is IStateLinkGraph sourceGraph_to && ownRef_to is IStateLinkGraph ownGraph_to) {
                count += ownGraph_to.FindStateGraphTargets(sourceGraph_to, source, ref target);
            } else if (ReferenceEquals(sourceRef_to, source) && sourceRef_to is IStateMemberReplay && ownRef_to is IStateMemberReplay ownTarget_to) {
                target = ownTarget_to;
                count++;
            }
        }
        return count;
    }

    /// <summary>Replays the state of an exact-type source onto this object.</summary>
    void IStateCopyable.CopyStateFrom(object source, StateCopyContext context) {
        if (source == null) {
            throw new ArgumentNullException(nameof(source));
        }
        if (context == null) {
            throw new ArgumentNullException(nameof(context));
        }
        if (source.GetType() != GetType()) {
            throw new ArgumentException("A state replay requires a source of the same runtime type.", nameof(source));
        }
        __LS_ReplayStateCore(source, context);
    }

    /// <summary>Produces an independent copy of this object's state.</summary>
    object IStateCopyable.CreateStateCopy(StateCopyContext context) {
        if (context == null) {
            throw new ArgumentNullException(nameof(context));
        }
        var state = __LS_CreateStateCopyCore();
        if (state != null && state.GetType() == GetType()) {
            context.Register(this, state);
            state.__LS_CopyStateCore(this, context);
        } else {
            state = (UniTextDriverClip)StateCopy.CopyByReflection(this, context);
        }
        state.__LS_FinishStateCopyCore();
        return state;
    }

    private bool __LS_StateLinksRetained => __lsStateLinkRetainCount != 0;

    void IStateLinkGraph.RetainStateLinks() {
        if (__lsStateLinkTraversalActive) {
            throw new InvalidOperationException("State link graphs must be acyclic and cannot be traversed reentrantly.");
        }
        __lsStateLinkRetainCount = checked(__lsStateLinkRetainCount + 1);
        if (__lsStateLinkRetainCount != 1) {
            return;
        }
        __lsStateLinkTraversalActive = true;
        try {
            __LS_SetStateLinksRetainedCore(retained: true);
        } catch (Exception first) {
            try {
                try {
                    __LS_SetStateLinksRetainedCore(retained: false);
                } catch (Exception second) {
                    throw new AggregateException("State link retention failed and its rollback also failed.", first, second);
                }
            }
            finally {
                __lsStateLinkRetainCount = 0;
            }
            throw;
        }
        finally {
            __lsStateLinkTraversalActive = false;
        }
    }

    void IStateLinkGraph.ReleaseStateLinks() {
        if (__lsStateLinkTraversalActive) {
            throw new InvalidOperationException("State link graphs must be acyclic and cannot be traversed reentrantly.");
        }
        if (__lsStateLinkRetainCount == 0) {
            throw new InvalidOperationException("State links cannot be released without a matching retain.");
        }
        if (__lsStateLinkRetainCount != 1) {
            --__lsStateLinkRetainCount;
            return;
        }
        __lsStateLinkTraversalActive = true;
        try {
            __LS_SetStateLinksRetainedCore(retained: false);
            __lsStateLinkRetainCount = 0;
        }
        finally {
            __lsStateLinkTraversalActive = false;
        }
    }

    /// <summary>
    /// Yields this object when it is itself the changed source, then the
    /// matching targets among its linked members.
    /// </summary>
    int IStateLinkGraph.FindStateGraphTargets(IStateLinkGraph sourceRoot, IStateChangeSource source, ref IStateMemberReplay target) {
        if (__lsStateLinkTraversalActive) {
            throw new InvalidOperationException("State link graphs must be acyclic and cannot be traversed reentrantly.");
        }
        __lsStateLinkTraversalActive = true;
        try {
            var state_count = 0;
            if (sourceRoot is UniTextDriverClip sourceStateRoot && ReferenceEquals(sourceStateRoot, source) && this is IStateMemberReplay state_yield) {
                target = state_yield;
                state_count = 1;
            }
            return state_count + __LS_FindStateGraphTargetsCore(sourceRoot, source, ref target);
        } finally {
            __lsStateLinkTraversalActive = false;
        }
    }
}

} // namespace BelraLix

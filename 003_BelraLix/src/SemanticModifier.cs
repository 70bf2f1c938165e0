using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace BelraLix
{
    [Serializable]
    [TypeGroup("Semantics", 4)]
    [TypeDescription("Adds accessibility, TTS and semantic-navigation data to ranges.")]
    [GenerateParameters]
    public class SemanticModifier : BaseModifier, IModifierCommitChanges, IStateOwnershipContainer, IStateMemberReplay, IStateAccessSource, IPropertySource
    {
        [SerializeField, Parameter, Essential, StateProperty(nameof(MarkMeshDirty)),
         Tooltip("Accessible name. Empty derives the covered rendered text when enabled below.")]
        private string label;
        [SerializeField, Parameter, StateProperty(nameof(MarkMeshDirty)),
         Tooltip("Current semantic value, such as a mention identifier rendered differently from its name.")]
        private string value;
        [SerializeField, Parameter, StateProperty(nameof(MarkMeshDirty)),
         Tooltip("Additional usage guidance announced after the name and value.")]
        private string hint;
        [SerializeField, Parameter, StateProperty(nameof(MarkMeshDirty)),
         Tooltip("BCP 47 language tag for pronunciation. Empty inherits the surrounding language.")]
        private string language;
        [SerializeField, Parameter, Essential, StateProperty(nameof(MarkMeshDirty)),
         Tooltip("Meaning announced for the range, such as link, button, mention, heading or code.")]
        private TextSemanticRole role;
        [SerializeField, Parameter, StateProperty(nameof(MarkMeshDirty)),
         Tooltip("Accessibility states announced for the range, such as disabled, selected, checked or busy.")]
        private TextSemanticStates states;
        [SerializeField, Parameter, StateProperty(nameof(MarkMeshDirty)),
         Tooltip("Actions accessibility services may request on the range, such as activate, copy or expand.")]
        private TextSemanticActions actions;
        [SerializeField, Parameter, StateProperty(nameof(MarkMeshDirty)),
         Tooltip("Wins when more than one semantic modifier describes the same entity at one Style order.")]
        private int priority;
        [SerializeField, StateProperty(nameof(MarkMeshDirty)),
         Tooltip("Use the entity's covered rendered text when Label resolves empty.")]
        private bool deriveLabelFromText = true;
        [SerializeField, StateProperty(nameof(MarkMeshDirty)),
         Tooltip("Stable semantic channel. When unset, the source channel is retained.")]
        private RangeChannel channel;

        [NonSerialized] private PooledBuffer<SemanticApplication> applications;

        UniTextCommitChanges IModifierCommitChanges.CommitChanges => UniTextCommitChanges.Content;
        internal ReadOnlySpan<SemanticApplication> Applications => applications.AsSpan();

        protected override void OnEnable()
        {
            UniTextSemantics.For(uniText).Register(this);
        }

        protected override void OnDisable()
        {
            UniTextSemantics.For(uniText).Unregister(this);
        }

        protected override void OnDestroy()
        {
            if (uniText != null && UniTextSemantics.TryGet(uniText, out UniTextSemantics semantics))
                semantics.Unregister(this);
            applications.Return();
        }

        protected override void BeforeApply()
        {
            applications.FakeClear();
            if (uniText != null && UniTextSemantics.TryGet(uniText, out UniTextSemantics semantics))
                semantics.MarkApplicationsDirty();
        }

        protected override void OnApply(in RangeApplyContext context)
        {
            string resolvedLabel = Param.Label.Resolve(this, context);
            string resolvedValue = Param.Value.Resolve(this, context);
            string resolvedHint = Param.Hint.Resolve(this, context);
            string resolvedLanguage = Param.Language.Resolve(this, context);
            TextSemanticRole resolvedRole = Param.Role.Resolve(this, context);
            TextSemanticStates resolvedStates = Param.States.Resolve(this, context);
            TextSemanticActions resolvedActions = Param.Actions.Resolve(this, context);
            int resolvedPriority = Param.Priority.Resolve(this, context);
            RangeChannel entityChannel = channel != null ? channel : context.Channel;
            applications.Add(new SemanticApplication
            {
                identity = context.Identity,
                segment = context.Segment,
                channel = entityChannel,
                payload = context.Payload,
                revision = context.Revision,
                role = resolvedRole,
                label = resolvedLabel,
                value = resolvedValue,
                hint = resolvedHint,
                language = resolvedLanguage,
                states = resolvedStates,
                actions = resolvedActions,
                priority = resolvedPriority,
                deriveLabel = deriveLabelFromText && string.IsNullOrEmpty(resolvedLabel)
            });
        }

        #region BelraLix State
        StateAccessor[] IStateAccessSource.StateAccessors => StateAccess.All;
        StateAccessor[] IStateAccessSource.MarkedStateAccessors => StateAccess.Marked;
        IPropertyReader[] IPropertySource.PropertyAccessors => PropertyAccess.__LS_Table;

        protected internal void __LS_CaptureValueSnapshot(ref __LS_ValueSnapshot snapshot)
        {
            snapshot.value = this;
            snapshot.state_label = label;
            snapshot.state_value = value;
            snapshot.state_hint = hint;
            snapshot.state_language = language;
            snapshot.state_role = role;
            snapshot.state_states = states;
            snapshot.state_actions = actions;
            snapshot.state_priority = priority;
            snapshot.state_deriveLabelFromText = deriveLabelFromText;
            snapshot.state_channel = channel;
        }

        protected internal void __LS_RestoreValueSnapshot(in __LS_ValueSnapshot snapshot)
        {
            label = snapshot.state_label;
            value = snapshot.state_value;
            hint = snapshot.state_hint;
            language = snapshot.state_language;
            role = snapshot.state_role;
            states = snapshot.state_states;
            actions = snapshot.state_actions;
            priority = snapshot.state_priority;
            deriveLabelFromText = snapshot.state_deriveLabelFromText;
            channel = snapshot.state_channel;
        }

        internal static bool __LS_ValueEquals(SemanticModifier previous, SemanticModifier current)
        {
            return ReferenceEquals(previous, current);
        }

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public string Label
        {
            get => label;
            set => __LS_Set_label(value);
        }

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public string Value
        {
            get => value;
            set => __LS_Set_value(value);
        }

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public string Hint
        {
            get => hint;
            set => __LS_Set_hint(value);
        }

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public string Language
        {
            get => language;
            set => __LS_Set_language(value);
        }

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public TextSemanticRole Role
        {
            get => role;
            set => __LS_Set_role(value);
        }

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public TextSemanticStates States
        {
            get => states;
            set => __LS_Set_states(value);
        }

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public TextSemanticActions Actions
        {
            get => actions;
            set => __LS_Set_actions(value);
        }

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public int Priority
        {
            get => priority;
            set => __LS_Set_priority(value);
        }

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public bool DeriveLabelFromText
        {
            get => deriveLabelFromText;
            set => __LS_Set_deriveLabelFromText(value);
        }

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public RangeChannel Channel
        {
            get => channel;
            set => __LS_Set_channel(value);
        }

        private void __LS_Transition<T>(ref T field, T candidate, bool unchanged, StateMember member)
        {
            if (unchanged)
            {
                field = candidate;
                return;
            }
            T previous = field;
            field = candidate;
            try
            {
                MarkMeshDirty(member);
            }
            catch (Exception failure)
            {
                field = previous;
                try
                {
                    MarkMeshDirty(member);
                }
                catch (Exception rollbackFailure)
                {
                    throw new AggregateException("State transition failed and its rollback also failed.", failure, rollbackFailure);
                }
                throw;
            }
        }

        private void __LS_Set_label(string candidate) =>
            __LS_Transition(ref label, candidate, string.Equals(label, candidate, StringComparison.Ordinal), Members.Label);

        private void __LS_Set_value(string candidate) =>
            __LS_Transition(ref value, candidate, string.Equals(value, candidate, StringComparison.Ordinal), Members.Value);

        private void __LS_Set_hint(string candidate) =>
            __LS_Transition(ref hint, candidate, string.Equals(hint, candidate, StringComparison.Ordinal), Members.Hint);

        private void __LS_Set_language(string candidate) =>
            __LS_Transition(ref language, candidate, string.Equals(language, candidate, StringComparison.Ordinal), Members.Language);

        private void __LS_Set_role(TextSemanticRole candidate) =>
            __LS_Transition(ref role, candidate, ValueEquality<TextSemanticRole>.Same(role, candidate), Members.Role);

        private void __LS_Set_states(TextSemanticStates candidate) =>
            __LS_Transition(ref states, candidate, ValueEquality<TextSemanticStates>.Same(states, candidate), Members.States);

        private void __LS_Set_actions(TextSemanticActions candidate) =>
            __LS_Transition(ref actions, candidate, ValueEquality<TextSemanticActions>.Same(actions, candidate), Members.Actions);

        private void __LS_Set_priority(int candidate) =>
            __LS_Transition(ref priority, candidate, ValueEquality<int>.Same(priority, candidate), Members.Priority);

        private void __LS_Set_deriveLabelFromText(bool candidate) =>
            __LS_Transition(ref deriveLabelFromText, candidate, ValueEquality<bool>.Same(deriveLabelFromText, candidate), Members.DeriveLabelFromText);

        private void __LS_Set_channel(RangeChannel candidate) =>
            __LS_Transition(ref channel, candidate, ReferenceEquals(channel, candidate), Members.Channel);

        protected virtual void __LS_InitializeOwnedStateCore()
        {
            StateOwnership.Initialize((IStateOwnershipContainer)this);
        }

        protected virtual void __LS_VisitOwnedStateCore(IStateOwnershipVisitor visitor)
        {
        }

        protected virtual void __LS_BindStateCollectionsCore()
        {
        }

        protected virtual void __LS_ValidateDeserializedStateCore()
        {
        }

        protected virtual bool __LS_ReplayStateMemberCore(IStateMemberReplay source, StateMember member)
        {
            if (source is SemanticModifier other)
            {
                if (member == Members.Label)
                {
                    __LS_Set_label(other.label);
                    return true;
                }
                if (member == Members.Value)
                {
                    __LS_Set_value(other.value);
                    return true;
                }
                if (member == Members.Hint)
                {
                    __LS_Set_hint(other.hint);
                    return true;
                }
                if (member == Members.Language)
                {
                    __LS_Set_language(other.language);
                    return true;
                }
                if (member == Members.Role)
                {
                    __LS_Set_role(other.role);
                    return true;
                }
                if (member == Members.States)
                {
                    __LS_Set_states(other.states);
                    return true;
                }
                if (member == Members.Actions)
                {
                    __LS_Set_actions(other.actions);
                    return true;
                }
                if (member == Members.Priority)
                {
                    __LS_Set_priority(other.priority);
                    return true;
                }
                if (member == Members.DeriveLabelFromText)
                {
                    __LS_Set_deriveLabelFromText(other.deriveLabelFromText);
                    return true;
                }
                if (member == Members.Channel)
                {
                    __LS_Set_channel(other.channel);
                    return true;
                }
            }
            return false;
        }

        void IStateOwnershipContainer.VisitOwnedState(IStateOwnershipVisitor visitor)
        {
            __LS_VisitOwnedStateCore(visitor);
        }

        bool IStateMemberReplay.ReplayStateMember(IStateMemberReplay source, StateMember member)
        {
            if (source is null)
                throw new ArgumentNullException(nameof(source));
            if (!member.IsValid)
                throw new ArgumentException("A generated member token is required.", nameof(member));
            return __LS_ReplayStateMemberCore(source, member);
        }

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        protected void CaptureStateAfterDeserialize()
        {
            __LS_ValidateDeserializedStateCore();
            __LS_InitializeOwnedStateCore();
            __LS_BindStateCollectionsCore();
        }

        protected override BaseModifier __LS_CreateStateCopyCore()
        {
            return new SemanticModifier();
        }

        protected override void __LS_CopyStateCore(object source, StateCopyContext context)
        {
            base.__LS_CopyStateCore(source, context);
            SemanticModifier other = (SemanticModifier)source;
            label = other.label;
            value = other.value;
            hint = other.hint;
            language = other.language;
            role = other.role;
            states = other.states;
            actions = other.actions;
            priority = other.priority;
            deriveLabelFromText = other.deriveLabelFromText;
            channel = other.channel;
        }

        protected override void __LS_ReplayStateCore(object source, StateCopyContext context)
        {
            base.__LS_ReplayStateCore(source, context);
            SemanticModifier other = (SemanticModifier)source;
            __LS_Set_label(other.label);
            __LS_Set_value(other.value);
            __LS_Set_hint(other.hint);
            __LS_Set_language(other.language);
            __LS_Set_role(other.role);
            __LS_Set_states(other.states);
            __LS_Set_actions(other.actions);
            __LS_Set_priority(other.priority);
            __LS_Set_deriveLabelFromText(other.deriveLabelFromText);
            __LS_Set_channel(other.channel);
        }

        protected override void __LS_FinishStateCopyCore()
        {
            base.__LS_FinishStateCopyCore();
            __LS_InitializeOwnedStateCore();
            __LS_BindStateCollectionsCore();
        }

        [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")]
        protected internal override ParameterDescriptorSet Descriptors => Param.All;

                [EditorBrowsable(EditorBrowsableState.Never)]
        public struct __LS_ValueSnapshot
        {
            internal SemanticModifier value;
            internal string state_label;
            internal string state_value;
            internal string state_hint;
            internal string state_language;
            internal TextSemanticRole state_role;
            internal TextSemanticStates state_states;
            internal TextSemanticActions state_actions;
            internal int state_priority;
            internal bool state_deriveLabelFromText;
            internal RangeChannel state_channel;

                        public bool StateEquals(SemanticModifier current)
            {
                if (current is null)
                    return value is null;
                if (value is null)
                    return false;
                if (!ReferenceEquals(value, current))
                    return false;
                if (!string.Equals(state_label, current.label, StringComparison.Ordinal))
                    return false;
                if (!string.Equals(state_value, current.value, StringComparison.Ordinal))
                    return false;
                if (!string.Equals(state_hint, current.hint, StringComparison.Ordinal))
                    return false;
                if (!string.Equals(state_language, current.language, StringComparison.Ordinal))
                    return false;
                if (!ValueEquality<TextSemanticRole>.Same(state_role, current.role))
                    return false;
                if (!ValueEquality<TextSemanticStates>.Same(state_states, current.states))
                    return false;
                if (!ValueEquality<TextSemanticActions>.Same(state_actions, current.actions))
                    return false;
                if (!ValueEquality<int>.Same(state_priority, current.priority))
                    return false;
                if (!ValueEquality<bool>.Same(state_deriveLabelFromText, current.deriveLabelFromText))
                    return false;
                if (!ReferenceEquals(state_channel, current.channel))
                    return false;
                return true;
            }

                        public bool StateEquals(in SemanticModifier.__LS_ValueSnapshot current)
            {
                if ((value is null) != (current.value is null))
                    return false;
                if (value is null)
                    return true;
                if (!ReferenceEquals(value, current.value))
                    return false;
                if (!string.Equals(state_label, current.state_label, StringComparison.Ordinal))
                    return false;
                if (!string.Equals(state_value, current.state_value, StringComparison.Ordinal))
                    return false;
                if (!string.Equals(state_hint, current.state_hint, StringComparison.Ordinal))
                    return false;
                if (!string.Equals(state_language, current.state_language, StringComparison.Ordinal))
                    return false;
                if (!ValueEquality<TextSemanticRole>.Same(state_role, current.state_role))
                    return false;
                if (!ValueEquality<TextSemanticStates>.Same(state_states, current.state_states))
                    return false;
                if (!ValueEquality<TextSemanticActions>.Same(state_actions, current.state_actions))
                    return false;
                if (!ValueEquality<int>.Same(state_priority, current.state_priority))
                    return false;
                if (!ValueEquality<bool>.Same(state_deriveLabelFromText, current.state_deriveLabelFromText))
                    return false;
                if (!ReferenceEquals(state_channel, current.state_channel))
                    return false;
                return true;
            }

            public SemanticModifier Restore()
            {
                if (value is null)
                    return null;
                value.__LS_RestoreValueSnapshot(this);
                value.__LS_BindStateCollectionsCore();
                return value;
            }

            public void CopyFrom(in SemanticModifier.__LS_ValueSnapshot source)
            {
                if (source.value is null)
                {
                    this = default;
                    return;
                }
                value = source.value;
                state_label = source.state_label;
                state_value = source.state_value;
                state_hint = source.state_hint;
                state_language = source.state_language;
                state_role = source.state_role;
                state_states = source.state_states;
                state_actions = source.state_actions;
                state_priority = source.state_priority;
                state_deriveLabelFromText = source.state_deriveLabelFromText;
                state_channel = source.state_channel;
            }
        }

                [EditorBrowsable(EditorBrowsableState.Never)]
        public readonly struct __LS_ValueSnapshotStrategy : IStateCollectionElementSnapshot<SemanticModifier, SemanticModifier.__LS_ValueSnapshot>
        {
            public void Capture(SemanticModifier value, ref SemanticModifier.__LS_ValueSnapshot snapshot)
            {
                if (value is null)
                {
                    snapshot = default;
                    return;
                }
                value.__LS_CaptureValueSnapshot(ref snapshot);
            }

            public void CopySnapshot(in SemanticModifier.__LS_ValueSnapshot source, ref SemanticModifier.__LS_ValueSnapshot destination)
            {
                destination.CopyFrom(source);
            }

            public bool StateEquals(SemanticModifier value, in SemanticModifier.__LS_ValueSnapshot snapshot)
            {
                SemanticModifier.__LS_ValueSnapshot captured = snapshot;
                return captured.StateEquals(value);
            }

            public bool SnapshotEquals(in SemanticModifier.__LS_ValueSnapshot previous, in SemanticModifier.__LS_ValueSnapshot current)
            {
                SemanticModifier.__LS_ValueSnapshot captured = previous;
                return captured.StateEquals(current);
            }

            public bool SnapshotValuesEqual(in SemanticModifier.__LS_ValueSnapshot previous, in SemanticModifier.__LS_ValueSnapshot current)
            {
                return SemanticModifier.__LS_ValueEquals(previous.value, current.value);
            }

            public SemanticModifier Restore(in SemanticModifier.__LS_ValueSnapshot snapshot)
            {
                SemanticModifier.__LS_ValueSnapshot captured = snapshot;
                return captured.Restore();
            }

            public SemanticModifier SnapshotValue(in SemanticModifier.__LS_ValueSnapshot snapshot)
            {
                return snapshot.value;
            }

            public bool ValuesEqual(SemanticModifier previous, SemanticModifier current)
            {
                return SemanticModifier.__LS_ValueEquals(previous, current);
            }

            void IStateCollectionElementSnapshot<SemanticModifier, SemanticModifier.__LS_ValueSnapshot>.CopySnapshot(in SemanticModifier.__LS_ValueSnapshot source, ref SemanticModifier.__LS_ValueSnapshot destination) => CopySnapshot(in source, ref destination);
            bool IStateCollectionElementSnapshot<SemanticModifier, SemanticModifier.__LS_ValueSnapshot>.StateEquals(SemanticModifier value, in SemanticModifier.__LS_ValueSnapshot snapshot) => StateEquals(value, in snapshot);
            bool IStateCollectionElementSnapshot<SemanticModifier, SemanticModifier.__LS_ValueSnapshot>.SnapshotEquals(in SemanticModifier.__LS_ValueSnapshot previous, in SemanticModifier.__LS_ValueSnapshot current) => SnapshotEquals(in previous, in current);
            bool IStateCollectionElementSnapshot<SemanticModifier, SemanticModifier.__LS_ValueSnapshot>.SnapshotValuesEqual(in SemanticModifier.__LS_ValueSnapshot previous, in SemanticModifier.__LS_ValueSnapshot current) => SnapshotValuesEqual(in previous, in current);
            SemanticModifier IStateCollectionElementSnapshot<SemanticModifier, SemanticModifier.__LS_ValueSnapshot>.Restore(in SemanticModifier.__LS_ValueSnapshot snapshot) => Restore(in snapshot);
            SemanticModifier IStateCollectionElementSnapshot<SemanticModifier, SemanticModifier.__LS_ValueSnapshot>.SnapshotValue(in SemanticModifier.__LS_ValueSnapshot snapshot) => SnapshotValue(in snapshot);
        }
        public static class Members
        {
            public static readonly StateMember Label = StateMember.Create<SemanticModifier>(1);
            public static readonly StateMember Value = StateMember.Create<SemanticModifier>(2);
            public static readonly StateMember Hint = StateMember.Create<SemanticModifier>(3);
            public static readonly StateMember Language = StateMember.Create<SemanticModifier>(4);
            public static readonly StateMember Role = StateMember.Create<SemanticModifier>(5);
            public static readonly StateMember States = StateMember.Create<SemanticModifier>(6);
            public static readonly StateMember Actions = StateMember.Create<SemanticModifier>(7);
            public static readonly StateMember Priority = StateMember.Create<SemanticModifier>(8);
            public static readonly StateMember DeriveLabelFromText = StateMember.Create<SemanticModifier>(9);
            public static readonly StateMember Channel = StateMember.Create<SemanticModifier>(10);
        }

        public static class StateAccess
        {
            public static readonly StateAccessor<SemanticModifier, string> Label = new StateAccessor<SemanticModifier, string>(Members.Label, "label", owner => owner.label, (owner, value) => owner.__LS_Set_label(value), owner => owner.MarkMeshDirty(Members.Label), PropertyValueAdapters.Get<string>());
            public static readonly StateAccessor<SemanticModifier, string> Value = new StateAccessor<SemanticModifier, string>(Members.Value, "value", owner => owner.value, (owner, value) => owner.__LS_Set_value(value), owner => owner.MarkMeshDirty(Members.Value), PropertyValueAdapters.Get<string>());
            public static readonly StateAccessor<SemanticModifier, string> Hint = new StateAccessor<SemanticModifier, string>(Members.Hint, "hint", owner => owner.hint, (owner, value) => owner.__LS_Set_hint(value), owner => owner.MarkMeshDirty(Members.Hint), PropertyValueAdapters.Get<string>());
            public static readonly StateAccessor<SemanticModifier, string> Language = new StateAccessor<SemanticModifier, string>(Members.Language, "language", owner => owner.language, (owner, value) => owner.__LS_Set_language(value), owner => owner.MarkMeshDirty(Members.Language), PropertyValueAdapters.Get<string>());
            public static readonly StateAccessor<SemanticModifier, TextSemanticRole> Role = new StateAccessor<SemanticModifier, TextSemanticRole>(Members.Role, "role", owner => owner.role, (owner, value) => owner.__LS_Set_role(value), owner => owner.MarkMeshDirty(Members.Role), PropertyValueAdapters.Enum<TextSemanticRole>(value => (byte)value, value => (TextSemanticRole)(byte)value));
            public static readonly StateAccessor<SemanticModifier, TextSemanticStates> States = new StateAccessor<SemanticModifier, TextSemanticStates>(Members.States, "states", owner => owner.states, (owner, value) => owner.__LS_Set_states(value), owner => owner.MarkMeshDirty(Members.States), PropertyValueAdapters.Enum<TextSemanticStates>(value => (int)value, value => (TextSemanticStates)(int)value));
            public static readonly StateAccessor<SemanticModifier, TextSemanticActions> Actions = new StateAccessor<SemanticModifier, TextSemanticActions>(Members.Actions, "actions", owner => owner.actions, (owner, value) => owner.__LS_Set_actions(value), owner => owner.MarkMeshDirty(Members.Actions), PropertyValueAdapters.Enum<TextSemanticActions>(value => (int)value, value => (TextSemanticActions)(int)value));
            public static readonly StateAccessor<SemanticModifier, int> Priority = new StateAccessor<SemanticModifier, int>(Members.Priority, "priority", owner => owner.priority, (owner, value) => owner.__LS_Set_priority(value), owner => owner.MarkMeshDirty(Members.Priority), PropertyValueAdapters.Get<int>());
            public static readonly StateAccessor<SemanticModifier, bool> DeriveLabelFromText = new StateAccessor<SemanticModifier, bool>(Members.DeriveLabelFromText, "deriveLabelFromText", owner => owner.deriveLabelFromText, (owner, value) => owner.__LS_Set_deriveLabelFromText(value), owner => owner.MarkMeshDirty(Members.DeriveLabelFromText), PropertyValueAdapters.Get<bool>());
            public static readonly StateAccessor<SemanticModifier, RangeChannel> Channel = new StateAccessor<SemanticModifier, RangeChannel>(Members.Channel, "channel", owner => owner.channel, (owner, value) => owner.__LS_Set_channel(value), owner => owner.MarkMeshDirty(Members.Channel), PropertyValueAdapters.Get<RangeChannel>());
            private static readonly StateAccessor[] __lsOwnAccess = new StateAccessor[] { Label, Value, Hint, Language, Role, States, Actions, Priority, DeriveLabelFromText, Channel };
            public static readonly StateAccessor[] All = __lsOwnAccess;
            private static readonly StateAccessor[] __lsOwnMarked = new StateAccessor[] { Label, Value, Hint, Language, Role, States, Actions, Priority };
            public static readonly StateAccessor[] Marked = __lsOwnMarked;
        }

        public static class Param
        {
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")]
            public static readonly ParameterDescriptor<SemanticModifier, string> Label = ParameterDescriptor.From(StateAccess.Label, 0);
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")]
            public static readonly ParameterDescriptor<SemanticModifier, string> Value = ParameterDescriptor.From(StateAccess.Value, 1);
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")]
            public static readonly ParameterDescriptor<SemanticModifier, string> Hint = ParameterDescriptor.From(StateAccess.Hint, 2);
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")]
            public static readonly ParameterDescriptor<SemanticModifier, string> Language = ParameterDescriptor.From(StateAccess.Language, 3);
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")]
            public static readonly ParameterDescriptor<SemanticModifier, TextSemanticRole> Role = ParameterDescriptor.FromEnum(StateAccess.Role, 4);
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")]
            public static readonly ParameterDescriptor<SemanticModifier, TextSemanticStates> States = ParameterDescriptor.FromEnum(StateAccess.States, 5);
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")]
            public static readonly ParameterDescriptor<SemanticModifier, TextSemanticActions> Actions = ParameterDescriptor.FromEnum(StateAccess.Actions, 6);
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")]
            public static readonly ParameterDescriptor<SemanticModifier, int> Priority = ParameterDescriptor.From(StateAccess.Priority, 7);
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")]
            public static readonly ParameterDescriptorSet All = new ParameterDescriptorSet(typeof(SemanticModifier), 8, null, Label, Value, Hint, Language, Role, States, Actions, Priority);
        }

        public static class PropertyAccess
        {
            public static readonly PropertyReader<SemanticModifier, bool> IsInitialized = new PropertyReader<SemanticModifier, bool>("IsInitialized", owner => owner.IsInitialized);
            private static readonly IPropertyReader[] __lsOwnProperties = new IPropertyReader[] { StateAccess.Label, StateAccess.Value, StateAccess.Hint, StateAccess.Language, StateAccess.Role, StateAccess.States, StateAccess.Actions, StateAccess.Priority, StateAccess.DeriveLabelFromText, StateAccess.Channel, IsInitialized };
            public static readonly IPropertyReader[] __LS_Table = __lsOwnProperties;
        }
        #endregion


    }
}

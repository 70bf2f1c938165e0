using System;
using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// Matches one <c>\command{content}</c> form and maps it to a paired modifier. No
    /// fixed command list exists in code; the rule is configured with whichever command
    /// it stands for, and isolated rules compose since each claims only its own range.
    /// </summary>
    [Serializable]
    [TypeGroup("LaTeX", 2)]
    [TypeDescription("Matches a LaTeX text command such as \\textbf{...} for the paired modifier.")]
    public sealed class LatexCommandRule : ParseRule, IStateOwnershipContainer, IStateMemberReplay, IStateAccessSource, IPropertySource, IStateCopyable
    {
        public override int Priority { get { return 25; } }

        public override bool CanWrap { get { return !string.IsNullOrEmpty(command); } }

        public override string SourceToken { get { return command; } }

        public override string Identity
        {
            get { return CachedIdentity("latex:", command, ref identityKey, ref identityValue); }
        }

        public override string MarkupTriggers { get { return "\\"; } }

        public override string TypingTriggers { get { return "\\{}"; } }

        /// <summary>Command name without the backslash, such as <c>textbf</c>.</summary>
        [SerializeField, StateProperty("NotifyChanged"), Tooltip("Command name without the backslash, such as textbf.")]
        private string command = "textbf";

        /// <summary>
        /// Whether the first brace group is the modifier's parameter, as in
        /// <c>\textcolor{red}{text}</c>.
        /// </summary>
        [SerializeField, StateProperty("NotifyChanged"), Tooltip("Whether the first brace group is the modifier's parameter, as in \\textcolor{red}{text}.")]
        private bool takesParameter;
        private string identityKey;
        private string identityValue;

        public LatexCommandRule()
        {
        }

        public LatexCommandRule(string command, bool takesParameter = false)
        {
            this.command = command;
            this.takesParameter = takesParameter;
        }

        public override string ToString()
        {
            if (!string.IsNullOrEmpty(command))
            {
                return "LaTeX command [\\" + command + "]";
            }
            return "LaTeX command";
        }

        /// <summary>A text command begins at the configured backslash.</summary>
        public override int TryMatch(ReadOnlySpan<char> text, int index, PooledList<ParsedRange> results)
        {
            int afterCommand;
            if (string.IsNullOrEmpty(command) || !LatexSyntax.IsCommand(text, index, command, out afterCommand))
            {
                return index;
            }

            string parameter = null;
            if (takesParameter)
            {
                bool html = false;
                int optionStart;
                int optionEnd;
                int afterOption;
                if (LatexSyntax.TryReadOptional(text, afterCommand, out optionStart, out optionEnd, out afterOption))
                {
                    html = text.Slice(optionStart, optionEnd - optionStart).Trim().SequenceEqual("HTML");
                    afterCommand = afterOption;
                }

                int valueStart;
                int valueEnd;
                int afterValue;
                if (!LatexSyntax.TryReadGroup(text, afterCommand, out valueStart, out valueEnd, out afterValue))
                {
                    return index;
                }
                string value = text.Slice(valueStart, valueEnd - valueStart).Trim().ToString();
                parameter = html ? "#" + value : value;
                afterCommand = afterValue;
            }

            int contentStart;
            int contentEnd;
            int afterGroup;
            if (!LatexSyntax.TryReadGroup(text, afterCommand, out contentStart, out contentEnd, out afterGroup))
            {
                return index;
            }
            results.Add(new ParsedRange(index, contentStart, contentEnd, afterGroup, parameter));
            return contentStart;
        }

        public override string Apply(ReadOnlySpan<char> content, string parameter)
        {
            if (!takesParameter)
            {
                return "\\" + command + "{" + content.ToString() + "}";
            }
            return "\\" + command + "{" + (parameter ?? string.Empty) + "}{" + content.ToString() + "}";
        }

        public static class Members
        {
            public static readonly StateMember Command = StateMember.Create<LatexCommandRule>(1);
            public static readonly StateMember TakesParameter = StateMember.Create<LatexCommandRule>(2);
        }

        public static class StateAccess
        {
            public static readonly StateAccessor<LatexCommandRule, string> Command =
                new StateAccessor<LatexCommandRule, string>(
                    LatexCommandRule.Members.Command,
                    "command",
                    owner => owner.command,
                    (owner, value) => owner.__LS_Set_command(value),
                    owner => owner.NotifyChanged(),
                    PropertyValueAdapters.Get<string>());

            public static readonly StateAccessor<LatexCommandRule, bool> TakesParameter =
                new StateAccessor<LatexCommandRule, bool>(
                    LatexCommandRule.Members.TakesParameter,
                    "takesParameter",
                    owner => owner.takesParameter,
                    (owner, value) => owner.__LS_Set_takesParameter(value),
                    owner => owner.NotifyChanged(),
                    PropertyValueAdapters.Get<bool>());

            public static readonly StateAccessor[] All =
            {
                Command,
                TakesParameter,
            };

            public static readonly StateAccessor[] Marked = StateAccessors.None;
        }

        /// <summary>Generated descriptors for this rule's public configuration API.</summary>
        public static class PropertyAccess
        {
            public static readonly PropertyReader<LatexCommandRule, int> Priority =
                new PropertyReader<LatexCommandRule, int>(nameof(Priority), owner => owner.Priority);
            public static readonly PropertyReader<LatexCommandRule, bool> CanWrap =
                new PropertyReader<LatexCommandRule, bool>(nameof(CanWrap), owner => owner.CanWrap);
            public static readonly PropertyReader<LatexCommandRule, string> SourceToken =
                new PropertyReader<LatexCommandRule, string>(nameof(SourceToken), owner => owner.SourceToken);
            public static readonly PropertyReader<LatexCommandRule, string> Identity =
                new PropertyReader<LatexCommandRule, string>(nameof(Identity), owner => owner.Identity);
            public static readonly PropertyReader<LatexCommandRule, string> MarkupTriggers =
                new PropertyReader<LatexCommandRule, string>(nameof(MarkupTriggers), owner => owner.MarkupTriggers);
            public static readonly PropertyReader<LatexCommandRule, string> TypingTriggers =
                new PropertyReader<LatexCommandRule, string>(nameof(TypingTriggers), owner => owner.TypingTriggers);
            public static readonly PropertyReader<LatexCommandRule, char> EscapePrefix =
                new PropertyReader<LatexCommandRule, char>(nameof(EscapePrefix), owner => owner.EscapePrefix);
            public static readonly PropertyReader<LatexCommandRule, bool> ProvidesLiteralEscape =
                new PropertyReader<LatexCommandRule, bool>(nameof(ProvidesLiteralEscape), owner => owner.ProvidesLiteralEscape);
            public static readonly PropertyReader<LatexCommandRule, bool> IsStandalone =
                new PropertyReader<LatexCommandRule, bool>(nameof(IsStandalone), owner => owner.IsStandalone);
            public static readonly PropertyReader<LatexCommandRule, string> ScanTriggers =
                new PropertyReader<LatexCommandRule, string>(nameof(ScanTriggers), owner => owner.ScanTriggers);
            public static readonly PropertyReader<LatexCommandRule, RangeSourceId> RuntimeId =
                new PropertyReader<LatexCommandRule, RangeSourceId>(nameof(RuntimeId), owner => owner.RuntimeId);
            public static readonly PropertyReader<LatexCommandRule, TextSnapshot> Snapshot =
                new PropertyReader<LatexCommandRule, TextSnapshot>(nameof(Snapshot), owner => owner.Snapshot);
            public static readonly IPropertyReader[] __LS_Table =
            {
                StateAccess.Command,
                StateAccess.TakesParameter,
                Priority,
                CanWrap,
                SourceToken,
                Identity,
                MarkupTriggers,
                TypingTriggers,
                EscapePrefix,
                ProvidesLiteralEscape,
                IsStandalone,
                ScanTriggers,
                RuntimeId,
                Snapshot,
            };
        }

        /// <summary>Copies serialized state without invoking runtime setters.</summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public struct __LS_ValueSnapshot
        {
            internal LatexCommandRule value;
            internal string state_command;
            internal bool state_takesParameter;
            /// <summary>Compares with the exact current state.</summary>
            public bool StateEquals(LatexCommandRule current)
            {
                if (current == null)
                {
                    return value == null;
                }
                if (value == null)
                {
                    return false;
                }
                if (!ReferenceEquals(value, current))
                {
                    return false;
                }
                if (!string.Equals(state_command, current.command, StringComparison.Ordinal))
                {
                    return false;
                }
                if (!ValueEquality<bool>.Same(state_takesParameter, current.takesParameter))
                {
                    return false;
                }
                return true;
            }
            /// <summary>Compares with an exact current snapshot state.</summary>
            public bool StateEquals(in LatexCommandRule.__LS_ValueSnapshot current)
            {
                if ((value == null) != (current.value == null))
                {
                    return false;
                }
                if (value == null)
                {
                    return true;
                }
                if (!ReferenceEquals(value, current.value))
                {
                    return false;
                }
                if (!string.Equals(state_command, current.state_command, StringComparison.Ordinal))
                {
                    return false;
                }
                if (!ValueEquality<bool>.Same(state_takesParameter, current.state_takesParameter))
                {
                    return false;
                }
                return true;
            }
            /// <summary>Writes the serialized state back to its owner.</summary>
            public LatexCommandRule Restore()
            {
                if (value == null)
                {
                    return null;
                }
                value.__LS_RestoreValueSnapshot(this);
                value.__LS_BindStateCollectionsCore();
                return value;
            }
            /// <summary>Copies a snapshot into reusable storage.</summary>
            public void CopyFrom(in LatexCommandRule.__LS_ValueSnapshot source)
            {
                if (source.value == null)
                {
                    this = default(LatexCommandRule.__LS_ValueSnapshot);
                }
                else
                {
                    value = source.value;
                    state_command = source.state_command;
                    state_takesParameter = source.state_takesParameter;
                }
            }
        }

        /// <summary>Snapshot strategy for collection elements and owner properties.</summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public readonly struct __LS_ValueSnapshotStrategy : IStateCollectionElementSnapshot<LatexCommandRule, LatexCommandRule.__LS_ValueSnapshot>
        {
            public void Capture(LatexCommandRule value, ref LatexCommandRule.__LS_ValueSnapshot snapshot)
            {
                if (value == null)
                {
                    snapshot = default(LatexCommandRule.__LS_ValueSnapshot);
                }
                else
                {
                    value.__LS_CaptureValueSnapshot(ref snapshot);
                }
            }
            public void CopySnapshot(in LatexCommandRule.__LS_ValueSnapshot source, ref LatexCommandRule.__LS_ValueSnapshot destination)
            {
                destination.CopyFrom(source);
            }
            public bool StateEquals(LatexCommandRule value, in LatexCommandRule.__LS_ValueSnapshot snapshot)
            {
                LatexCommandRule.__LS_ValueSnapshot snapshotCopy = snapshot;
                return snapshotCopy.StateEquals(value);
            }
            public bool SnapshotEquals(in LatexCommandRule.__LS_ValueSnapshot previous, in LatexCommandRule.__LS_ValueSnapshot current)
            {
                LatexCommandRule.__LS_ValueSnapshot snapshotCopy = previous;
                return snapshotCopy.StateEquals(current);
            }
            public bool SnapshotValuesEqual(in LatexCommandRule.__LS_ValueSnapshot previous, in LatexCommandRule.__LS_ValueSnapshot current)
            {
                return __LS_ValueEquals(previous.value, current.value);
            }
            public LatexCommandRule Restore(in LatexCommandRule.__LS_ValueSnapshot snapshot)
            {
                LatexCommandRule.__LS_ValueSnapshot snapshotCopy = snapshot;
                return snapshotCopy.Restore();
            }
            public LatexCommandRule SnapshotValue(in LatexCommandRule.__LS_ValueSnapshot snapshot)
            {
                return snapshot.value;
            }
            public bool ValuesEqual(LatexCommandRule previous, LatexCommandRule current)
            {
                return __LS_ValueEquals(previous, current);
            }
        }

        StateAccessor[] IStateAccessSource.StateAccessors => StateAccess.All;
        StateAccessor[] IStateAccessSource.MarkedStateAccessors => StateAccess.Marked;
        IPropertyReader[] IPropertySource.PropertyAccessors => global::BelraLix.LatexCommandRule.PropertyAccess.__LS_Table;

        internal void __LS_CaptureValueSnapshot(ref LatexCommandRule.__LS_ValueSnapshot snapshot)
        {
            snapshot.value = this;
            snapshot.state_command = command;
            snapshot.state_takesParameter = takesParameter;
        }

        internal void __LS_RestoreValueSnapshot(in LatexCommandRule.__LS_ValueSnapshot snapshot)
        {
            command = snapshot.state_command;
            takesParameter = snapshot.state_takesParameter;
        }

        internal static bool __LS_ValueEquals(LatexCommandRule previous, LatexCommandRule current)
        {
            return ReferenceEquals(previous, current);
        }

        /// <summary>Generated property: Command.</summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("BelraLix.StateCodeGen", "1.0")]
        public string Command { get { return command; } set { __LS_Set_command(value); } }
        /// <summary>Generated mutation pipeline for Command.</summary>
        private void __LS_Set_command(string candidate)
        {
            if (string.Equals(command, candidate, StringComparison.Ordinal))
            {
                command = candidate;
                return;
            }
            string previous = command;
            command = candidate;
            try
            {
                NotifyChanged();
            }
            catch (Exception operationFailure)
            {
                _ = this.command;
                command = previous;
                try
                {
                    NotifyChanged();
                }
                catch (Exception rollbackFailure)
                {
                    throw new AggregateException("State transition failed and its rollback also failed.", operationFailure, rollbackFailure);
                }
                throw;
            }
        }
        /// <summary>Generated property: TakesParameter.</summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("BelraLix.StateCodeGen", "1.0")]
        public bool TakesParameter { get { return takesParameter; } set { __LS_Set_takesParameter(value); } }
        /// <summary>Generated mutation pipeline for TakesParameter.</summary>
        private void __LS_Set_takesParameter(bool candidate)
        {
            if (ValueEquality<bool>.Same(takesParameter, candidate))
            {
                takesParameter = candidate;
                return;
            }
            bool previous = takesParameter;
            takesParameter = candidate;
            try
            {
                NotifyChanged();
            }
            catch (Exception operationFailure)
            {
                _ = this.takesParameter;
                takesParameter = previous;
                try
                {
                    NotifyChanged();
                }
                catch (Exception rollbackFailure)
                {
                    throw new AggregateException("State transition failed and its rollback also failed.", operationFailure, rollbackFailure);
                }
                throw;
            }
        }
        private void __LS_InitializeOwnedStateCore()
        {
            StateOwnership.Initialize(this);
        }
        private void __LS_VisitOwnedStateCore(IStateOwnershipVisitor visitor)
        {
        }
        private void __LS_BindStateCollectionsCore()
        {
        }
        private void __LS_ValidateDeserializedStateCore()
        {
        }
        private bool __LS_ReplayStateMemberCore(IStateMemberReplay source, StateMember member)
        {
            LatexCommandRule typedSource = source as LatexCommandRule;
            if (typedSource != null)
            {
                if (member == LatexCommandRule.Members.Command)
                {
                    __LS_Set_command(typedSource.command);
                    return true;
                }
                if (member == LatexCommandRule.Members.TakesParameter)
                {
                    __LS_Set_takesParameter(typedSource.takesParameter);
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
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (!member.IsValid) throw new ArgumentException("A generated member token is required.", nameof(member));
            return __LS_ReplayStateMemberCore(source, member);
        }
        [System.CodeDom.Compiler.GeneratedCodeAttribute("BelraLix.StateCodeGen", "1.0")]
        private void CaptureStateAfterDeserialize()
        {
            __LS_ValidateDeserializedStateCore();
            __LS_InitializeOwnedStateCore();
            __LS_BindStateCollectionsCore();
        }

        object IStateCopyable.CreateStateCopy(StateCopyContext context)
        {
            if (context == null) throw new ArgumentNullException(nameof(context));
            LatexCommandRule copy = __LS_CreateStateCopyCore();
            if (copy != null && copy.GetType() == GetType())
            {
                context.Register(this, copy);
                copy.__LS_CopyStateCore(this, context);
            }
            else
            {
                copy = (LatexCommandRule)StateCopy.CopyByReflection(this, context);
            }
            copy.__LS_FinishStateCopyCore();
            return copy;
        }

        void IStateCopyable.CopyStateFrom(object source, StateCopyContext context)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (context == null) throw new ArgumentNullException(nameof(context));
            if (source.GetType() != GetType())
            {
                throw new ArgumentException("A state replay requires a source of the same runtime type.", nameof(source));
            }
            __LS_ReplayStateCore(source, context);
        }

        private LatexCommandRule __LS_CreateStateCopyCore()
        {
            return new LatexCommandRule();
        }

        private void __LS_CopyStateCore(object source, StateCopyContext context)
        {
            LatexCommandRule typedSource = (LatexCommandRule)source;
            command = typedSource.command;
            takesParameter = typedSource.takesParameter;
        }

        private void __LS_ReplayStateCore(object source, StateCopyContext context)
        {
            LatexCommandRule typedSource = (LatexCommandRule)source;
            __LS_Set_command(typedSource.command);
            __LS_Set_takesParameter(typedSource.takesParameter);
        }

        private void __LS_FinishStateCopyCore()
        {
            __LS_InitializeOwnedStateCore();
            __LS_BindStateCollectionsCore();
        }
    }
}

using System;
using BelraLix;
using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// Selects a markup rule by the identity it parses under - the rule's
    /// declared <see cref="ParseRule.Identity"/> (e.g. "tag:b",
    /// "marker:**")
    /// <para>
    /// A rule declaring no identity is unselectable via this selector
    /// </para>
    /// </summary>
    [Serializable]
    [TypeDescription("Markup of a given rule (by Identity)")]
    public sealed class ByRule : IMarkupSelector, IStateOwnershipContainer, IStateMemberReplay, IStateAccessSource, IPropertySource, IStateCopyable
    {
        [Tooltip(
            "Identity of the parse rule whose markup is targeted, such as " +
            "tag:b or marker:**. Case-insensitive.")]
        [SerializeField]
    [StateProperty(nameof(NotifyChanged))]
    private string identity;

    /// <summary>Raised when the filter's rule identity changes.</summary>
public event Action Changed;

    /// <inheritdoc/>
public int Specificity => 2;

    /// <inheritdoc/>
public bool Matches(ParseRule r, BaseModifier m)
{
    return r != null
        && !string.IsNullOrEmpty(identity)
        && r.Identity.EqualsIgnoreCase(identity);
}

    private void NotifyChanged()
{
    Changed?.Invoke();
}

public static class Members
{
public static readonly StateMember Identity = StateMember.Create<ByRule>(1);
}

public static class StateAccess
{
public static readonly StateAccessor<ByRule, string> Identity =
    new StateAccessor<ByRule, string>(Members.Identity, "identity", __lsOwner => __lsOwner.identity, (__lsOwner, __lsValue) => __lsOwner.__LS_Set_identity(__lsValue), __lsOwner => __lsOwner.NotifyChanged(), PropertyValueAdapters.Get<string>());
private static readonly StateAccessor[] __lsOwnAccess = new StateAccessor[]
{
Identity 
    };
public static readonly StateAccessor[] All = __lsOwnAccess;
private static readonly StateAccessor[] __lsOwnMarked = StateAccessors.None;
public static readonly StateAccessor[] Marked = __lsOwnMarked;
}

StateAccessor[] IStateAccessSource.StateAccessors => StateAccess.All;

StateAccessor[] IStateAccessSource.MarkedStateAccessors => StateAccess.Marked;

        public static class PropertyAccess
        {
            public static readonly PropertyReader<ByRule, int> Specificity = new PropertyReader<ByRule, int>("Specificity", owner => owner.Specificity);
            private static readonly IPropertyReader[] __lsOwnProperties = new IPropertyReader[]
            {
                StateAccess.Identity,
Specificity 
            };
            public static readonly IPropertyReader[] __LS_Table = __lsOwnProperties;
        }
        IPropertyReader[] IPropertySource.PropertyAccessors => PropertyAccess.__LS_Table;

        [System.CodeDom.Compiler.GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public string Identity
        {
            get => identity;
            set => __LS_Set_identity(value);
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public struct __LS_ValueSnapshot
        {
            internal ByRule value;
            internal string state_identity;
            public bool StateEquals(ByRule current)
            {
                if (current == null) return value == null;
                if (value == null) return false;
                if (!ReferenceEquals(value, current)) return false;
                if (!string.Equals(state_identity, current.identity, StringComparison.Ordinal)) return false;
                return true;
            }
            public bool StateEquals(in __LS_ValueSnapshot current)
            {
                if ((value == null) != (current.value == null)) return false;
                if (value == null) return true;
                if (!ReferenceEquals(value, current.value)) return false;
                if (!string.Equals(state_identity, current.state_identity, StringComparison.Ordinal)) return false;
                return true;
            }
            public ByRule Restore()
            {
                if (value == null) return null;
                value.__LS_RestoreValueSnapshot(in this);
                value.__LS_BindStateCollectionsCore();
                return value;
            }
            public void CopyFrom(in __LS_ValueSnapshot source)
            {
                if (source.value == null) { this = default; return; }
                value = source.value;
                state_identity = source.state_identity;
            }
        }
        internal void __LS_CaptureValueSnapshot(ref __LS_ValueSnapshot snapshot)
        {
            snapshot.value = this;
            snapshot.state_identity = identity;
        }
        internal void __LS_RestoreValueSnapshot(in __LS_ValueSnapshot snapshot)
        {
            identity = snapshot.state_identity;
        }
        internal static bool __LS_ValueEquals(ByRule previous, ByRule current)
        {
            return ReferenceEquals(previous, current);
        }
        private void __LS_Set_identity(string candidate)
{
if (string.Equals(identity, candidate, StringComparison.Ordinal))
{ identity = candidate; return; }
var __lsPrevious = identity;
identity = candidate;
try { NotifyChanged(); } catch (Exception __lsFirst) { _ = identity; identity = __lsPrevious; try { NotifyChanged(); } catch (Exception __lsSecond) { throw new AggregateException("State transition failed and its rollback also failed.", __lsFirst, __lsSecond); } throw; }
}
[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public readonly struct __LS_ValueSnapshotStrategy : IStateCollectionElementSnapshot<ByRule, __LS_ValueSnapshot>
        {
            public void Capture(ByRule value, ref __LS_ValueSnapshot snapshot)
            {
                if (value == null) { snapshot = default; return; }
                value.__LS_CaptureValueSnapshot(ref snapshot);
            }

            public void CopySnapshot(in __LS_ValueSnapshot source, ref __LS_ValueSnapshot destination)
                => destination.CopyFrom(in source);

            public bool StateEquals(ByRule value, in __LS_ValueSnapshot snapshot)
                => snapshot.StateEquals(value);

            public bool SnapshotEquals(in __LS_ValueSnapshot previous, in __LS_ValueSnapshot current)
                => previous.StateEquals(in current);

            public bool SnapshotValuesEqual(in __LS_ValueSnapshot previous, in __LS_ValueSnapshot current)
                => __LS_ValueEquals(previous.value, current.value);

            public ByRule Restore(in __LS_ValueSnapshot snapshot)
                => snapshot.Restore();

            public ByRule SnapshotValue(in __LS_ValueSnapshot snapshot)
                => snapshot.value;

            public bool ValuesEqual(ByRule previous, ByRule current)
                => __LS_ValueEquals(previous, current);
        }

        void IStateOwnershipContainer.VisitOwnedState(IStateOwnershipVisitor visitor) => __LS_VisitOwnedStateCore(visitor);

        bool IStateMemberReplay.ReplayStateMember(IStateMemberReplay source, StateMember member)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (!member.IsValid) throw new ArgumentException("A generated member token is required.", nameof(member));
            return __LS_ReplayStateMemberCore(source, member);
        }

        [System.CodeDom.Compiler.GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        private void CaptureStateAfterDeserialize()
        {
            __LS_ValidateDeserializedStateCore();
            __LS_InitializeOwnedStateCore();
            __LS_BindStateCollectionsCore();
        }

        object IStateCopyable.CreateStateCopy(StateCopyContext context)
        {
            if (context == null) throw new ArgumentNullException(nameof(context));
            var clone = __LS_CreateStateCopyCore();
            if (clone != null && clone.GetType() == GetType()) { context.Register(this, clone); clone.__LS_CopyStateCore(this, context); }
            else clone = (ByRule)StateCopy.CopyByReflection(this, context);
            clone.__LS_FinishStateCopyCore();
            return clone;
        }

        void IStateCopyable.CopyStateFrom(object source, StateCopyContext context)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (context == null) throw new ArgumentNullException(nameof(context));
            if (source.GetType() != GetType()) throw new ArgumentException("A state replay requires a source of the same runtime type.", nameof(source));
            __LS_ReplayStateCore(source, context);
        }

        private ByRule __LS_CreateStateCopyCore() { return new ByRule(); }

        private void __LS_CopyStateCore(object source, StateCopyContext context)
        {
            var __lsSource = (ByRule)source;
            identity = __lsSource.identity;
        }

        private void __LS_ReplayStateCore(object source, StateCopyContext context)
        {
            var __lsSource = (ByRule)source;
            __LS_Set_identity(__lsSource.identity);
        }

        private void __LS_FinishStateCopyCore()
        {
            __LS_InitializeOwnedStateCore();
            __LS_BindStateCollectionsCore();
        }

        private void __LS_InitializeOwnedStateCore() { StateOwnership.Initialize(this); }

        private void __LS_VisitOwnedStateCore(IStateOwnershipVisitor visitor) { }

        private void __LS_BindStateCollectionsCore() { }

        private void __LS_ValidateDeserializedStateCore() { }

        private bool __LS_ReplayStateMemberCore(IStateMemberReplay source, StateMember member)
        {
            return source is ByRule concrete && member == Members.Identity && ((System.Func<bool>)(() => { __LS_Set_identity(concrete.identity); return true; }))();
        }
    }
}

using System;
using System.ComponentModel;
using UnityEngine;
using UnityEngine.Localization;
namespace BelraLix
{
    /// <summary>Entry of a Unity Localization string table</summary>
    [Serializable, TypeDescription("Entry of a Unity Localization string table")]
    public sealed class LocalizedCommandTitle : ICommandTitle, IStateOwnershipContainer, IStateMemberReplay, IStateAccessSource, IPropertySource, IStateCopyable
    {
        /// <summary>String table entry holding the title in every language.</summary>
        [SerializeField, StateProperty("ApplyEntryChange", Validator = "ValidateEntry"), Tooltip("String table entry holding the title in every language.")] LocalizedString entry = new LocalizedString();

        [NonSerialized] System.Action changed;
        [NonSerialized] LocalizedString observed;
        [NonSerialized] string loaded;

        public event System.Action Changed { add { if (changed == null) Observe(entry); changed += value; } remove { changed -= value; if (changed == null) Observe(null); } }
        public string Text => observed != null ? loaded : (entry.IsEmpty ? null : entry.GetLocalizedString());

        /// <summary>Runs after any transition of the observed string table entry.</summary>
        void ApplyEntryChange() {
            if (changed == null) return;
            Observe(entry);
            changed();
        }

        void ValidateEntry(LocalizedString candidate) { if (candidate == null) throw new System.ArgumentNullException(nameof(candidate)); }

        void Observe(LocalizedString target) {
            if (observed == target) return;
            if (observed != null) observed.StringChanged -= OnStringChanged;
            observed = target;
            loaded = null;
            if (target != null) target.StringChanged += OnStringChanged;
        }

        void OnStringChanged(string value) { loaded = value; changed?.Invoke(); }

        public static class StateAccess
        {
            public static readonly StateAccessor<LocalizedCommandTitle, LocalizedString> Entry = new StateAccessor<LocalizedCommandTitle, LocalizedString>(Members.Entry, nameof(entry), owner => owner.entry, (owner, value) => owner.__LS_Set_entry(value), owner => owner.ApplyEntryChange(), GeneratedPropertyValues.__Value_UnityEngine_002eLocalization_002eLocalizedString.Adapter);
            static readonly StateAccessor[] LS_Access = new StateAccessor[] { Entry };
            public static readonly StateAccessor[] All = LS_Access;
            static readonly StateAccessor[] LS_Own_Marked = StateAccessors.None;
            public static readonly StateAccessor[] Marked = LS_Own_Marked;
        }
        StateAccessor[] IStateAccessSource.StateAccessors => StateAccess.All;
        StateAccessor[] IStateAccessSource.MarkedStateAccessors => StateAccess.Marked;
        public static class Members { public static readonly StateMember Entry = StateMember.Create<LocalizedCommandTitle>(1); }
        public static class PropertyAccess
        {
            public static readonly PropertyReader<LocalizedCommandTitle, string> Text = new PropertyReader<LocalizedCommandTitle, string>("Text", owner => owner.Text);
            static readonly IPropertyReader[] LS_ReadOnlyProperties = new IPropertyReader[]
            {
                StateAccess.Entry,
                Text,
            };
            public static readonly IPropertyReader[] __LS_Table = LS_ReadOnlyProperties;
        }
        IPropertyReader[] IPropertySource.PropertyAccessors => PropertyAccess.__LS_Table;

        [EditorBrowsable(EditorBrowsableState.Never)]
        public struct __LS_ValueSnapshot
        {
            internal LocalizedCommandTitle value;            internal LocalizedString state_entry;

            public bool StateEquals(LocalizedCommandTitle current)
            {
                if (current is null) return value is null;
                if (value is null) return false;
                if (!ReferenceEquals(value, current)) return false;
                if (!ReferenceEquals(state_entry, current.entry)) return false;
                return true;
            }

            public bool StateEquals(in __LS_ValueSnapshot current)
            {
                if (value is null != current.value is null)
                    return false;
                if (value is null)
                    return true;
                if (!ReferenceEquals(value, current.value))
                    return false;
                if (!ReferenceEquals(state_entry, current.state_entry))
                    return false;
                return true;
            }

            public LocalizedCommandTitle Restore()
            {
                if (value is null) return null;
                value.__LS_RestoreValueSnapshot(in this);
                value.__LS_BindStateCollectionsCore();
                return value;
            }

            public void CopyFrom(in __LS_ValueSnapshot source)
            {
                if (source.value is null)
                    this = default;
                else
                {
                    value = source.value;
                    state_entry = source.state_entry;
                }
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public readonly struct __LS_ValueSnapshotStrategy : IStateCollectionElementSnapshot<LocalizedCommandTitle, __LS_ValueSnapshot>
        {
            public void Capture(LocalizedCommandTitle value, ref __LS_ValueSnapshot snapshot)
            {
                if (value is null) { snapshot = default; return; }
                value.__LS_CaptureValueSnapshot(ref snapshot);
            }

            public void CopySnapshot(in __LS_ValueSnapshot source, ref __LS_ValueSnapshot destination) => destination.CopyFrom(in source);

            void IStateCollectionElementSnapshot<LocalizedCommandTitle, __LS_ValueSnapshot>.CopySnapshot(in __LS_ValueSnapshot source, ref __LS_ValueSnapshot destination) => CopySnapshot(in source, ref destination);

            public bool StateEquals(LocalizedCommandTitle value, in __LS_ValueSnapshot snapshot)
            {
                __LS_ValueSnapshot value_snapshot = snapshot;
                return value_snapshot.StateEquals(value);
            }

            bool IStateCollectionElementSnapshot<LocalizedCommandTitle, __LS_ValueSnapshot>.StateEquals(LocalizedCommandTitle value, in __LS_ValueSnapshot snapshot) => StateEquals(value, in snapshot);

            public bool SnapshotEquals(in __LS_ValueSnapshot previous, in __LS_ValueSnapshot current)
            {
                __LS_ValueSnapshot previous_snapshot = previous;
                return previous_snapshot.StateEquals(in current);
            }

            bool IStateCollectionElementSnapshot<LocalizedCommandTitle, __LS_ValueSnapshot>.SnapshotEquals(in __LS_ValueSnapshot previous, in __LS_ValueSnapshot current) => SnapshotEquals(in previous, in current);

            public bool SnapshotValuesEqual(in __LS_ValueSnapshot previous, in __LS_ValueSnapshot current) => LocalizedCommandTitle.__LS_ValueEquals(previous.value, current.value);

            bool IStateCollectionElementSnapshot<LocalizedCommandTitle, __LS_ValueSnapshot>.SnapshotValuesEqual(in __LS_ValueSnapshot previous, in __LS_ValueSnapshot current) => SnapshotValuesEqual(in previous, in current);

            public LocalizedCommandTitle Restore(in __LS_ValueSnapshot snapshot)
            {
                __LS_ValueSnapshot value = snapshot;
                return value.Restore();
            }

            LocalizedCommandTitle IStateCollectionElementSnapshot<LocalizedCommandTitle, __LS_ValueSnapshot>.Restore(in __LS_ValueSnapshot snapshot) => Restore(in snapshot);

            public LocalizedCommandTitle SnapshotValue(in __LS_ValueSnapshot snapshot) => snapshot.value;

            LocalizedCommandTitle IStateCollectionElementSnapshot<LocalizedCommandTitle, __LS_ValueSnapshot>.SnapshotValue(in __LS_ValueSnapshot snapshot) => SnapshotValue(in snapshot);

            public bool ValuesEqual(LocalizedCommandTitle previous, LocalizedCommandTitle current) => LocalizedCommandTitle.__LS_ValueEquals(previous, current);
        }

        internal void __LS_CaptureValueSnapshot(ref __LS_ValueSnapshot snapshot)
        {
            snapshot.value = this;
            snapshot.state_entry = entry;
        }

        internal void __LS_RestoreValueSnapshot(in __LS_ValueSnapshot snapshot)
        {
            entry = snapshot.state_entry;
        }

        internal static bool __LS_ValueEquals(LocalizedCommandTitle previous, LocalizedCommandTitle current) => ReferenceEquals(previous, current);

        /// <summary>String table entry holding the title in every language.</summary>
        [System.CodeDom.Compiler.GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public LocalizedString Entry { get => entry; set => __LS_Set_entry(value); }
        private void __LS_Set_entry(LocalizedString candidate) { if (ReferenceEquals(entry, candidate)) { entry = candidate; return; } ValidateEntry(candidate); LocalizedString previous = entry; entry = candidate; try { ApplyEntryChange(); } catch (Exception first) { entry = previous; try { ApplyEntryChange(); } catch (Exception rollback) { throw new AggregateException("State transition failed and its rollback also failed.", first, rollback); } throw; } }
        private void __LS_InitializeOwnedStateCore() { StateOwnership.Initialize(this); }
        private void __LS_VisitOwnedStateCore(IStateOwnershipVisitor visitor) { }
        private void __LS_BindStateCollectionsCore() { }
        private void __LS_ValidateDeserializedStateCore() { ValidateEntry(entry); }
        private bool __LS_ReplayStateMemberCore(IStateMemberReplay source, StateMember member) => false;
        void IStateOwnershipContainer.VisitOwnedState(IStateOwnershipVisitor visitor) => __LS_VisitOwnedStateCore(visitor);
        bool IStateMemberReplay.ReplayStateMember(IStateMemberReplay source, StateMember member) {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (!member.IsValid) throw new ArgumentException("A generated member token is required.", nameof(member));
            return __LS_ReplayStateMemberCore(source, member);
        }
        [System.CodeDom.Compiler.GeneratedCode("BelraLix.StateCodeGen", "1.0")] void CaptureStateAfterDeserialize() { __LS_ValidateDeserializedStateCore(); __LS_InitializeOwnedStateCore(); __LS_BindStateCollectionsCore(); }

        object IStateCopyable.CreateStateCopy(StateCopyContext context)
        {
            if (context == null) throw new ArgumentNullException(nameof(context));
            LocalizedCommandTitle copy = __LS_CreateStateCopyCore();
            if (copy != null && copy.GetType() == GetType()) { context.Register(this, copy); copy.__LS_CopyStateCore(this, context); }
            else copy = (LocalizedCommandTitle)StateCopy.CopyByReflection(this, context);
            copy.__LS_FinishStateCopyCore();
            return copy;
        }

        void IStateCopyable.CopyStateFrom(object source, StateCopyContext context)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (context == null) throw new ArgumentNullException(nameof(context));
            if (source.GetType() != GetType()) throw new ArgumentException("A state replay requires a source of the same runtime type.", nameof(source));
            __LS_ReplayStateCore(source, context);
        }

        private LocalizedCommandTitle __LS_CreateStateCopyCore() => new LocalizedCommandTitle();
        private void __LS_CopyStateCore(object source, StateCopyContext context) { LocalizedCommandTitle source_value = (LocalizedCommandTitle)source; entry = context.Copy(source_value.entry); }
        private void __LS_ReplayStateCore(object source, StateCopyContext context) { LocalizedCommandTitle source_value = (LocalizedCommandTitle)source; if (!context.TryReplay(entry, source_value.entry)) __LS_Set_entry(context.Copy(source_value.entry)); }
        private void __LS_FinishStateCopyCore() { __LS_InitializeOwnedStateCore(); __LS_BindStateCollectionsCore(); }
    }
    /// <summary>System magnifier drawn by the platform (Android magnifier, iOS text loupe)</summary>
    [Serializable, TypeDescription("System magnifier drawn by the platform (Android magnifier, iOS text loupe)")]
    public sealed class NativeMagnifier : SelectableEntity, IMagnifier, ISelectableEntity
    {
        [NonSerialized] bool visible;

        public void Show(Vector2 position) {
            if (!visible) {
                if (!NativeSelectionUI.MagnifierSupported) return;
                visible = true;
            }
            Track(position);
        }
        public void Hide() { visible = false; NativeSelectionUI.HideMagnifier(this); }
        public void UpdatePosition(Vector2 position) { if (visible) Track(position); }

        protected override void OnDetach() => Hide();

        void Track(Vector2 position) => NativeSelectionUI.ShowMagnifier(this, position, CaretRect(position));

        Rect CaretRect(Vector2 position) {
            UniTextBase text = RequireOwner();
            if (!text.TryGetLineScreenRect(position, out Rect line) || line.height <= 0f)
                return default;
            return new Rect(Mathf.Clamp(position.x, line.xMin, line.xMax), line.yMin, 0f, line.height);
        }
    }
}

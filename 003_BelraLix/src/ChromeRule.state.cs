using System;
using System.ComponentModel;
using UnityEngine;

namespace BelraLix
{
    public sealed partial class ChromeRule
    {
        public static class Members
        {
            public static readonly StateMember Selector = StateMember.Create<ChromeRule>(1);
            public static readonly StateMember Color = StateMember.Create<ChromeRule>(2);
        }

        public static class StateAccess
        {
            public static readonly StateAccessor<ChromeRule, Color> Color = new StateAccessor<ChromeRule, Color>(Members.Color, "color", static __lsOwner => __lsOwner.color, static (__lsOwner, __lsValue) => __lsOwner.__LS_Set_color(__lsValue), static __lsOwner => __lsOwner.NotifyChanged(), PropertyValueAdapters.Get<Color>());
            private static readonly StateAccessor[] __lsOwnAccess = new StateAccessor[] { Color };
            public static readonly StateAccessor[] All = __lsOwnAccess;
            private static readonly StateAccessor[] __lsOwnMarked = StateAccessors.None;
            public static readonly StateAccessor[] Marked = __lsOwnMarked;
        }

        StateAccessor[] IStateAccessSource.StateAccessors => StateAccess.All;
        StateAccessor[] IStateAccessSource.MarkedStateAccessors => StateAccess.Marked;

        public static class PropertyAccess
        {
            public static readonly PropertyReader<ChromeRule, int> Specificity = new PropertyReader<ChromeRule, int>("Specificity", owner => owner.Specificity);
            private static readonly IPropertyReader[] __lsOwnProperties = new IPropertyReader[] { StateAccess.Color, Specificity };
            public static readonly IPropertyReader[] __LS_Table = __lsOwnProperties;
        }

        IPropertyReader[] IPropertySource.PropertyAccessors => PropertyAccess.__LS_Table;

        [System.CodeDom.Compiler.GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public IMarkupSelector Selector
        {
            get => selector;
            set => __LS_Set_selector(value);
        }

        [System.CodeDom.Compiler.GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public Color Color
        {
            get => color;
            set => __LS_Set_color(value);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public struct __LS_ValueSnapshot
        {
            internal ChromeRule value;
            internal IMarkupSelector state_selector;
            internal Color state_color;
            public bool StateEquals(ChromeRule current)
            {
                if (current == null) return value == null;
                if (value == null) return false;
                if (!ReferenceEquals(value, current)) return false;
                if (!ReferenceEquals(state_selector, current.selector)) return false;
                if (!ValueEquality<Color>.Same(state_color, current.color)) return false;
                return true;
            }
            public bool StateEquals(in __LS_ValueSnapshot current)
            {
                if ((value == null) != (current.value == null)) return false;
                if (value == null) return true;
                if (!ReferenceEquals(value, current.value)) return false;
                if (!ReferenceEquals(state_selector, current.state_selector)) return false;
                if (!ValueEquality<Color>.Same(state_color, current.state_color)) return false;
                return true;
            }
            public ChromeRule Restore()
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
                state_selector = source.state_selector;
                state_color = source.state_color;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public readonly struct __LS_ValueSnapshotStrategy : IStateCollectionElementSnapshot<ChromeRule, __LS_ValueSnapshot>
        {
            public void Capture(ChromeRule value, ref __LS_ValueSnapshot snapshot)
            {
                if (value == null) { snapshot = default; return; }
                value.__LS_CaptureValueSnapshot(ref snapshot);
            }
            public void CopySnapshot(in __LS_ValueSnapshot source, ref __LS_ValueSnapshot destination) => destination.CopyFrom(in source);
            public bool StateEquals(ChromeRule value, in __LS_ValueSnapshot snapshot) => snapshot.StateEquals(value);
            public bool SnapshotEquals(in __LS_ValueSnapshot previous, in __LS_ValueSnapshot current) => previous.StateEquals(in current);
            public bool SnapshotValuesEqual(in __LS_ValueSnapshot previous, in __LS_ValueSnapshot current) => __LS_ValueEquals(previous.value, current.value);
            public ChromeRule Restore(in __LS_ValueSnapshot snapshot) => snapshot.Restore();
            public ChromeRule SnapshotValue(in __LS_ValueSnapshot snapshot) => snapshot.value;
            public bool ValuesEqual(ChromeRule previous, ChromeRule current) => __LS_ValueEquals(previous, current);
        }

        internal void __LS_CaptureValueSnapshot(ref __LS_ValueSnapshot snapshot)
        {
            snapshot.value = this;
            snapshot.state_selector = selector;
            snapshot.state_color = color;
        }

        internal void __LS_RestoreValueSnapshot(in __LS_ValueSnapshot snapshot)
        {
            selector = snapshot.state_selector;
            color = snapshot.state_color;
        }

        internal static bool __LS_ValueEquals(ChromeRule previous, ChromeRule current) => ReferenceEquals(previous, current);

        private void __LS_Set_selector(IMarkupSelector candidate)
        {
            if (ReferenceEquals(selector, candidate)) return;
            StateOwnership.ValidateTransition(selector, candidate, this);
            var __lsPrevious = selector;
            selector = candidate;
            StateOwnership.Reconcile(__lsPrevious, selector, this);
            try { NotifyChanged(); } catch (Exception __lsFirst) { StateOwnership.Reconcile(selector, __lsPrevious, this); selector = __lsPrevious; try { NotifyChanged(); } catch (Exception __lsSecond) { throw new AggregateException("State transition failed and its rollback also failed.", __lsFirst, __lsSecond); } throw; }
        }

        private void __LS_Set_color(Color candidate)
        {
            if (ValueEquality<Color>.Same(color, candidate)) { color = candidate; return; }
            var __lsPrevious = color;
            color = candidate;
            try { NotifyChanged(); } catch (Exception __lsFirst) { _ = color; color = __lsPrevious; try { NotifyChanged(); } catch (Exception __lsSecond) { throw new AggregateException("State transition failed and its rollback also failed.", __lsFirst, __lsSecond); } throw; }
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
            else clone = (ChromeRule)StateCopy.CopyByReflection(this, context);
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

        private ChromeRule __LS_CreateStateCopyCore() { return new ChromeRule(); }

        private void __LS_CopyStateCore(object source, StateCopyContext context)
        {
            var __lsSource = (ChromeRule)source;
            selector = context.Copy(__lsSource.selector);
            color = __lsSource.color;
        }

        private void __LS_ReplayStateCore(object source, StateCopyContext context)
        {
            var __lsSource = (ChromeRule)source;
            if (!context.TryReplay(selector, __lsSource.selector)) __LS_Set_selector(context.Copy(__lsSource.selector));
            __LS_Set_color(__lsSource.color);
        }

        private void __LS_FinishStateCopyCore()
        {
            __LS_InitializeOwnedStateCore();
            __LS_BindStateCollectionsCore();
        }

        private void __LS_InitializeOwnedStateCore() { StateOwnership.Initialize(this); }

        private void __LS_VisitOwnedStateCore(IStateOwnershipVisitor visitor) { if (selector != null) visitor.Visit(selector); }

        private void __LS_BindStateCollectionsCore() { }

        private void __LS_ValidateDeserializedStateCore() { }

        private bool __LS_ReplayStateMemberCore(IStateMemberReplay source, StateMember member)
        {
            if (!(source is ChromeRule concrete)) return false;
            if (member == Members.Selector) { __LS_Set_selector(concrete.selector); return true; }
            if (member == Members.Color) { __LS_Set_color(concrete.color); return true; }
            return false;
        }
    }
}

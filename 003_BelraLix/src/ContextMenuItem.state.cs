using System;
using System.ComponentModel;
using UnityEngine;

namespace BelraLix
{
    // The generated half of ContextMenuItem: its state properties, each publishing its change, the state link that
    // forwards the command's own changes while the links are retained, and the value snapshot a menu's item list
    // compares by.
    public sealed partial class ContextMenuItem : IStateChangeSource, IStateLinkGraph
    {
        public static class Members
        {
            public static readonly StateMember Target = StateMember.Create<ContextMenuItem>(1);
            public static readonly StateMember Command = StateMember.Create<ContextMenuItem>(2);
            public static readonly StateMember Label = StateMember.Create<ContextMenuItem>(3);
            public static readonly StateMember WhenUnavailable = StateMember.Create<ContextMenuItem>(4);
        }

        [field: NonSerialized]
        public event StateChangedHandler Changed;

        [NonSerialized] private int __lsStateLinkRetainCount;
        [NonSerialized] private TextCommand __lsStateLinkSource_command;
        [NonSerialized] private StateChangedHandler __lsStateLinkHandler_command;

        [System.CodeDom.Compiler.GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public GameObject Target
        {
            get => target;
            set { if (target == value) return; target = value; __LS_Publish(Members.Target); }
        }

        [System.CodeDom.Compiler.GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public TextCommand Command
        {
            get => command;
            set
            {
                if (ReferenceEquals(command, value)) return;
                command = value;
                if (__lsStateLinkRetainCount != 0) __LS_SetStateLink_command(true);
                __LS_Publish(Members.Command);
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public UniTextBase Label
        {
            get => label;
            set { if (label == value) return; label = value; __LS_Publish(Members.Label); }
        }

        [System.CodeDom.Compiler.GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public UnavailableMenuItem WhenUnavailable
        {
            get => whenUnavailable;
            set { if (whenUnavailable == value) return; whenUnavailable = value; __LS_Publish(Members.WhenUnavailable); }
        }

        private void __LS_Publish(StateMember member)
        {
            var change = new StateChange(member);
            Changed?.Invoke(this, in change);
        }

        private void __LS_SetStateLink_command(bool retained)
        {
            TextCommand next = retained ? command : null;
            if (ReferenceEquals(__lsStateLinkSource_command, next)) return;
            if (__lsStateLinkSource_command != null) __lsStateLinkSource_command.Changed -= __lsStateLinkHandler_command;
            __lsStateLinkSource_command = next;
            if (next == null) return;
            __lsStateLinkHandler_command ??= (IStateChangeSource source, in StateChange change) => Changed?.Invoke(source, in change);
            next.Changed += __lsStateLinkHandler_command;
        }

        void IStateLinkGraph.RetainStateLinks()
        {
            if (++__lsStateLinkRetainCount == 1) __LS_SetStateLink_command(true);
        }

        void IStateLinkGraph.ReleaseStateLinks()
        {
            if (__lsStateLinkRetainCount == 0) return;
            if (--__lsStateLinkRetainCount == 0) __LS_SetStateLink_command(false);
        }

        int IStateLinkGraph.FindStateGraphTargets(IStateLinkGraph sourceRoot, IStateChangeSource source, ref IStateMemberReplay target) => 0;

        [EditorBrowsable(EditorBrowsableState.Never)]
        public struct __LS_ValueSnapshot
        {
            internal ContextMenuItem value;
            internal GameObject state_target;
            internal TextCommand state_command;
            internal UniTextBase state_label;
            internal UnavailableMenuItem state_whenUnavailable;

            public bool StateEquals(ContextMenuItem current)
            {
                if (current == null) return value == null;
                return ReferenceEquals(value, current) && state_target == current.target && ReferenceEquals(state_command, current.command)
                    && state_label == current.label && state_whenUnavailable == current.whenUnavailable;
            }

            public bool StateEquals(in __LS_ValueSnapshot current)
            {
                if ((value == null) != (current.value == null)) return false;
                if (value == null) return true;
                return ReferenceEquals(value, current.value) && state_target == current.state_target && ReferenceEquals(state_command, current.state_command)
                    && state_label == current.state_label && state_whenUnavailable == current.state_whenUnavailable;
            }

            public ContextMenuItem Restore()
            {
                if (value == null) return null;
                value.target = state_target;
                value.command = state_command;
                value.label = state_label;
                value.whenUnavailable = state_whenUnavailable;
                return value;
            }

            public void CopyFrom(in __LS_ValueSnapshot source) => this = source;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public readonly struct __LS_ValueSnapshotStrategy : IStateCollectionElementSnapshot<ContextMenuItem, __LS_ValueSnapshot>
        {
            public void Capture(ContextMenuItem value, ref __LS_ValueSnapshot snapshot)
            {
                if (value == null) { snapshot = default; return; }
                snapshot = new __LS_ValueSnapshot
                {
                    value = value, state_target = value.target, state_command = value.command, state_label = value.label,
                    state_whenUnavailable = value.whenUnavailable,
                };
            }
            public void CopySnapshot(in __LS_ValueSnapshot source, ref __LS_ValueSnapshot destination) => destination.CopyFrom(in source);
            public bool StateEquals(ContextMenuItem value, in __LS_ValueSnapshot snapshot) => snapshot.StateEquals(value);
            public bool SnapshotEquals(in __LS_ValueSnapshot previous, in __LS_ValueSnapshot current) => previous.StateEquals(in current);
            public bool SnapshotValuesEqual(in __LS_ValueSnapshot previous, in __LS_ValueSnapshot current) => ReferenceEquals(previous.value, current.value);
            public ContextMenuItem Restore(in __LS_ValueSnapshot snapshot) => snapshot.Restore();
            public ContextMenuItem SnapshotValue(in __LS_ValueSnapshot snapshot) => snapshot.value;
            public bool ValuesEqual(ContextMenuItem previous, ContextMenuItem current) => ReferenceEquals(previous, current);
        }
    }
}

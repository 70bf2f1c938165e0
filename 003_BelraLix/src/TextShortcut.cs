/*
 * Represents a keyboard shortcut that tests a key press against a stored key, the platform primary
 * modifier and an optional Shift, and passes edits on to an owning behaviour. The shortcut
 * subscribes to its command's events only while an owner is bound. SetOwner moves those
 * subscriptions when the owner changes, and ApplyCommandChange swaps them when the command
 * reference changes. Edits to the key or Shift fields reach the owner as member changes, and edits
 * to the command reach it as structure changes. With no owner, both kinds of edit are dropped.
 */
using System;
using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// A keyboard shortcut bound to a <see cref="TextCommand"/>. The shortcut
    /// matches a key combined with the platform primary modifier (Ctrl or Cmd),
    /// optionally requiring Shift.
    /// </summary>
    [Serializable]
    [StateMap]
    [StateSource]
    [PropertySource]
    public sealed partial class TextShortcut : IStateOwnershipContainer, IStateMemberReplay, IStateAccessSource, IPropertySource, IStateCopyable
    {
        [Tooltip("Shortcut key, combined with the platform primary modifier (Ctrl / Cmd). None = no shortcut.")]
        [SerializeField]
        [StateProperty(nameof(NotifyMemberChanged))]
        private NativeKeyCode key = NativeKeyCode.None;

        [Tooltip("Require Shift in addition to the primary modifier.")]
        [SerializeField]
        [StateProperty(nameof(NotifyMemberChanged))]
        private bool shift;

        [Tooltip("Command the shortcut runs while it applies.")]
        [SerializeReference]
        [TypeSelector]
        [HideTitle]
        [StateProperty(nameof(ApplyCommandChange), Owned = true)]
        private TextCommand command;

        [NonSerialized]
        private TextFormattingBehavior owner;

        /// <summary>Owning behaviour, or null before the stack is bound.</summary>
        internal TextFormattingBehavior Owner
        {
            get { return owner; }
        }

        /// <summary>
        /// Binds (or clears) the owning behaviour and subscribes to the
        /// command's changes while an owner is set.
        /// </summary>
        internal void SetOwner(TextFormattingBehavior behavior)
        {
            // Returning early means a repeated bind to the same owner never subscribes twice to
            // the command.
            if (ReferenceEquals(owner, behavior))
            {
                return;
            }

            // Unsubscribe before replacing the owner, because subscriptions exist only while an
            // owner is set.
            if (owner != null)
            {
                Unobserve(command);
            }

            owner = behavior;

            if (owner != null)
            {
                Observe(command);
            }
        }

        internal bool Matches(NativeKeyCode pressed, NativeModifiers modifiers)
        {
            // A key of None never matches, even when the pressed key is also None.
            if (key == NativeKeyCode.None || key != pressed)
            {
                return false;
            }

            // Modifiers must match exactly. With shift false, primary plus Shift fails, so the
            // Shift and non-Shift forms of one key can be bound separately.
            NativeModifiers required = PlatformKeySemantics.PrimaryModifier
                                  | (shift ? NativeModifiers.Shift : NativeModifiers.None);
            return modifiers == required;
        }

        private void ApplyCommandChange(TextCommand previous, TextCommand current)
        {
            if (ReferenceEquals(previous, current))
            {
                return;
            }

            // Without an owner nothing was subscribed, so there is nothing to swap. The
            // notification below still checks the owner itself.
            if (owner != null)
            {
                Unobserve(previous);
                Observe(current);
            }

            // Replacing the command is reported to the owner as a structural change, not a member
            // change.
            NotifyStructureChanged();
        }

        private void Observe(TextCommand target)
        {
            // The command may be null when none is selected, and then there is nothing to
            // subscribe to.
            if (target == null)
            {
                return;
            }

            target.Changed += OnCommandChanged;
            target.NestedChanged += NotifyStructureChanged;
        }

        private void Unobserve(TextCommand target)
        {
            if (target == null)
            {
                return;
            }

            target.Changed -= OnCommandChanged;
            target.NestedChanged -= NotifyStructureChanged;
        }

        /// <summary>
        /// The change details are discarded, and any edit inside the command is reported as a
        /// structural change.
        /// </summary>
        private void OnCommandChanged(IStateChangeSource source, in StateChange change)
        {
            NotifyStructureChanged();
        }

        private void NotifyMemberChanged(StateMember member)
        {
            if (owner != null)
            {
                owner.OnShortcutChanged(this, member);
            }
        }

        private void NotifyStructureChanged()
        {
            if (owner != null)
            {
                owner.OnShortcutStructureChanged();
            }
        }
    }
}

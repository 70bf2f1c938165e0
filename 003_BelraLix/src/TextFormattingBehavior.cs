using System;
using System.Collections.Generic;
using UnityEngine;

namespace BelraLix
{
    /// <summary>Keyboard and paste behaviour over one selectable's markup: shortcuts that
    /// run commands, the instance's markup display mode, the typing policy for hand-typed
    /// markup, the clipboard policy and plain-text-paste interpretation.</summary>
    [Serializable, TypeGroup("Formatting", 1), TypeDescription("Formatting: shortcuts, markup display and paste policy")]
    public sealed class TextFormattingBehavior : InputBehavior, IStateOwnershipContainer, IStateMemberReplay, IStateAccessSource, IPropertySource, IStateCopyable
    {
        public static class Members
        {
            public static readonly StateMember Shortcuts = StateMember.Create<TextFormattingBehavior>(1);
            public static readonly StateMember MarkupVisibility = StateMember.Create<TextFormattingBehavior>(2);
            public static readonly StateMember MarkupChrome = StateMember.Create<TextFormattingBehavior>(3);
            public static readonly StateMember RichPaste = StateMember.Create<TextFormattingBehavior>(4);
            public static readonly StateMember PlainTextPaste = StateMember.Create<TextFormattingBehavior>(5);
            public static readonly StateMember TypingMarkup = StateMember.Create<TextFormattingBehavior>(6);
            public static readonly StateMember ArrowKeyEscape = StateMember.Create<TextFormattingBehavior>(7);
        }

        /// <summary>Generated state read/write table.</summary>
        public static class StateAccess
        {
            public static readonly StateAccessor<TextFormattingBehavior, MarkupVisibility> MarkupVisibility =
                new StateAccessor<TextFormattingBehavior, MarkupVisibility>(
                    BelraLix.TextFormattingBehavior.Members.MarkupVisibility, "markupVisibility",
                    static owner => owner.markupVisibility,
                    static (owner, value) => owner.__LS_Set_markupVisibility(value),
                    static owner => owner.NotifyChanged(BelraLix.TextFormattingBehavior.Members.MarkupVisibility),
                    PropertyValueAdapters.Enum<MarkupVisibility>(static value => (long)value, static value => (MarkupVisibility)(int)value));
            public static readonly StateAccessor<TextFormattingBehavior, bool> RichPaste =
                new StateAccessor<TextFormattingBehavior, bool>(
                    BelraLix.TextFormattingBehavior.Members.RichPaste, "richPaste",
                    static owner => owner.richPaste,
                    static (owner, value) => owner.__LS_Set_richPaste(value),
                    static owner => owner.NotifyChanged(BelraLix.TextFormattingBehavior.Members.RichPaste),
                    PropertyValueAdapters.Get<bool>());
            public static readonly StateAccessor<TextFormattingBehavior, PlainTextPastePolicy>
                PlainTextPaste = new StateAccessor<TextFormattingBehavior, PlainTextPastePolicy>(
                    BelraLix.TextFormattingBehavior.Members.PlainTextPaste, "plainTextPaste",
                    static owner => owner.plainTextPaste,
                    static (owner, value) => owner.__LS_Set_plainTextPaste(value),
                    static owner => owner.NotifyChanged(BelraLix.TextFormattingBehavior.Members.PlainTextPaste),
                    PropertyValueAdapters.Enum<PlainTextPastePolicy>(static value => (long)value, static value => (PlainTextPastePolicy)(int)value));
            public static readonly StateAccessor<TextFormattingBehavior, TypingMarkupPolicy> TypingMarkup =
                new StateAccessor<TextFormattingBehavior, TypingMarkupPolicy>(
                    BelraLix.TextFormattingBehavior.Members.TypingMarkup, "typingMarkup",
                    static owner => owner.typingMarkup,
                    static (owner, value) => owner.__LS_Set_typingMarkup(value),
                    static owner => owner.NotifyChanged(BelraLix.TextFormattingBehavior.Members.TypingMarkup),
                    PropertyValueAdapters.Enum<TypingMarkupPolicy>(static value => (long)value, static value => (TypingMarkupPolicy)(int)value));
            public static readonly StateAccessor<TextFormattingBehavior, bool> ArrowKeyEscape =
                new StateAccessor<TextFormattingBehavior, bool>(
                    BelraLix.TextFormattingBehavior.Members.ArrowKeyEscape, "arrowKeyEscape",
                    static owner => owner.arrowKeyEscape,
                    static (owner, value) => owner.__LS_Set_arrowKeyEscape(value),
                    static owner => owner.NotifyChanged(BelraLix.TextFormattingBehavior.Members.ArrowKeyEscape),
                    PropertyValueAdapters.Get<bool>());
            public static readonly global::BelraLix.StateAccessor[] All = new global::BelraLix.StateAccessor[] { MarkupVisibility, RichPaste, PlainTextPaste, TypingMarkup, ArrowKeyEscape };
            public static readonly global::BelraLix.StateAccessor[] Marked = global::BelraLix.StateAccessors.None;
        }

        /// <summary>Inspector read table composed from the generated state-access endpoints.</summary>
        public static class PropertyAccess
        {
            public static readonly IPropertyReader[] __LS_Table = new IPropertyReader[] { StateAccess.MarkupVisibility, StateAccess.RichPaste, StateAccess.PlainTextPaste, StateAccess.TypingMarkup, StateAccess.ArrowKeyEscape };
        }

        /// <summary>Value-only snapshot of the complete state image.</summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public struct __LS_ValueSnapshot
        {
            internal TextFormattingBehavior value;
            internal StateCollectionSnapshot<TextShortcut, TextShortcut.__LS_ValueSnapshot, TextShortcut.__LS_ValueSnapshotStrategy> state_shortcuts;
            internal MarkupVisibility state_markupVisibility;
            internal StateCollectionSnapshot<ChromeRule, ChromeRule.__LS_ValueSnapshot, ChromeRule.__LS_ValueSnapshotStrategy> state_markupChrome;
            internal bool state_richPaste;
            internal PlainTextPastePolicy state_plainTextPaste;
            internal TypingMarkupPolicy state_typingMarkup;
            internal bool state_arrowKeyEscape;

            /// <summary>Returns whether the current value matches this exact image.</summary>
            public bool StateEquals(global::BelraLix.TextFormattingBehavior current)
            {
                if (current == null) return value == null;
                if (value == null) return false;
                if (!ReferenceEquals(value, current)) return false;
                if (!state_shortcuts.ContentEquals(current.shortcuts)) return false;
                if (!BelraLix.ValueEquality<global::BelraLix.MarkupVisibility>.Same(state_markupVisibility, current.markupVisibility)) return false;
                if (!state_markupChrome.ContentEquals(current.markupChrome)) return false;
                if (!BelraLix.ValueEquality<bool>.Same(state_richPaste, current.richPaste)) return false;
                if (!BelraLix.ValueEquality<global::BelraLix.PlainTextPastePolicy>.Same(state_plainTextPaste, current.plainTextPaste)) return false;
                if (!BelraLix.ValueEquality<global::BelraLix.TypingMarkupPolicy>.Same(state_typingMarkup, current.typingMarkup)) return false;
                if (!BelraLix.ValueEquality<bool>.Same(state_arrowKeyEscape, current.arrowKeyEscape)) return false;
                return true;
            }
            /// <summary>Returns whether another snapshot represents the same value.</summary>
            public bool StateEquals(in __LS_ValueSnapshot current)
            {
                if ((value == null) != (current.value == null)) return false;
                if (value == null) return true;
                if (!ReferenceEquals(value, current.value)) return false;
                if (!state_shortcuts.ContentEquals(in current.state_shortcuts)) return false;
                if (!BelraLix.ValueEquality<global::BelraLix.MarkupVisibility>.Same(state_markupVisibility, current.state_markupVisibility)) return false;
                if (!state_markupChrome.ContentEquals(in current.state_markupChrome)) return false;
                if (!BelraLix.ValueEquality<bool>.Same(state_richPaste, current.state_richPaste)) return false;
                if (!BelraLix.ValueEquality<global::BelraLix.PlainTextPastePolicy>.Same(state_plainTextPaste, current.state_plainTextPaste)) return false;
                if (!BelraLix.ValueEquality<global::BelraLix.TypingMarkupPolicy>.Same(state_typingMarkup, current.state_typingMarkup)) return false;
                if (!BelraLix.ValueEquality<bool>.Same(state_arrowKeyEscape, current.state_arrowKeyEscape)) return false;
                return true;
            }
            /// <summary>Restores this value without notifying its owner.</summary>
            public global::BelraLix.TextFormattingBehavior Restore()
            {
                if (value == null) return null;
                value.__LS_RestoreValueSnapshot(in this);
                value.__LS_BindStateCollectionsCore();
                return value;
            }
            /// <summary>Copies a fully captured snapshot into this preallocated value.</summary>
            public void CopyFrom(in __LS_ValueSnapshot source)
            {
                if (source.value == null) { this = default; return; }
                value = source.value;
                state_shortcuts.CopyFrom(in source.state_shortcuts);
                state_markupVisibility = source.state_markupVisibility;
                state_markupChrome.CopyFrom(in source.state_markupChrome);
                state_richPaste = source.state_richPaste;
                state_plainTextPaste = source.state_plainTextPaste;
                state_typingMarkup = source.state_typingMarkup;
                state_arrowKeyEscape = source.state_arrowKeyEscape;
            }
        }

        /// <summary>Generated image strategy for direct and nested ownership collections.</summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public readonly struct __LS_ValueSnapshotStrategy : IStateCollectionElementSnapshot<global::BelraLix.TextFormattingBehavior, global::BelraLix.TextFormattingBehavior.__LS_ValueSnapshot>
        {
            /// <summary>Captures the complete state image.</summary>
            public void Capture(global::BelraLix.TextFormattingBehavior value, ref global::BelraLix.TextFormattingBehavior.__LS_ValueSnapshot snapshot)
            {
                if (value == null) { snapshot = default; return; }
                value.__LS_CaptureValueSnapshot(ref snapshot);
            }
            /// <summary>Copies a snapshot into another preallocated image.</summary>
            public void CopySnapshot(in global::BelraLix.TextFormattingBehavior.__LS_ValueSnapshot source, ref global::BelraLix.TextFormattingBehavior.__LS_ValueSnapshot destination)
            {
                destination.CopyFrom(in source);
            }
            /// <summary>Returns whether the current object still matches the snapshot.</summary>
            public bool StateEquals(global::BelraLix.TextFormattingBehavior value, in global::BelraLix.TextFormattingBehavior.__LS_ValueSnapshot snapshot)
            {
                return snapshot.StateEquals(value);
            }
            /// <summary>Returns whether two captured images are equal.</summary>
            public bool SnapshotEquals(in global::BelraLix.TextFormattingBehavior.__LS_ValueSnapshot previous, in global::BelraLix.TextFormattingBehavior.__LS_ValueSnapshot current)
            {
                return previous.StateEquals(in current);
            }
            /// <summary>Returns whether two snapshots restore compatible object references.</summary>
            public bool SnapshotValuesEqual(in global::BelraLix.TextFormattingBehavior.__LS_ValueSnapshot previous, in global::BelraLix.TextFormattingBehavior.__LS_ValueSnapshot current)
            {
                return global::BelraLix.TextFormattingBehavior.__LS_ValueEquals(previous.value, current.value);
            }
            /// <summary>Restores an object from one captured image.</summary>
            public global::BelraLix.TextFormattingBehavior Restore(in global::BelraLix.TextFormattingBehavior.__LS_ValueSnapshot snapshot)
            {
                return snapshot.Restore();
            }
            /// <summary>Returns the stable object referenced by an image.</summary>
            public global::BelraLix.TextFormattingBehavior SnapshotValue(in global::BelraLix.TextFormattingBehavior.__LS_ValueSnapshot snapshot)
            {
                return snapshot.value;
            }
            /// <summary>Returns whether two object references are equal.</summary>
            public bool ValuesEqual(global::BelraLix.TextFormattingBehavior previous, global::BelraLix.TextFormattingBehavior current)
            {
                return global::BelraLix.TextFormattingBehavior.__LS_ValueEquals(previous, current);
            }
        }

        /// <summary>List access endpoint for the shortcut collection.</summary>
        private sealed class __LS_shortcuts_StateListAccess : IStateListAccess<TextShortcut>
        {
            internal static readonly __LS_shortcuts_StateListAccess Instance = new __LS_shortcuts_StateListAccess();

            int IStateListAccess<TextShortcut>.Count(object owner) => ((TextFormattingBehavior)owner).shortcuts?.Count ?? 0;
            TextShortcut IStateListAccess<TextShortcut>.Get(object owner, int index) => ((TextFormattingBehavior)owner).shortcuts[index];

            void IStateListAccess<TextShortcut>.Mutate(object owner, in StateListMutation<TextShortcut> mutation)
            {
                TextFormattingBehavior behavior = (TextFormattingBehavior)owner;
                StateListRules.ValidateReferences<TextShortcut>(in mutation, false, false, "shortcuts");
                StateOwnership.ValidateTransition<TextShortcut>((IReadOnlyList<TextShortcut>)behavior.shortcuts, (IReadOnlyList<TextShortcut>)mutation, behavior, "shortcuts");
                if (behavior.shortcuts == null)
                {
                    StyledList<TextShortcut> created = new StyledList<TextShortcut>();
                    mutation.ApplyTo((IList<TextShortcut>)created);
                    StateListMutation<TextShortcut> rollback = mutation.CaptureRollback();
                    StateListMutation<TextShortcut> committed = mutation.CaptureCommitted();
                    StyledList<TextShortcut> previous = behavior.shortcuts;
                    behavior.shortcuts = created;
                    StateOwnership.Reconcile<TextShortcut>((IReadOnlyList<TextShortcut>)previous, (IReadOnlyList<TextShortcut>)behavior.shortcuts, behavior);
                    behavior.__LS_Bind_shortcuts();
                    try { behavior.CommitShortcutsState(in committed); }
                    catch (Exception failure)
                    {
                        StateListMutation<TextShortcut> restored = rollback.CaptureCommitted();
                        StyledList<TextShortcut> replaced = behavior.shortcuts;
                        behavior.shortcuts = previous;
                        StateOwnership.Reconcile<TextShortcut>((IReadOnlyList<TextShortcut>)replaced, (IReadOnlyList<TextShortcut>)behavior.shortcuts, behavior);
                        behavior.__LS_Bind_shortcuts();
                        try { behavior.CommitShortcutsState(in restored); }
                        catch (Exception rollbackFailure)
                        { throw new AggregateException("State transition failed and its rollback also failed.", failure, rollbackFailure); }
                        throw;
                    }
                }
                else
                {
                    StateListMutation<TextShortcut> rollback = mutation.CaptureRollback();
                    try
                    {
                        StateOwnership.Reconcile<TextShortcut>((IReadOnlyList<TextShortcut>)behavior.shortcuts, (IReadOnlyList<TextShortcut>)mutation, behavior);
                        mutation.ApplyTo((IList<TextShortcut>)behavior.ShortcutsState);
                    }
                    catch (Exception failure)
                    {
                        try
                        {
                            StateOwnership.Reconcile<TextShortcut>((IReadOnlyList<TextShortcut>)behavior.shortcuts, (IReadOnlyList<TextShortcut>)rollback, behavior);
                            rollback.ApplyTo((IList<TextShortcut>)behavior.ShortcutsState);
                        }
                        catch (Exception rollbackFailure)
                        { throw new AggregateException("State transition failed and its rollback also failed.", failure, rollbackFailure); }
                        throw;
                    }
                }
            }
        }

        /// <summary>List access endpoint for the markup chrome collection.</summary>
        private sealed class __LS_markupChrome_StateListAccess : IStateListAccess<ChromeRule>
        {
            internal static readonly __LS_markupChrome_StateListAccess Instance = new __LS_markupChrome_StateListAccess();

            int IStateListAccess<ChromeRule>.Count(object owner) => ((TextFormattingBehavior)owner).markupChrome?.Count ?? 0;
            ChromeRule IStateListAccess<ChromeRule>.Get(object owner, int index) => ((TextFormattingBehavior)owner).markupChrome[index];

            void IStateListAccess<ChromeRule>.Mutate(object owner, in StateListMutation<ChromeRule> mutation)
            {
                TextFormattingBehavior behavior = (TextFormattingBehavior)owner;
                StateListRules.ValidateReferences<ChromeRule>(in mutation, false, false, "markupChrome");
                StateOwnership.ValidateTransition<ChromeRule>((IReadOnlyList<ChromeRule>)behavior.markupChrome, (IReadOnlyList<ChromeRule>)mutation, behavior, "markupChrome");
                if (behavior.markupChrome == null)
                {
                    StyledList<ChromeRule> created = new StyledList<ChromeRule>();
                    mutation.ApplyTo((IList<ChromeRule>)created);
                    StateListMutation<ChromeRule> rollback = mutation.CaptureRollback();
                    StateListMutation<ChromeRule> committed = mutation.CaptureCommitted();
                    StyledList<ChromeRule> previous = behavior.markupChrome;
                    behavior.markupChrome = created;
                    StateOwnership.Reconcile<ChromeRule>((IReadOnlyList<ChromeRule>)previous, (IReadOnlyList<ChromeRule>)behavior.markupChrome, behavior);
                    behavior.__LS_Bind_markupChrome();
                    try { behavior.CommitMarkupChromeState(in committed); }
                    catch (Exception failure)
                    {
                        StateListMutation<ChromeRule> restored = rollback.CaptureCommitted();
                        StyledList<ChromeRule> replaced = behavior.markupChrome;
                        behavior.markupChrome = previous;
                        StateOwnership.Reconcile<ChromeRule>((IReadOnlyList<ChromeRule>)replaced, (IReadOnlyList<ChromeRule>)behavior.markupChrome, behavior);
                        behavior.__LS_Bind_markupChrome();
                        try { behavior.CommitMarkupChromeState(in restored); }
                        catch (Exception rollbackFailure)
                        { throw new AggregateException("State transition failed and its rollback also failed.", failure, rollbackFailure); }
                        throw;
                    }
                }
                else
                {
                    StateListMutation<ChromeRule> rollback = mutation.CaptureRollback();
                    try
                    {
                        StateOwnership.Reconcile<ChromeRule>((IReadOnlyList<ChromeRule>)behavior.markupChrome, (IReadOnlyList<ChromeRule>)mutation, behavior);
                        mutation.ApplyTo((IList<ChromeRule>)behavior.MarkupChromeState);
                    }
                    catch (Exception failure)
                    {
                        try
                        {
                            StateOwnership.Reconcile<ChromeRule>((IReadOnlyList<ChromeRule>)behavior.markupChrome, (IReadOnlyList<ChromeRule>)rollback, behavior);
                            rollback.ApplyTo((IList<ChromeRule>)behavior.MarkupChromeState);
                        }
                        catch (Exception rollbackFailure)
                        { throw new AggregateException("State transition failed and its rollback also failed.", failure, rollbackFailure); }
                        throw;
                    }
                }
            }
        }

        [SerializeField, StateList("ApplyShortcutsChange", Owned = true, AllowNullItems = false, AllowDuplicateReferences = false), Tooltip("Keyboard shortcuts, each running a command while it applies. The first matching shortcut wins.")]
        private StyledList<TextShortcut> shortcuts;

        [NonSerialized] private ReferenceBinding<TextShortcut> boundShortcuts;

        /// <inheritdoc/>
        internal override void OnChangeSinkChanged(IInputBehaviorChangeSink previous, IInputBehaviorChangeSink current)
        {
            if (current != null) { BindShortcuts(); BindChromeRules(); }
            else { UnbindShortcuts(); UnbindChromeRules(); }
        }

        [SerializeField, StateProperty(nameof(NotifyChanged)), Tooltip("How markup tags display: Hidden (styled, tags invisible), RevealActiveRange (tags show around the caret), Raw (tags always visible).")]
        private MarkupVisibility markupVisibility;
        [SerializeField, StateList("ApplyMarkupChromeChange", Owned = true, AllowNullItems = false, AllowDuplicateReferences = false), Tooltip("Styles for the visible markup tag characters (e.g. dim color), shown under RevealActiveRange / Raw. Each entry's selector picks which markup it targets; the most specific match wins.")]
        private StyledList<ChromeRule> markupChrome;

        [NonSerialized] private ReferenceBinding<ChromeRule> boundChromeRules;
        [SerializeField, StateProperty(nameof(NotifyChanged)), Tooltip("Off: paste always inserts the clipboard's plain text — HTML/Markdown/UniText formatting from the source app is ignored.")]
        private bool richPaste = true;
        [SerializeField, StateProperty(nameof(NotifyChanged)), Tooltip("How plain-text paste is interpreted: Auto (by tag visibility — Raw parses, else literal), Literal (verbatim), Parse (as this field's markup).")]
        private PlainTextPastePolicy plainTextPaste;
        [SerializeField, StateProperty(nameof(NotifyChanged)), Tooltip("How hand-typed markup is treated: Parse (typed <b> styles), Literal (typed <b> stays literal text). Commands, programmatic styling and paste are unaffected.")]
        private TypingMarkupPolicy typingMarkup;
        [SerializeField, StateProperty(nameof(NotifyChanged)), Tooltip("A repeated outward arrow at a formatting boundary clears an explicitly retained typing context. Range edges are outside formatting by default.")]
        private bool arrowKeyEscape = true;

        [NonSerialized] private Saved<MarkupVisibility> savedMarkupVisibility;
        [NonSerialized] private Saved<bool> savedRichPaste;
        [NonSerialized] private Saved<PlainTextPastePolicy> savedPlainTextPaste;
        [NonSerialized] private Saved<TypingMarkupPolicy> savedTypingMarkup;
        [NonSerialized] private Saved<bool> savedArrowKeyEscape;

        [NonSerialized] private IStateCollectionMutationSource<TextShortcut> __lsBound_shortcuts;
        [NonSerialized] private IStateCollectionMutationSource<ChromeRule> __lsBound_markupChrome;

        /// <summary>Creates the behaviour with the default bold, italic, underline and
        /// clear-formatting shortcuts.</summary>
        public TextFormattingBehavior()
        {
            StyledList<TextShortcut> defaults = new StyledList<TextShortcut>();
            defaults.Add(new TextShortcut { Key = NativeKeyCode.B, Command = new ToggleStyleCommand() });
            defaults.Add(new TextShortcut { Key = NativeKeyCode.I, Command = new ToggleStyleCommand { Style = new ReferencedStyle { Modifier = new ItalicModifier() } } });
            defaults.Add(new TextShortcut { Key = NativeKeyCode.U, Command = new ToggleStyleCommand { Style = new ReferencedStyle { Modifier = new UnderlineModifier() } } });
            defaults.Add(new TextShortcut { Key = NativeKeyCode.Backslash, Command = new ClearFormattingCommand() });
            shortcuts = defaults;
            markupChrome = new StyledList<ChromeRule>();
        }

        /// <summary>Shortcuts along with the editing keyboard, in priority order:
        /// the first bound shortcut whose command is applicable to the current caret /
        /// selection receives the key (and is consumed); shortcuts whose command doesn't
        /// apply fall through to the next.</summary>
        public StateList<TextShortcut> Shortcuts => new StateList<TextShortcut>(this, __LS_shortcuts_StateListAccess.Instance);
        /// <summary>How this instance's editable displays markup.</summary>
        [System.CodeDom.Compiler.GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public MarkupVisibility MarkupVisibility { get => markupVisibility; set => __LS_Set_markupVisibility(value); }
        /// <summary>Character styles for the visible markup tag characters (Reveal
        /// Active Range / Raw). Each entry's selector identifies which markup it
        /// targets; the most specific match wins.</summary>
        public StateList<ChromeRule> MarkupChrome => new StateList<ChromeRule>(this, __LS_markupChrome_StateListAccess.Instance);
        /// <summary>Paste the clipboard's richest text form. Off: plain text only.</summary>
        [System.CodeDom.Compiler.GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public bool RichPaste { get => richPaste; set => __LS_Set_richPaste(value); }
        /// <summary>How plain-text pastes interpret markup. Literal pastes the clipboard
        /// verbatim; Parse inserts it as this field's own markup.</summary>
        [System.CodeDom.Compiler.GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public PlainTextPastePolicy PlainTextPaste { get => plainTextPaste; set => __LS_Set_plainTextPaste(value); }
        /// <summary>How hand-typed markup is treated: Parse (typed tags are styles) or
        /// Literal (typed <c>&lt;b&gt;</c> stays literal text). Commands, programmatic
        /// styling and paste are unaffected.</summary>
        [System.CodeDom.Compiler.GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public TypingMarkupPolicy TypingMarkup { get => typingMarkup; set => __LS_Set_typingMarkup(value); }
        /// <summary>Enables the second-press outward-arrow escape for an explicitly active
        /// retained typing context.</summary>
        [System.CodeDom.Compiler.GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public bool ArrowKeyEscape { get => arrowKeyEscape; set => __LS_Set_arrowKeyEscape(value); }

        private StyledList<TextShortcut> ShortcutsState
        {
            get { __LS_Bind_shortcuts(); return shortcuts; }
        }
        private StyledList<ChromeRule> MarkupChromeState
        {
            get { __LS_Bind_markupChrome(); return markupChrome; }
        }

        StateAccessor[] IStateAccessSource.StateAccessors => StateAccess.All;
        StateAccessor[] IStateAccessSource.MarkedStateAccessors => StateAccess.Marked;
        IPropertyReader[] IPropertySource.PropertyAccessors => PropertyAccess.__LS_Table;

        protected override void OnEnable()
        {
            editable.KeyResolver.Subscribe(Resolve, 0);
            editable.MarkupVisibility = savedMarkupVisibility.Capture(editable.MarkupVisibility, markupVisibility);
            editable.RichPaste = savedRichPaste.Capture(editable.RichPaste, richPaste);
            editable.PlainTextPaste = savedPlainTextPaste.Capture(editable.PlainTextPaste, plainTextPaste);
            editable.TypingMarkup = savedTypingMarkup.Capture(editable.TypingMarkup, typingMarkup);
            editable.ArrowKeyEscapesFormatting = savedArrowKeyEscape.Capture(editable.ArrowKeyEscapesFormatting, arrowKeyEscape);
            // Members, not replacement: other behaviors' rules stay.
            for (int index = 0; index < markupChrome.Count; ++index)
                if (markupChrome[index] != null && !editable.MarkupChrome.Contains(markupChrome[index]))
                    editable.MarkupChrome.Add(markupChrome[index]);
            editable.RefreshMarkup();
        }
        protected override void OnDisable()
        {
            editable.KeyResolver.Unsubscribe(Resolve);
            editable.MarkupVisibility = savedMarkupVisibility.Restore();
            editable.RichPaste = savedRichPaste.Restore();
            editable.PlainTextPaste = savedPlainTextPaste.Restore();
            editable.TypingMarkup = savedTypingMarkup.Restore();
            editable.ArrowKeyEscapesFormatting = savedArrowKeyEscape.Restore();
            for (int index = 0; index < markupChrome.Count; ++index)
                if (markupChrome[index] != null) editable.MarkupChrome.Remove(markupChrome[index]);
            editable.RefreshMarkup();
        }

        // Priority 0; keys that already carry an action are left alone.
        private void Resolve(ref KeyResolve key)
        {
            if (key.action != EditAction.None) return;
            for (int index = 0; index < shortcuts.Count; ++index) {
                TextShortcut shortcut = shortcuts[index];
                TextCommand command = shortcut.Command;
                if (command == null || !shortcut.Matches(key.key, key.modifiers)) continue;
                TextCommandContext context = new TextCommandContext(editable.Selectable);
                if (!command.IsApplicable(context)) continue;
                command.Execute(context);
                key.action = EditAction.Ignore;
                return;
            }
        }

        private void ApplyShortcutsChange() { if (HasChangeSink) BindShortcuts(); NotifyStructureChanged(Members.Shortcuts); }
        private void ApplyMarkupChromeChange()
        { if (HasChangeSink) BindChromeRules(); if (IsEnabled) editable.RefreshMarkup(); NotifyStructureChanged(Members.MarkupChrome); }

        internal void OnShortcutChanged(TextShortcut shortcut, StateMember member)
            => NotifyNestedChanged(shortcut, member);
        internal void OnShortcutStructureChanged() => NotifyStructureChanged(Members.Shortcuts);

        internal override bool ReplayNestedStateMember(InputBehavior authoredBehavior, IStateMemberReplay source, StateMember member)
        {
            if (!(authoredBehavior is TextFormattingBehavior authored)
                || !(source is TextShortcut sourceShortcut)) return false;
            int index = ReferenceIdentity.IndexOf(authored.shortcuts, sourceShortcut);
            return (uint)index < (uint)shortcuts.Count
                && ((IStateMemberReplay)shortcuts[index])?.ReplayStateMember(source, member) == true;
        }

        private void BindShortcuts()
        {
            boundShortcuts ??= new ReferenceBinding<TextShortcut>(ConnectShortcut, DisconnectShortcut);
            boundShortcuts.Reconcile(shortcuts);
        }
        private void UnbindShortcuts() => boundShortcuts?.Clear();
        private void ConnectShortcut(TextShortcut shortcut) => shortcut.SetOwner(this);
        private void DisconnectShortcut(TextShortcut shortcut)
        { if (ReferenceEquals(shortcut.Owner, this)) shortcut.SetOwner(null); }
        private void BindChromeRules()
        {
            boundChromeRules ??= new ReferenceBinding<ChromeRule>(ConnectChromeRule, DisconnectChromeRule);
            boundChromeRules.Reconcile(markupChrome);
        }
        private void UnbindChromeRules() => boundChromeRules?.Clear();
        private void ConnectChromeRule(ChromeRule rule)
        {
            rule.SetChangeCallback(NotifyChromeChanged);
            if (IsEnabled && !editable.MarkupChrome.Contains(rule)) editable.MarkupChrome.Add(rule);
        }
        private void DisconnectChromeRule(ChromeRule rule)
        {
            if (!rule.HasChangeCallback(NotifyChromeChanged)) return;
            if (IsEnabled) editable.MarkupChrome.Remove(rule);
            rule.SetChangeCallback(null);
        }
        private void NotifyChromeChanged() => NotifyChanged();

        internal void __LS_CaptureValueSnapshot(ref __LS_ValueSnapshot snapshot)
        {
            snapshot.value = this;
            snapshot.state_shortcuts.Capture((IReadOnlyList<TextShortcut>)shortcuts);
            snapshot.state_markupVisibility = markupVisibility;
            snapshot.state_markupChrome.Capture((IReadOnlyList<ChromeRule>)markupChrome);
            snapshot.state_richPaste = richPaste;
            snapshot.state_plainTextPaste = plainTextPaste;
            snapshot.state_typingMarkup = typingMarkup;
            snapshot.state_arrowKeyEscape = arrowKeyEscape;
        }

        internal void __LS_RestoreValueSnapshot(in __LS_ValueSnapshot snapshot)
        {
            StateCollectionSnapshot<TextShortcut, TextShortcut.__LS_ValueSnapshot, TextShortcut.__LS_ValueSnapshotStrategy> shortcutImage = snapshot.state_shortcuts;
            if (shortcutImage.IsNull) shortcuts = null;
            else
            {
                shortcuts ??= new StyledList<TextShortcut>();
                shortcutImage.CopyTo((IList<TextShortcut>)shortcuts);
            }
            markupVisibility = snapshot.state_markupVisibility;
            StateCollectionSnapshot<ChromeRule, ChromeRule.__LS_ValueSnapshot, ChromeRule.__LS_ValueSnapshotStrategy> chromeImage = snapshot.state_markupChrome;
            if (chromeImage.IsNull) markupChrome = null;
            else
            {
                markupChrome ??= new StyledList<ChromeRule>();
                chromeImage.CopyTo((IList<ChromeRule>)markupChrome);
            }
            richPaste = snapshot.state_richPaste;
            plainTextPaste = snapshot.state_plainTextPaste;
            typingMarkup = snapshot.state_typingMarkup;
            arrowKeyEscape = snapshot.state_arrowKeyEscape;
        }

        internal static bool __LS_ValueEquals(TextFormattingBehavior previous, TextFormattingBehavior current)
            => ReferenceEquals(previous, current);

        private void SetShortcutsState(StyledList<TextShortcut> candidate)
        {
            candidate ??= new StyledList<TextShortcut>();
            StateListMutation<TextShortcut> replacement = StateListMutation<TextShortcut>.CreateReplacement((IReadOnlyList<TextShortcut>)candidate);
            StateListRules.ValidateReferences<TextShortcut>(in replacement, false, false, "shortcuts");
            StateOwnership.ValidateTransition<TextShortcut>((IReadOnlyList<TextShortcut>)shortcuts, (IReadOnlyList<TextShortcut>)candidate, this, "shortcuts");
            bool changed = !StateCollection.ContentEquals<TextShortcut, TextShortcut.__LS_ValueSnapshot, TextShortcut.__LS_ValueSnapshotStrategy>((IReadOnlyList<TextShortcut>)shortcuts, (IReadOnlyList<TextShortcut>)candidate);
            StyledList<TextShortcut> previous = shortcuts;
            shortcuts = candidate;
            if (changed) StateOwnership.Reconcile<TextShortcut>((IReadOnlyList<TextShortcut>)previous, (IReadOnlyList<TextShortcut>)shortcuts, this);
            __LS_Bind_shortcuts();
            if (!changed) return;
            try { ApplyShortcutsChange(); }
            catch (Exception failure)
            {
                shortcuts = previous;
                StateOwnership.Reconcile<TextShortcut>((IReadOnlyList<TextShortcut>)candidate, (IReadOnlyList<TextShortcut>)shortcuts, this);
                __LS_Bind_shortcuts();
                try { ApplyShortcutsChange(); }
                catch (Exception rollbackFailure)
                { throw new AggregateException("State transition failed and its rollback also failed.", failure, rollbackFailure); }
                throw;
            }
        }
        private void CommitShortcutsState(in StateListMutation<TextShortcut> mutation) => ApplyShortcutsChange();
        private void __LS_Bind_shortcuts()
        {
            IStateCollectionMutationSource<TextShortcut> source = shortcuts;
            if (ReferenceEquals(__lsBound_shortcuts, source)) return;
            if (__lsBound_shortcuts != null) __lsBound_shortcuts.Changed -= CommitShortcutsState;
            __lsBound_shortcuts = source;
            if (source != null) source.Changed += CommitShortcutsState;
        }

        private void SetMarkupChromeState(StyledList<ChromeRule> candidate)
        {
            candidate ??= new StyledList<ChromeRule>();
            StateListMutation<ChromeRule> replacement = StateListMutation<ChromeRule>.CreateReplacement((IReadOnlyList<ChromeRule>)candidate);
            StateListRules.ValidateReferences<ChromeRule>(in replacement, false, false, "markupChrome");
            StateOwnership.ValidateTransition<ChromeRule>((IReadOnlyList<ChromeRule>)markupChrome, (IReadOnlyList<ChromeRule>)candidate, this, "markupChrome");
            bool changed = !StateCollection.ContentEquals<ChromeRule, ChromeRule.__LS_ValueSnapshot, ChromeRule.__LS_ValueSnapshotStrategy>((IReadOnlyList<ChromeRule>)markupChrome, (IReadOnlyList<ChromeRule>)candidate);
            StyledList<ChromeRule> previous = markupChrome;
            markupChrome = candidate;
            if (changed) StateOwnership.Reconcile<ChromeRule>((IReadOnlyList<ChromeRule>)previous, (IReadOnlyList<ChromeRule>)markupChrome, this);
            __LS_Bind_markupChrome();
            if (!changed) return;
            try { ApplyMarkupChromeChange(); }
            catch (Exception failure)
            {
                markupChrome = previous;
                StateOwnership.Reconcile<ChromeRule>((IReadOnlyList<ChromeRule>)candidate, (IReadOnlyList<ChromeRule>)markupChrome, this);
                __LS_Bind_markupChrome();
                try { ApplyMarkupChromeChange(); }
                catch (Exception rollbackFailure)
                { throw new AggregateException("State transition failed and its rollback also failed.", failure, rollbackFailure); }
                throw;
            }
        }
        private void CommitMarkupChromeState(in StateListMutation<ChromeRule> mutation) => ApplyMarkupChromeChange();
        private void __LS_Bind_markupChrome()
        {
            IStateCollectionMutationSource<ChromeRule> source = markupChrome;
            if (ReferenceEquals(__lsBound_markupChrome, source)) return;
            if (__lsBound_markupChrome != null) __lsBound_markupChrome.Changed -= CommitMarkupChromeState;
            __lsBound_markupChrome = source;
            if (source != null) source.Changed += CommitMarkupChromeState;
        }

        private void __LS_Set_markupVisibility(MarkupVisibility candidate)
        {
            if (ValueEquality<MarkupVisibility>.Same(markupVisibility, candidate)) { markupVisibility = candidate; return; }
            MarkupVisibility previous = markupVisibility;
            markupVisibility = candidate;
            try { NotifyChanged(Members.MarkupVisibility); }
            catch (Exception failure)
            {
                markupVisibility = previous;
                try { NotifyChanged(Members.MarkupVisibility); }
                catch (Exception rollbackFailure)
                { throw new AggregateException("State transition failed and its rollback also failed.", failure, rollbackFailure); }
                throw;
            }
        }
        private void __LS_Set_richPaste(bool candidate)
        {
            if (ValueEquality<bool>.Same(richPaste, candidate)) { richPaste = candidate; return; }
            bool previous = richPaste;
            richPaste = candidate;
            try { NotifyChanged(Members.RichPaste); }
            catch (Exception failure)
            {
                richPaste = previous;
                try { NotifyChanged(Members.RichPaste); }
                catch (Exception rollbackFailure)
                { throw new AggregateException("State transition failed and its rollback also failed.", failure, rollbackFailure); }
                throw;
            }
        }
        private void __LS_Set_plainTextPaste(PlainTextPastePolicy candidate)
        {
            if (ValueEquality<PlainTextPastePolicy>.Same(plainTextPaste, candidate)) { plainTextPaste = candidate; return; }
            PlainTextPastePolicy previous = plainTextPaste;
            plainTextPaste = candidate;
            try { NotifyChanged(Members.PlainTextPaste); }
            catch (Exception failure)
            {
                plainTextPaste = previous;
                try { NotifyChanged(Members.PlainTextPaste); }
                catch (Exception rollbackFailure)
                { throw new AggregateException("State transition failed and its rollback also failed.", failure, rollbackFailure); }
                throw;
            }
        }
        private void __LS_Set_typingMarkup(TypingMarkupPolicy candidate)
        {
            if (ValueEquality<TypingMarkupPolicy>.Same(typingMarkup, candidate)) { typingMarkup = candidate; return; }
            TypingMarkupPolicy previous = typingMarkup;
            typingMarkup = candidate;
            try { NotifyChanged(Members.TypingMarkup); }
            catch (Exception failure)
            {
                typingMarkup = previous;
                try { NotifyChanged(Members.TypingMarkup); }
                catch (Exception rollbackFailure)
                { throw new AggregateException("State transition failed and its rollback also failed.", failure, rollbackFailure); }
                throw;
            }
        }
        private void __LS_Set_arrowKeyEscape(bool candidate)
        {
            if (ValueEquality<bool>.Same(arrowKeyEscape, candidate)) { arrowKeyEscape = candidate; return; }
            bool previous = arrowKeyEscape;
            arrowKeyEscape = candidate;
            try { NotifyChanged(Members.ArrowKeyEscape); }
            catch (Exception failure)
            {
                arrowKeyEscape = previous;
                try { NotifyChanged(Members.ArrowKeyEscape); }
                catch (Exception rollbackFailure)
                { throw new AggregateException("State transition failed and its rollback also failed.", failure, rollbackFailure); }
                throw;
            }
        }

        private void __LS_InitializeOwnedStateCore() => StateOwnership.Initialize(this);

        private void __LS_VisitOwnedStateCore(IStateOwnershipVisitor visitor)
        {
            if (shortcuts != null)
                foreach (TextShortcut shortcut in shortcuts) visitor.Visit(shortcut);
            if (markupChrome != null)
                foreach (ChromeRule rule in markupChrome) visitor.Visit(rule);
        }

        private void __LS_BindStateCollectionsCore()
        {
            __LS_Bind_shortcuts();
            __LS_Bind_markupChrome();
        }

        private void __LS_ValidateDeserializedStateCore()
        {
            shortcuts ??= new StyledList<TextShortcut>();
            StateListRules.ValidateReferences<TextShortcut>((IReadOnlyList<TextShortcut>)shortcuts, false, false, "shortcuts");
            markupChrome ??= new StyledList<ChromeRule>();
            StateListRules.ValidateReferences<ChromeRule>((IReadOnlyList<ChromeRule>)markupChrome, false, false, "markupChrome");
            StateOwnership.ValidateTransition<TextShortcut>((IReadOnlyList<TextShortcut>)null, (IReadOnlyList<TextShortcut>)shortcuts, this, "shortcuts");
            StateOwnership.ValidateTransition<ChromeRule>((IReadOnlyList<ChromeRule>)null, (IReadOnlyList<ChromeRule>)markupChrome, this, "markupChrome");
        }

        private bool __LS_ReplayStateMemberCore(IStateMemberReplay source, StateMember member)
        {
            if (!(source is TextFormattingBehavior replayed)) return false;
            if (member == Members.MarkupVisibility) { __LS_Set_markupVisibility(replayed.markupVisibility); return true; }
            if (member == Members.RichPaste) { __LS_Set_richPaste(replayed.richPaste); return true; }
            if (member == Members.PlainTextPaste) { __LS_Set_plainTextPaste(replayed.plainTextPaste); return true; }
            if (member == Members.TypingMarkup) { __LS_Set_typingMarkup(replayed.typingMarkup); return true; }
            if (member == Members.ArrowKeyEscape) { __LS_Set_arrowKeyEscape(replayed.arrowKeyEscape); return true; }
            return false;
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
            TextFormattingBehavior copy = __LS_CreateStateCopyCore();
            if (copy != null && copy.GetType() == GetType())
            {
                context.Register(this, copy);
                copy.__LS_CopyStateCore(this, context);
            }
            else copy = (TextFormattingBehavior)StateCopy.CopyByReflection(this, context);
            copy.__LS_FinishStateCopyCore();
            return copy;
        }

        void IStateCopyable.CopyStateFrom(object source, StateCopyContext context)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (context == null) throw new ArgumentNullException(nameof(context));
            if (source.GetType() != GetType())
                throw new ArgumentException("A state replay requires a source of the same runtime type.", nameof(source));
            __LS_ReplayStateCore(source, context);
        }

        private TextFormattingBehavior __LS_CreateStateCopyCore() => new TextFormattingBehavior();

        private void __LS_CopyStateCore(object source, StateCopyContext context)
        {
            TextFormattingBehavior original = (TextFormattingBehavior)source;
            TextShortcut[] copiedShortcuts = null;
            if (original.shortcuts != null)
            {
                copiedShortcuts = new TextShortcut[original.shortcuts.Count];
                for (int index = 0; index < copiedShortcuts.Length; ++index)
                    copiedShortcuts[index] = context.Copy<TextShortcut>(original.shortcuts[index]);
            }
            shortcuts = copiedShortcuts == null ? null : StateCopy.FillList<StyledList<TextShortcut>, TextShortcut>(new StyledList<TextShortcut>(), copiedShortcuts);
            markupVisibility = original.markupVisibility;
            ChromeRule[] copiedRules = null;
            if (original.markupChrome != null)
            {
                copiedRules = new ChromeRule[original.markupChrome.Count];
                for (int index = 0; index < copiedRules.Length; ++index)
                    copiedRules[index] = context.Copy<ChromeRule>(original.markupChrome[index]);
            }
            markupChrome = copiedRules == null ? null : StateCopy.FillList<StyledList<ChromeRule>, ChromeRule>(new StyledList<ChromeRule>(), copiedRules);
            richPaste = original.richPaste;
            plainTextPaste = original.plainTextPaste;
            typingMarkup = original.typingMarkup;
            arrowKeyEscape = original.arrowKeyEscape;
        }

        private void __LS_ReplayStateCore(object source, StateCopyContext context)
        {
            TextFormattingBehavior original = (TextFormattingBehavior)source;
            context.ReplayItems<TextShortcut>(Shortcuts, (IReadOnlyList<TextShortcut>)original.shortcuts);
            __LS_Set_markupVisibility(original.markupVisibility);
            context.ReplayItems<ChromeRule>(MarkupChrome, (IReadOnlyList<ChromeRule>)original.markupChrome);
            __LS_Set_richPaste(original.richPaste);
            __LS_Set_plainTextPaste(original.plainTextPaste);
            __LS_Set_typingMarkup(original.typingMarkup);
            __LS_Set_arrowKeyEscape(original.arrowKeyEscape);
        }

        private void __LS_FinishStateCopyCore()
        {
            __LS_InitializeOwnedStateCore();
            __LS_BindStateCollectionsCore();
        }
    }
}

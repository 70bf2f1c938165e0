/*
 * Defines the standard editing commands a text field's menu can offer: cut, copy, paste, paste as
 * plain text, select all, undo, redo, style toggle and clearing formatting. Each class decides
 * IsApplicable from the TextCommandContext's flags and the field's state, and its Execute forwards
 * to one call on context.Editable or context.Selectable. Commands tied to a platform edit action
 * report it through Standard. ToggleStyleCommand is the one that carries state: a style source
 * whose Changed event it relays while nested observation is on.
 */
using System;
using UnityEngine;

namespace BelraLix
{
    /// <summary>Cut the selection to the clipboard.</summary>
    [Serializable]
    [TypeDescription("Cut the selection to the clipboard")]
    public class CutCommand : TextCommand
    {
        internal override StandardEditCommand? Standard => StandardEditCommand.Cut;

        /// <summary>
        /// Cut needs both rights because it removes text and also writes it to the clipboard, so a
        /// read-only field, or one where CanCopy is false, offers no Cut.
        /// </summary>
        public override bool IsApplicable(in TextCommandContext context)
            => context.CanEdit && context.CanCopy;

        public override void Execute(in TextCommandContext context)
            => context.Editable.Cut();

        protected override TextCommand __LS_CreateStateCopyCore() => new CutCommand();
    }

    /// <summary>Copy the selection to the clipboard.</summary>
    [Serializable]
    [TypeDescription("Copy the selection to the clipboard")]
    public class CopyCommand : TextCommand
    {
        internal override StandardEditCommand? Standard => StandardEditCommand.Copy;

        /// <summary>
        /// Copy needs only CanCopy, so it is also offered on a read-only field.
        /// </summary>
        public override bool IsApplicable(in TextCommandContext context)
            => context.CanCopy;

        public override void Execute(in TextCommandContext context)
            => context.Selectable.CopyToClipboard();

        protected override TextCommand __LS_CreateStateCopyCore() => new CopyCommand();
    }

    /// <summary>Paste the clipboard over the selection.</summary>
    [Serializable]
    [TypeDescription("Paste the clipboard over the selection")]
    public class PasteCommand : TextCommand
    {
        internal override StandardEditCommand? Standard => StandardEditCommand.Paste;

        /// <summary>
        /// Paste tests the clipboard rather than the selection, so it can show with a collapsed
        /// caret; an empty clipboard hides it.
        /// </summary>
        public override bool IsApplicable(in TextCommandContext context)
            => context.CanEdit && UniTextClipboard.HasContent();

        /// <summary>
        /// The flag stays false here; PastePlainCommand passes true for its plain-text paste.
        /// </summary>
        public override void Execute(in TextCommandContext context)
            => context.Editable.DispatchPaste(false);

        protected override TextCommand __LS_CreateStateCopyCore() => new PasteCommand();
    }

    /// <summary>
    /// Paste the clipboard's plain text without its formatting. Offered where the clipboard
    /// carries formatting.
    /// </summary>
    [Serializable]
    [TypeDescription("Paste the clipboard's plain text without its formatting")]
    public class PastePlainCommand : TextCommand
    {
        internal override StandardEditCommand? Standard
            => StandardEditCommand.PasteAsPlainText;

        protected override string DefaultTitle => "Paste as plain text";

        /// <summary>
        /// Besides edit rights, this is offered only while the clipboard has formatting that could
        /// be dropped.
        /// </summary>
        public override bool IsApplicable(in TextCommandContext context)
            => context.CanEdit && (context.Editable.ClipboardOffersFormatting());

        public override void Execute(in TextCommandContext context)
            => context.Editable.DispatchPaste(true);

        protected override TextCommand __LS_CreateStateCopyCore() => new PastePlainCommand();
    }

    /// <summary>Select the whole text.</summary>
    [Serializable]
    [TypeDescription("Select the whole text")]
    public class SelectAllCommand : TextCommand
    {
        internal override StandardEditCommand? Standard => StandardEditCommand.SelectAll;

        /// <summary>
        /// The only command in this file that reports KeepsMenu as true.
        /// </summary>
        public override bool KeepsMenu => true;

        /// <summary>
        /// The command is offered only when there is text and the selection is not already all of
        /// it, counted in codepoints. For example, with 10 codepoints a selection of 0..10 hides
        /// it, while 2..10 or a caret at 0..0 shows it. Empty text always hides it.
        /// </summary>
        public override bool IsApplicable(in TextCommandContext context)
        {
            int length = context.Selectable.CodepointCount;
            TextSelection selection = context.Selectable.Selection;
            return length > 0 && (selection.Start != 0 || selection.End != length);
        }

        public override void Execute(in TextCommandContext context)
            => context.Selectable.SelectAll();

        protected override TextCommand __LS_CreateStateCopyCore() => new SelectAllCommand();
    }

    /// <summary>Undo the last edit.</summary>
    [Serializable]
    [TypeDescription("Undo the last edit")]
    public class UndoCommand : TextCommand
    {
        /// <summary>
        /// The command is gated on CanEdit as well as the history, so a read-only field offers no
        /// Undo even when an edit could be undone.
        /// </summary>
        public override bool IsApplicable(in TextCommandContext context)
            => context.CanEdit && context.Editable.CanUndo;

        public override void Execute(in TextCommandContext context)
            => context.Editable.Undo();

        protected override TextCommand __LS_CreateStateCopyCore() => new UndoCommand();
    }

    /// <summary>Redo the last undone edit.</summary>
    [Serializable]
    [TypeDescription("Redo the last undone edit")]
    public class RedoCommand : TextCommand
    {
        /// <summary>
        /// The command is gated the same way as Undo: CanEdit plus the field's redo state.
        /// </summary>
        public override bool IsApplicable(in TextCommandContext context)
            => context.CanEdit && context.Editable.CanRedo;

        public override void Execute(in TextCommandContext context)
            => context.Editable.Redo();

        protected override TextCommand __LS_CreateStateCopyCore() => new RedoCommand();
    }

    /// <summary>
    /// Toggle one of the field's styles on the selection — bold by default. An empty
    /// selection toggles the inherited style, so the choice carries to what is typed next.
    /// </summary>
    [Serializable]
    [TypeDescription("Toggle one of the field's styles on the selection (bold by default)")]
    public partial class ToggleStyleCommand : TextCommand
    {
        /// <summary>
        /// The default is a bold ReferencedStyle. ApplyStyleChange is named as the handler for this
        /// property, so it receives the previous and new source whenever the field is replaced.
        /// </summary>
        [StateProperty("ApplyStyleChange", Owned = true)]
        [SerializeReference, TypeSelector]
        [Tooltip("Style the command toggles, resolved among the styles the field carries.")]
        private IFormatStyleSource style = new ReferencedStyle { Modifier = new BoldModifier() };

        public ToggleStyleCommand() { }

        /// <summary>
        /// The constructor rejects a null style, yet the other members still test style for null
        /// before using it.
        /// </summary>
        public ToggleStyleCommand(string title, IFormatStyleSource style) : base(title)
            => this.style = style ?? throw new ArgumentNullException(nameof(style));

        /// <summary>
        /// The title falls back to the style's Label, then to the base title when the style or its
        /// label is null.
        /// </summary>
        protected override string DefaultTitle => style?.Label ?? base.DefaultTitle;

        /// <summary>
        /// Whether the style can be toggled on this field is left to the style's CanToggle, once
        /// edit rights and a non-null style are confirmed.
        /// </summary>
        public override bool IsApplicable(in TextCommandContext context)
            => context.CanEdit && style != null && style.CanToggle(context.Editable);

        /// <summary>
        /// Unlike IsApplicable, this does not require CanEdit, so it checks Editable for null
        /// itself before asking the style.
        /// </summary>
        public override bool IsActive(in TextCommandContext context)
            => context.Editable != null && style != null && style.IsActive(context.Editable);

        public override void Execute(in TextCommandContext context)
            => style.Toggle(context.Editable);

        /// <summary>
        /// Two toggle commands match when the base test passes and their style sources match each
        /// other.
        /// </summary>
        public override bool Matches(TextCommand command)
            => base.Matches(command) && style != null && style.Matches(((ToggleStyleCommand)command).style);

        /// <summary>
        /// The style's Changed event is hooked or unhooked together with the base's own nested
        /// observation; a null style has nothing to hook.
        /// </summary>
        private protected override void ObserveNested(bool observe)
        {
            base.ObserveNested(observe);

            if (style == null) return;
            if (observe) style.Changed += NestedChangedCallback;
            else style.Changed -= NestedChangedCallback;
        }

        /// <summary>
        /// While observation is on, the callback moves from the dropped source to the new one, so
        /// the old source's events stop reaching this command and the new one's start.
        /// Members.Style is published either way.
        /// </summary>
        private void ApplyStyleChange(IFormatStyleSource previous, IFormatStyleSource current)
        {
            if (IsNestedObserved)
            {
                if (previous != null) previous.Changed -= NestedChangedCallback;
                if (current != null) current.Changed += NestedChangedCallback;
            }

            PublishStateChange(Members.Style);
        }
    }

    /// <summary>
    /// Remove every style from the selection: the style properties of its spans — and the
    /// inherited ones at a collapsed caret — are reset.
    /// </summary>
    [Serializable]
    [TypeDescription("Remove every style from the selection")]
    public class ClearFormattingCommand : TextCommand
    {
        /// <summary>
        /// The command needs only edit rights, not a non-empty selection.
        /// </summary>
        public override bool IsApplicable(in TextCommandContext context) => context.CanEdit;

        public override void Execute(in TextCommandContext context)
            => context.Editable.ClearFormatting();

        protected override TextCommand __LS_CreateStateCopyCore() => new ClearFormattingCommand();
    }
}

using System;
using System.Collections.Generic;
using UnityEngine;

namespace BelraLix
{
	/// <summary>
	/// Captures the widget and its state when a command menu opens. Everything except
	/// <see cref="CaptureSelection"/> works with every control. Field operations live on a <see cref="UniTextEditable"/> —
	/// <see cref="Editable"/> is null outside a field.
	/// </summary>
	public readonly struct TextCommandContext
	{
		public TextCommandContext(UniTextSelectable selectable)
		{
			Selectable = selectable ?? throw new ArgumentNullException(nameof(selectable));
			Editable = selectable.editable;
		}

		/// <summary>The selectable parent: selection and geometry for any control, not only a field.</summary>
		public UniTextSelectable Selectable { get; }

		/// <summary>The field, or null when the control is not a field.</summary>
		public UniTextEditable Editable { get; }

		/// <summary>True when a copy command applies: the selection is not empty and copying is permitted.</summary>
		public bool CanCopy => !Selectable.Selection.IsCollapsed && (Editable == null || Editable.IsCopyAllowed());

		/// <summary>True when the control is a field that is not read-only.</summary>
		public bool CanEdit => Editable != null && !Editable.ReadOnly;

		/// <summary>Captures the selection for <see cref="CapturedSelection.Replace"/>. Requires <see cref="CanEdit"/>.</summary>
		/// <remarks>The captured version rejects a replacement after the field has changed.</remarks>
		public CapturedSelection CaptureSelection()
		{
			// This check guarantees that Editable is non-null when the capture is built below.
			if (!CanEdit)
			{
				throw new System.InvalidOperationException(
					"A selection is captured for replacement only in a field that accepts edits (TextCommandContext.CanEdit).");
			}

			return new CapturedSelection(Editable, Selectable.Selection);
		}
	}

	/// <summary>A selection captured from a <see cref="TextCommandContext"/>. Replacement applies only while the field's version is unchanged.</summary>
	public readonly struct CapturedSelection
	{
		readonly UniTextEditable editable;
		readonly TextSelection selection;
		readonly int version;

		internal CapturedSelection(UniTextEditable editable, TextSelection selection)
		{
			this.editable = editable;
			this.selection = selection;
			// The version is taken at capture time, and Replace compares against it.
			version = editable.Version;
		}

		/// <summary>
		/// Replaces the captured selection with <b>plain text</b>, on a round trip later — typically from a
		/// picker callback. Empty text deletes the selection.
		/// </summary>
		/// <returns>False when the field is gone or changed since the capture — the replacement is
		/// discarded rather than applied at a stale span.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="text"/> is null.</exception>
		public bool Replace(string text)
		{
			if (text == null)
			{
				throw new ArgumentNullException(nameof(text));
			}

			// A default-constructed value has no field and is rejected here, the same as a field
			// edited after the capture.
			if (editable == null || editable.Version != version)
			{
				return false;
			}

			// The captured span is reselected first, so the delete or paste acts on it rather than
			// on the current selection.
			editable.Select(selection.Start, selection.End);
			// Empty text deletes instead of pasting an empty item.
			if (text.Length == 0)
			{
				editable.DeleteSelection("input.paste");
			}
			else
			{
				editable.PasteFromItems(new[] { new ClipboardItem(ClipboardFormat.PlainText, text) });
			}

			return true;
		}
	}

	/// <summary>One entry of a command menu: a command's contribution at its capture moment.</summary>
	public readonly struct TextMenuEntry
	{
		internal TextMenuEntry(TextCommandSource source, int variant, string title, StandardEditCommand? standard, bool keepsMenu, bool isActive, bool isEnabled)
		{
			Source = source;
			Variant = variant;
			Title = title;
			Standard = standard;
			KeepsMenu = keepsMenu;
			IsActive = isActive;
			IsEnabled = isEnabled;
		}

		/// <summary>An entry of a source that is no system command: enabled, not active, closing the menu.</summary>
		internal TextMenuEntry(TextCommandSource source, int variant, string title)
			: this(source, variant, title, null, keepsMenu: false, isActive: false, isEnabled: true) { }

		/// <summary>The command that contributed this entry.</summary>
		public TextCommandSource Source { get; }

		/// <summary>The presented title.</summary>
		public string Title { get; }

		/// <summary>The system command this entry is, when it has no custom title.</summary>
		public StandardEditCommand? Standard { get; }

		/// <summary>True when the menu stays open after running this entry (frozen at capture like the title).</summary>
		public bool KeepsMenu { get; }

		/// <summary>True when the entry presents as active and may be marked so.</summary>
		public bool IsActive { get; }

		/// <summary>False for a presented but unselectable entry.</summary>
		public bool IsEnabled { get; }

		/// <summary>An integer the contribution uses to tell its own entries apart in <see cref="TextCommandSource.RunEntry"/>.</summary>
		internal int Variant { get; }
	}

	/// <summary>
	/// The entries of one menu, with the position of the system block (Cut / Copy / Paste / Select All), or -1.
	/// </summary>
	internal sealed class TextMenuEntries
	{
		internal readonly List<TextMenuEntry> Items = new List<TextMenuEntry>();
		internal int SystemActionsAt = -1;

		internal void Clear()
		{
			Items.Clear();
			// The system block position is reset together with the items, so a reused instance
			// keeps no stale position.
			SystemActionsAt = -1;
		}
	}

	/// <summary>
	/// A value contributing entries to <see cref="UniTextSelectable"/>'s command menu, chosen in a type picker.
	/// A <see cref="TextCommand"/> contributes one entry, an operation on the selection.
	/// </summary>
	/// <seealso cref="TextCommand"/>
	[Serializable]
	[StateHierarchy]
	[StateSource]
	[TypeMenuSuffix("TextCommand", "Command")]
	public abstract class TextCommandSource : IStateChangeSource
	{
		/// <summary>
		/// Being private protected, only types in this assembly can derive directly; other code
		/// derives from TextCommand.
		/// </summary>
		private protected TextCommandSource() { }

		/// <summary>
		/// Contributes this source's entries to a menu capture — one per presented position.
		/// </summary>
		internal abstract void AddEntries(in TextCommandContext context, TextMenuEntries entries);

		/// <summary>Runs the contribution of one of this source's entries.</summary>
		internal abstract void RunEntry(in TextCommandContext context, int variant);

		/// <summary>Raised when a nested value that affects the presented entries changes.</summary>
		internal virtual event Action NestedChanged
		{
			// Sources without nested state ignore subscriptions.
			add { }
			remove { }
		}

		/// <summary>Whether the menu leaves the selection to this source.</summary>
		internal virtual bool HandsOffSelection => false;

		/// <summary>
		/// The event's backing field is kept out of serialization, so subscribers are not
		/// serialized with the command.
		/// </summary>
		[field: NonSerialized]
		public event StateChangedHandler Changed;

		protected void PublishStateChange(StateMember member)
		{
			StateChange change = new StateChange(member);
			PublishStateChange(this, in change);
		}

		protected void PublishStateChange(IStateChangeSource source, in StateChange change)
		{
			Changed?.Invoke(source, in change);
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	internal sealed class HideTitleAttribute : Attribute { }

	/// <summary>
	/// A command that can be placed in a <see cref="UniTextSelectable"/>'s command menu — its <see cref="Title"/>
	/// is an entry of the menu.
	/// </summary>
	/// <remarks>
	/// <para><b>Entries are added to the menu; its structure is not changed.</b> The command's entries sit beside
	/// Cut / Copy / Paste / Select All as additional items in the same menu. An entry without a custom title
	/// carries <see cref="Standard"/> in its <see cref="TextMenuEntry.Standard"/>.</para>
	/// </remarks>
	[Serializable]
	public abstract partial class TextCommand : TextCommandSource
	{
		[SerializeReference, TypeSelector, StateField(nameof(ApplyTitleChange), Owned = true), Tooltip("Menu label: a fixed text, an entry of a localization table, or none for the command's default label. Without a title, the system menus show Cut, Copy, Paste and Select All under their own localized titles.")] ICommandTitle title;

		/// <summary>Runs the command on the selection.</summary>
		public abstract void Execute(in TextCommandContext context);

		protected TextCommand() { }
		protected TextCommand(string title)
		{
			this.title = new FixedCommandTitle(title);
		}

		/// <summary>The menu entry's presented label: the title's text when it has one, otherwise <see cref="DefaultTitle"/>.</summary>
		public virtual string Title
		{
			get
			{
				string custom = title?.Text;
				return string.IsNullOrEmpty(custom) ? DefaultTitle : custom;
			}
		}

		/// <summary>The concrete type's name without the <c>Command</c> suffix, in sentence case:
		/// <c>ExpandCommand</c> → <c>Expand</c>, <c>SelectAllCommand</c> → <c>Select all</c>.</summary>
		protected virtual string DefaultTitle => SentenceCase(GetType().Name, "Command");

		/// <summary>Whether the menu remains open after a run.</summary>
		public virtual bool KeepsMenu => false;

		/// <summary>Whether the command applies to the given state.</summary>
		public virtual bool IsApplicable(in TextCommandContext context) => true;

		/// <summary>Whether the state already yields this command's result, marked in the menu.</summary>
		public virtual bool IsActive(in TextCommandContext context) => false;

		/// <summary>Whether <paramref name="command"/> is an instance of this command's concrete type.</summary>
		public virtual bool Matches(TextCommand command) => GetType().IsInstanceOfType(command);

		/// <summary>The system command this entry presents as when it has no custom title of its own.</summary>
		internal virtual StandardEditCommand? Standard => null;

		[NonSerialized] EventSubscribers<Action> nestedChanged;
		[NonSerialized] Action nestedChangedCallback;
		internal sealed override event Action NestedChanged
		{
			add
			{
				// The title is hooked only when the first subscriber arrives and before it is
				// added, so an unobserved command holds no handler on its title.
				if (!nestedChanged.HasSubscribers)
				{
					ObserveNested(true);
				}

				nestedChanged.Add(value);
			}
			remove
			{
				// An unmatched remove on an empty list returns here, so ObserveNested(false) never
				// unhooks a title that was not hooked.
				if (!nestedChanged.HasSubscribers)
				{
					return;
				}

				nestedChanged.Remove(value);
				// The title is unhooked once the last subscriber leaves, restoring the unobserved
				// state.
				if (!nestedChanged.HasSubscribers)
				{
					ObserveNested(false);
				}
			}
		}

		private protected bool IsNestedObserved => nestedChanged.HasSubscribers;
		/// <summary>
		/// A single cached delegate is reused, so hooking and unhooking do not allocate a new one
		/// each time.
		/// </summary>
		private protected Action NestedChangedCallback => nestedChangedCallback ?? (nestedChangedCallback = RaiseNestedChanged);

		private protected virtual void ObserveNested(bool observe)
		{
			if (title == null)
			{
				return;
			}

			if (observe)
			{
				title.Changed += NestedChangedCallback;
			}
			else
			{
				title.Changed -= NestedChangedCallback;
			}
		}

		private void RaiseNestedChanged() => EventSubscribersInvocation.Invoke(ref nestedChanged);

		/// <summary>Moves the nested observer from the previous title to the current one and publishes the title change.</summary>
		private void ApplyTitleChange(ICommandTitle previous, ICommandTitle current)
		{
			// While unobserved, nothing is moved; ObserveNested hooks whichever title is current
			// when the first subscriber arrives.
			if (IsNestedObserved)
			{
				if (previous != null) previous.Changed -= NestedChangedCallback;
				if (current != null) current.Changed += NestedChangedCallback;
			}

			PublishStateChange(Members.Title);
		}

		internal sealed override void AddEntries(in TextCommandContext context, TextMenuEntries entries)
		{
			bool applicable = IsApplicable(in context);
			// An empty title text counts as no title, the same as in Title, so only untitled
			// entries present as a system command.
			StandardEditCommand? standard = string.IsNullOrEmpty(title?.Text) ? Standard : null;
			// One entry per command, so the variant is always 0. An inapplicable entry is shown
			// disabled and never marked active.
			entries.Items.Add(new TextMenuEntry(this, variant: 0, Title, standard, KeepsMenu, applicable && IsActive(in context), applicable));
		}

		internal sealed override void RunEntry(in TextCommandContext context, int variant)
		{
			// Applicability is checked again at run time because the state may have changed since
			// the menu was captured; an inapplicable run is skipped without notice.
			if (IsApplicable(in context))
			{
				Execute(in context);
			}
		}

		/// <summary>The title from the type name: PascalCase words spaced, acronym and word runs kept whole —
		/// <c>PlainText</c> → <c>Plain text</c>, <c>XMLParser</c> → <c>XML parser</c>.</summary>
		internal static string SentenceCase(string typeName, string suffix)
		{
			// A type named exactly like the suffix keeps its whole name, so "Command" stays
			// "Command" rather than becoming empty.
			int count = typeName.Length > suffix.Length && typeName.EndsWith(suffix, StringComparison.Ordinal)
				? typeName.Length - suffix.Length
				: typeName.Length;
			// The extra 4 only sizes the initial buffer for a few inserted spaces; the builder
			// grows past it.
			var result = new System.Text.StringBuilder(count + 4);
			for (int i = 0; i < count; i++)
			{
				char c = typeName[i];
				// A capital followed by a lowercase letter starts a new word; for "XMLParser" this
				// is true at 'P' only, so the output is "XML parser".
				bool isWordStart = i + 1 < count && char.IsLower(typeName[i + 1]);

				// A space goes before a capital that follows a lowercase letter or starts a word,
				// so "PlainXML" gives "Plain XML" with the acronym kept uppercase. The first
				// character is never lowercased.
				if (i > 0 && char.IsUpper(c) && (char.IsLower(typeName[i - 1]) || isWordStart))
				{
					result.Append(' ');
					result.Append(isWordStart ? char.ToLowerInvariant(c) : c);
				}
				else
				{
					result.Append(c);
				}
			}

			return result.ToString();
		}
	}
}

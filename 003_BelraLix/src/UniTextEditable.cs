using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace BelraLix
{
    /// <summary>
    /// Makes the text beside it an input field. While focused it takes typed text from the Input
    /// System keyboard's text input and keys through the legacy Input: each key goes through the
    /// <see cref="KeyResolver"/> (behaviors turn it into an action), each edit through the
    /// <see cref="InputFilter"/> (behaviors change or reject it) before it is applied to the
    /// text, with undo and redo. Positions are code points of the text's source.
    /// </summary>
    [AddComponentMenu("BelraLix/UniText/UniText Editable")]
    [RequireComponent(typeof(UniTextSelectable))]
    public class UniTextEditable : MonoBehaviour, IInputBehaviorChangeSink, ISelectHandler, IDeselectHandler
    {
        // The keys a field reads each frame it is focused.
        private static readonly KeyCode[] EditingKeys =
        {
            KeyCode.Backspace, KeyCode.Delete, KeyCode.Return, KeyCode.KeypadEnter, KeyCode.Tab, KeyCode.Escape,
            KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.Home, KeyCode.End,
            KeyCode.PageUp, KeyCode.PageDown, KeyCode.Insert, KeyCode.Backslash, KeyCode.F10, KeyCode.Menu,
            KeyCode.A, KeyCode.B, KeyCode.C, KeyCode.I, KeyCode.U, KeyCode.V, KeyCode.X, KeyCode.Y, KeyCode.Z,
        };

        [SerializeField, Tooltip("Refuses every edit; the text can still be selected and copied.")] private bool readOnly;
        [SerializeField, Tooltip("Enter breaks the line instead of submitting.")] private bool multiLine;
        [SerializeField, Tooltip("Most code points the text may hold; 0 for no limit.")] private int characterLimit;
        [SerializeField, Tooltip("Most edits kept for undo.")] private int undoLimit = 100;
        [SerializeReference, Tooltip("Behaviors: keys, filters, validation and formatting.")] private List<InputBehavior> behaviors = new List<InputBehavior>();

        [NonSerialized] private UniTextSelectable selectable;
        [NonSerialized] private readonly List<Edit> undo = new List<Edit>();
        [NonSerialized] private readonly List<Edit> redo = new List<Edit>();
        [NonSerialized] private readonly List<InputBehavior> attached = new List<InputBehavior>();
        [NonSerialized] private ValidationState validation = ValidationState.Valid();
        [NonSerialized] private EditingEndReason? ending;
        [NonSerialized] private bool defocusAfterSubmit;
        [NonSerialized] private char pendingHighSurrogate;
        // The typing context retained at the caret (a style toggled or cleared there, then what is typed under it): the
        // source point typed text goes to and the markup put around it; none (-1) by default, where typed text goes
        // outside a range whose edge the caret stands at. A caret move or another edit drops it.
        [NonSerialized] private int typingAt = -1;
        [NonSerialized] private string typingOpen, typingClose;
        // The x repeated line steps keep, while the caret stays where the last one put it.
        [NonSerialized] private float lineStepX = float.NaN;
        [NonSerialized] private int lineStepCaret = -1;

        private struct Edit
        {
            public int start;
            public string removed, inserted;
            public TextSelection before, after;
        }

        public static UniTextEditable ActiveEditor { get; private set; }
        public static event Action ActiveEditorChanged;

        /// <summary>Turns keys into actions, in order; a resolver sees the action those before it set.</summary>
        public OrderedEvent<KeyResolve> KeyResolver { get; } = new OrderedEvent<KeyResolve>();
        /// <summary>Changes or rejects edits before they are applied, in order.</summary>
        public OrderedEvent<InputEdit> InputFilter { get; } = new OrderedEvent<InputEdit>();

        public event Action TextChanged;
        public event Action<CaretContext> CaretContextChanged;
        public event Action<string> ValueChanged;
        public event Action<EditingEndReason> Defocused;
        public event Action<string> Submitted;
        public event Action Cancelled;
        public event Action<float> FrameTicked;

        public MarkupVisibility MarkupVisibility { get; set; }
        /// <summary>Whether a paste takes a formatted rendering; off by default, a formatting behavior turns it on.</summary>
        public bool RichPaste { get; set; }
        public PlainTextPastePolicy PlainTextPaste { get; set; }
        public TypingMarkupPolicy TypingMarkup { get; set; }
        public bool ArrowKeyEscapesFormatting { get; set; } = true;
        /// <summary>How visible markup characters show; behaviors add and remove their rules.</summary>
        public List<ChromeRule> MarkupChrome { get; } = new List<ChromeRule>();

        public UniTextSelectable Selectable
        {
            get
            {
                if (selectable == null)
                {
                    selectable = GetComponent<UniTextSelectable>();
                    selectable.editable = this;
                }
                return selectable;
            }
        }

        public string Text
        {
            get => Selectable.Text.Text;
            set => SetText(value ?? string.Empty, notify: true);
        }

        /// <summary>Counts the edits applied; a capture of the selection holds while it is unchanged.</summary>
        public int Version { get; private set; }

        public bool ReadOnly { get => readOnly; set => readOnly = value; }
        public bool MultiLine { get => multiLine; set => multiLine = value; }
        public int CharacterLimit { get => characterLimit; set => characterLimit = Math.Max(0, value); }
        public bool IsFocused => ActiveEditor == this;
        public int Caret => Selectable.Selection.End;
        public ValidationState Validation => validation;
        public List<InputBehavior> Behaviors => behaviors;
        public bool CanUndo => undo.Count > 0 && !readOnly;
        public bool CanRedo => redo.Count > 0 && !readOnly;

        public FieldState State => new FieldState(Text.Length == 0, IsFocused, false,
            new LengthLimit(Selectable.CodepointCount, characterLimit), validation);

        /// <summary>The keyboard the first filter asks for.</summary>
        public KeyboardType KeyboardType
        {
            get
            {
                foreach (InputBehavior behavior in attached)
                    if (behavior.IsEnabled && behavior is InputFilterBase filter) return filter.PreferredKeyboardType;
                return KeyboardType.Default;
            }
        }

        public bool IsCopyAllowed() => true;

        /// <summary>Adds the enabled behaviors of type T to the list.</summary>
        public void GetBehaviors<T>(List<T> results) where T : class
        {
            foreach (InputBehavior behavior in attached)
                if (behavior.IsEnabled && behavior is T match) results.Add(match);
        }

        public void AddBehavior(InputBehavior behavior)
        {
            if (behavior == null) throw new ArgumentNullException(nameof(behavior));
            if (behaviors.Contains(behavior)) return;
            behaviors.Add(behavior);
            if (isActiveAndEnabled) Attach(behavior);
        }

        public void RemoveBehavior(InputBehavior behavior)
        {
            if (!behaviors.Remove(behavior)) return;
            if (attached.Remove(behavior)) behavior.Detach();
        }

        public void SetValidation(ValidationState state)
        {
            validation = state;
            RaiseCaretContextChanged();
        }

        /// <summary>Takes the keyboard: the field becomes the active editor.</summary>
        public void Focus()
        {
            if (!isActiveAndEnabled) return;
            if (ActiveEditor != this)
            {
                if (ActiveEditor != null) ActiveEditor.EndEditing(EditingEndReason.Unfocused);
                ActiveEditor = this;
                Keyboard.current.onTextInput += OnTextInput;
                ActiveEditorChanged?.Invoke();
            }
            // Selected in the event system, a press or a move of the selection elsewhere ends the editing.
            EventSystem events = EventSystem.current;
            if (events != null && events.currentSelectedGameObject != gameObject) events.SetSelectedGameObject(gameObject);
        }

        void ISelectHandler.OnSelect(BaseEventData eventData) => Focus();

        void IDeselectHandler.OnDeselect(BaseEventData eventData)
        {
            // A press under a focus guard (a command button, the context menu) leaves the field editing.
            if (eventData is PointerEventData pointer && FocusGuard.Guards(pointer.pointerCurrentRaycast.gameObject)) return;
            EndEditing(EditingEndReason.Unfocused);
        }

        private void RaiseCaretContextChanged() => CaretContextChanged?.Invoke(new CaretContext(Selectable.Selection, validation));

        /// <summary>Lets go of the keyboard, for the reason editing is ending (a plain unfocus otherwise).</summary>
        public void Defocus() => EndEditing(ending ?? EditingEndReason.Unfocused);

        /// <summary>Asked while Submitted runs: the field lets go of the keyboard once the submit is done.</summary>
        public void RequestDefocusAfterSubmit() => defocusAfterSubmit = true;

        private void EndEditing(EditingEndReason reason)
        {
            if (ActiveEditor != this) return;
            ActiveEditor = null;
            Keyboard.current.onTextInput -= OnTextInput;
            Defocused?.Invoke(reason);
            ActiveEditorChanged?.Invoke();
        }

        public void Select(int anchor, int caret) => Selectable.Select(anchor, caret, "select");

        public void SelectAll() => Selectable.SelectAll();

        /// <summary>
        /// Types text at the caret over the selection, as the keyboard or an input method does: at a collapsed caret
        /// where its typing context puts it, in the markup the context holds.
        /// </summary>
        public bool InsertText(string text)
        {
            TextSelection selection = Selectable.Selection;
            if (!selection.IsCollapsed) return ReplaceSelection(text, "input.type");
            bool retained = typingAt >= 0;
            if (!Apply(text ?? string.Empty, retained ? typingAt : Selectable.TypingPoint(selection.End), 0, "input.type",
                    retained ? typingOpen : null, retained ? typingClose : null)) return false;
            // Text typed under a retained context keeps it: what follows goes inside the same markup.
            if (retained) RetainTyping(Caret, null, null);
            return true;
        }

        private void RetainTyping(int at, string open, string close) => (typingAt, typingOpen, typingClose) = (at, open, close);

        /// <summary>
        /// At a collapsed caret, toggles a style for what is typed next: text that would not take it goes inside its
        /// markup open..close; text that would loses it. Then, when the retained markup holds the style, its ranges go
        /// from that markup; when the caret's range edges alone leave the style (a context typed under at its edge), what is
        /// typed goes past the style's ranges around the typed text, inside the markup of the other ranges among them;
        /// else the style's ranges around close before what is typed and open again after it.
        /// </summary>
        internal void ToggleTypingMarkup(UniTextStyle style, string open, string close)
        {
            bool retained = typingAt >= 0;
            int at = retained ? typingAt : Selectable.TypingPoint(Caret);
            string heldOpen = retained ? typingOpen : null, heldClose = retained ? typingClose : null;
            if (!TypesStyled(style)) RetainTyping(at, heldOpen + open, close + heldClose);
            else if (retained && HeldWithout(style, out string keptOpen, out string keptClose)) RetainTyping(at, keptOpen, keptClose);
            else
            {
                bool past = retained && !TypesStyled(style, held: false);
                (string before, string after, int point) = Selectable.MarkupAround(at, style.rule, past);
                RetainTyping(point, before + heldOpen, heldClose + after);
            }
        }

        /// <summary>
        /// Whether text typed at the caret now would take a style: where its typing context puts it, in the markup the
        /// context holds, or, not held, where the caret's range edges put it.
        /// </summary>
        internal bool TypesStyled(UniTextStyle style, bool held = true) => StyleRangesOfTyped(style, held, out _).Count > 0;

        // The style's ranges that would hold text typed at the caret now, in a parse of the source with a character
        // standing for it as TypesStyled puts it; at: the source char where it (and the context's markup) goes.
        private List<ParsedRange> StyleRangesOfTyped(UniTextStyle style, bool held, out int at)
        {
            bool retained = held && typingAt >= 0;
            string source = Text;
            at = UniTextSelectable.CharIndex(source, retained ? typingAt : Selectable.TypingPoint(Caret));
            string before = source.Substring(0, at) + (retained ? typingOpen : null);
            using var buffers = new UniTextBuffers();
            TextProcessor probe = Selectable.Text.ParseOf(before + "\u0001" + (retained ? typingClose : null) + source.Substring(at), buffers);
            return UniTextSelectable.CutRanges(probe, before.Length, before.Length + 1).FindAll(range => probe.RuleOf(range) == style.rule);
        }

        // The retained markup without the tags of the style's ranges it holds around the typed text; false when it holds none.
        private bool HeldWithout(UniTextStyle style, out string open, out string close)
        {
            string held = typingOpen + "\u0001" + typingClose;
            List<ParsedRange> own = StyleRangesOfTyped(style, true, out int at).FindAll(range => range.start >= at && range.end <= at + held.Length);
            var kept = new System.Text.StringBuilder();
            for (int i = 0; i < held.Length; i++)
                if (!own.Exists(range => at + i >= range.start && at + i < range.contentStart || at + i >= range.contentEnd && at + i < range.end)) kept.Append(held[i]);
            string[] parts = kept.ToString().Split('\u0001');
            (open, close) = (parts[0], parts[1]);
            return own.Count > 0;
        }

        public bool DeleteSelection(string userEvent = "input.delete")
            => !Selectable.Selection.IsCollapsed && ReplaceSelection(string.Empty, userEvent);

        public void Cut()
        {
            if (readOnly || Selectable.Selection.IsCollapsed) return;
            Selectable.CopyToClipboard();
            DeleteSelection("input.cut");
        }

        public void Paste() => DispatchPaste(false);

        /// <summary>
        /// Pastes the clipboard over the selection: a field's copied markup as it is, with RichPaste unless plain text is
        /// asked; else the plain text (html and markdown too are taken as plain text: nothing here converts them).
        /// </summary>
        public void DispatchPaste(bool plainText)
        {
            string markup = RichPaste && !plainText ? UniTextClipboard.Provider.GetText(ClipboardFormat.UniText) : null;
            if (!string.IsNullOrEmpty(markup))
            {
                ReplaceSelection(markup, "input.paste");
                return;
            }
            string text = UniTextClipboard.GetText();
            if (!string.IsNullOrEmpty(text)) ReplaceSelection(PastedPlainText(text), "input.paste");
        }

        /// <summary>Pastes the plain rendering of the items over the selection.</summary>
        public void PasteFromItems(ClipboardItem[] items)
        {
            ClipboardWrite write = ClipboardWrite.Partition(items ?? Array.Empty<ClipboardItem>());
            if (write.HasPlain) ReplaceSelection(PastedPlainText(write.Plain.Text), "input.paste");
        }

        /// <summary>Whether the clipboard holds a formatted rendering a rich paste could take.</summary>
        public bool ClipboardOffersFormatting()
            => RichPaste && (UniTextClipboard.Provider.HasFormat(ClipboardFormat.Html) || UniTextClipboard.Provider.HasFormat(ClipboardFormat.Markdown)
                || UniTextClipboard.Provider.HasFormat(ClipboardFormat.UniText));

        /// <summary>
        /// Replaces the selection with its shown text: the markup of the text's styles is taken off. At a collapsed caret
        /// the styles text typed there would inherit are reset: the ranges holding it close before it and open after it.
        /// </summary>
        public void ClearFormatting()
        {
            TextSelection selection = Selectable.Selection;
            if (readOnly || !(Selectable.Text is UniText text)) return;
            if (selection.IsCollapsed)
            {
                // Where the caret's range edges put typed text: past the ranges a retained context typed under ends.
                int at = Selectable.TypingPoint(selection.End);
                (string close, string open, _) = Selectable.MarkupAround(at);
                RetainTyping(at, close, open);
                return;
            }
            using var buffers = new UniTextBuffers();
            var processor = new TextProcessor(buffers);
            processor.Parse(Selectable.GetSelectedSource().AsSpan(), text.StyleList);
            string shown = UniTextSelectable.ShownText(buffers, 0, buffers.codepoints.count);
            if (ReplaceSelection(shown, "format.clear"))
                Selectable.Select(Caret - UniTextSelectable.CountCodepoints(shown), Caret, "format.clear");
        }

        /// <summary>
        /// Shows the markup as the visibility says (Raw shows every tag as typed, RevealActiveRange those of the markup
        /// around the caret or the selection), coloured by the chrome rules, and reparses the text.
        /// </summary>
        public void RefreshMarkup()
        {
            UniTextBase text = Selectable.Text;
            TextSelection selection = Selectable.Selection;
            text.MarkupShownRaw = MarkupVisibility == MarkupVisibility.Raw;
            text.MarkupRevealed = MarkupVisibility == MarkupVisibility.RevealActiveRange ? (selection.Min, selection.Max) : null;
            text.MarkupChrome = MarkupChrome;
            text.SetDirty(UniTextDirty.Text);
        }

        // The tags shown around the caret follow it. A moved caret leaves the typing context and the x of line steps
        // behind; an edit or a step that keeps them sets them again after.
        private void OnSelectionChanged(SelectionChangedArgs args)
        {
            typingAt = lineStepCaret = -1;
            if (MarkupVisibility == MarkupVisibility.RevealActiveRange) RefreshMarkup();
        }

        public bool Undo()
        {
            if (!CanUndo) return false;
            Edit edit = undo[undo.Count - 1];
            undo.RemoveAt(undo.Count - 1);
            Splice(edit.start, edit.inserted, edit.removed);
            redo.Add(edit);
            Selectable.Select(edit.before.Start, edit.before.End, "history.undo");
            Changed();
            return true;
        }

        public bool Redo()
        {
            if (!CanRedo) return false;
            Edit edit = redo[redo.Count - 1];
            redo.RemoveAt(redo.Count - 1);
            Splice(edit.start, edit.removed, edit.inserted);
            undo.Add(edit);
            Selectable.Select(edit.after.Start, edit.after.End, "history.redo");
            Changed();
            return true;
        }

        /// <summary>Runs a key through the resolvers and does what they settle on.</summary>
        public void ProcessKey(NativeKeyCode key, NativeModifiers modifiers)
        {
            // The command menu takes the keys while it shows; Escape hides it. The menu key (or Shift+F10) opens it.
            if (Selectable.IsContextMenuShown)
            {
                if (key == NativeKeyCode.Escape) Selectable.HideContextMenu();
                else Selectable.ContextMenu.HandleKey(key, modifiers);
                return;
            }
            if (key == NativeKeyCode.ContextMenu || (key == NativeKeyCode.F10 && (modifiers & NativeModifiers.Shift) != 0))
            {
                if (Selectable.TryGetContextMenuScreenRect(out Rect caret))
                    Selectable.ShowContextMenu(TextMenuTrigger.Keyboard, new Vector2(caret.xMin, caret.yMin));
                return;
            }
            var resolve = new KeyResolve
            {
                key = key, modifiers = modifiers,
                action = key is NativeKeyCode.Return or NativeKeyCode.KeypadEnter or NativeKeyCode.Tab ? EditAction.Insert : EditAction.None,
            };
            KeyResolver.Invoke(ref resolve);
            switch (resolve.action)
            {
                case EditAction.Ignore: return;
                case EditAction.Submit: Submit(); return;
                case EditAction.InsertNewline: ReplaceSelection("\n", "input.type"); return;
                case EditAction.InsertTab: ReplaceSelection("\t", "input.type"); return;
                case EditAction.Insert:
                    if (key == NativeKeyCode.Tab) return;
                    if (multiLine) ReplaceSelection("\n", "input.type");
                    else Submit();
                    return;
            }
            HandleKey(key, modifiers);
        }

        // The field's own keys: deletion, caret moves (Shift extends), Escape and the shortcuts.
        private void HandleKey(NativeKeyCode key, NativeModifiers modifiers)
        {
            TextSelection selection = Selectable.Selection;
            bool shift = (modifiers & NativeModifiers.Shift) != 0;
            bool primary = (modifiers & PlatformKeySemantics.PrimaryModifier) != 0;
            int count = Selectable.CodepointCount;
            switch (key)
            {
                case NativeKeyCode.Backspace:
                case NativeKeyCode.Delete:
                    bool backward = key == NativeKeyCode.Backspace;
                    string reason = backward ? "input.delete.backward" : "input.delete.forward";
                    if (!selection.IsCollapsed) { ReplaceSelection(string.Empty, reason); return; }
                    // A whole grapheme cluster, or with the primary modifier the text to the word boundary; the markup
                    // between stays, but that of ranges wholly inside. A retained typing context stays at the caret.
                    TextRange removed = Selectable.Step(selection.End, !backward, primary).passed;
                    (int at, string open, string close) context = (typingAt, typingOpen, typingClose);
                    if (removed.length > 0 && Apply(Selectable.MarkupIn(removed), removed.start, removed.length, reason) && context.at >= 0)
                        RetainTyping(Caret, context.open, context.close);
                    return;
                case NativeKeyCode.LeftArrow:
                case NativeKeyCode.RightArrow:
                    bool right = key == NativeKeyCode.RightArrow;
                    // At the edge of the formatting a retained typing context holds, the outward arrow first leaves it:
                    // the caret stays, where text typed next goes by the range edges.
                    int outside = typingAt >= 0 && ArrowKeyEscapesFormatting && modifiers == NativeModifiers.None ? Selectable.TypingPoint(selection.End) : typingAt;
                    if (right ? typingAt < outside : typingAt > outside)
                    {
                        Selectable.Select(outside, outside, "select.keyboard");
                        typingAt = -1;
                        return;
                    }
                    int caret = !shift && !selection.IsCollapsed
                        ? (right ? selection.Max : selection.Min)
                        : Selectable.Step(selection.End, right, primary).caret;
                    Selectable.Select(shift ? selection.Start : caret, caret, "select.keyboard");
                    return;
                case NativeKeyCode.Home:
                case NativeKeyCode.End:
                    // The caret's line edge by the last layout; with the primary modifier (or before a layout) the text's.
                    bool end = key == NativeKeyCode.End;
                    bool lineEnd = false;
                    int edge = (primary ? null : Selectable.LineEdge(selection.End, end, out lineEnd)) ?? (end ? count : 0);
                    Selectable.Select(shift ? selection.Start : edge, edge, "select.keyboard", lineEnd);
                    return;
                case NativeKeyCode.UpArrow:
                case NativeKeyCode.DownArrow:
                case NativeKeyCode.PageUp:
                case NativeKeyCode.PageDown:
                    // A line or a box of lines up or down at the caret's x, which repeated steps keep.
                    bool down = key is NativeKeyCode.DownArrow or NativeKeyCode.PageDown;
                    if (selection.End != lineStepCaret) lineStepX = float.NaN;
                    int line = Selectable.LineStep(selection.End, down, key is NativeKeyCode.PageUp or NativeKeyCode.PageDown, ref lineStepX, out bool stepEnd) ?? (down ? count : 0);
                    Selectable.Select(shift ? selection.Start : line, line, "select.keyboard", stepEnd);
                    lineStepCaret = line;
                    return;
                case NativeKeyCode.Escape:
                    ending = EditingEndReason.Cancelled;
                    try { Cancelled?.Invoke(); }
                    finally { ending = null; }
                    return;
            }
            if (!primary) return;
            switch (key)
            {
                case NativeKeyCode.A: Selectable.SelectAll(); return;
                case NativeKeyCode.C: Selectable.CopyToClipboard(); return;
                case NativeKeyCode.X: Cut(); return;
                case NativeKeyCode.V: Paste(); return;
                case NativeKeyCode.Z: if (shift) Redo(); else Undo(); return;
                case NativeKeyCode.Y: Redo(); return;
            }
        }

        private void Submit()
        {
            defocusAfterSubmit = false;
            ending = EditingEndReason.Submitted;
            try { Submitted?.Invoke(Text); }
            finally { ending = null; }
            if (defocusAfterSubmit)
            {
                defocusAfterSubmit = false;
                EndEditing(EditingEndReason.Submitted);
            }
        }

        /// <summary>
        /// Replaces the selection with text. As typed (typing, pasting, deleting or cutting over it), the markup of the
        /// ranges it cuts stays and the text goes where a caret left there would type it, in the source the deletion
        /// leaves, as one edit; else (a command rewriting the selection's markup) the selection's source goes as it is.
        /// </summary>
        internal bool ReplaceSelection(string text, string reason, bool asTyped = true)
        {
            TextSelection selection = Selectable.Selection;
            if (!asTyped || selection.IsCollapsed) return Apply(text ?? string.Empty, selection.Min, selection.Length, reason);
            string source = Text, kept = Selectable.MarkupIn(new TextRange(selection.Min, selection.Length));
            string left = source.Substring(0, UniTextSelectable.CharIndex(source, selection.Min)) + kept
                + source.Substring(UniTextSelectable.CharIndex(source, selection.Max));
            int keptEnd = selection.Min + UniTextSelectable.CountCodepoints(kept), at = Selectable.TypingPoint(left, selection.Min);
            // The edit spans the selection and the markup up to that point: that markup, the text, the markup past it.
            int start = Math.Min(at, selection.Min), end = Math.Max(at, keptEnd);
            int from = UniTextSelectable.CharIndex(left, start), split = UniTextSelectable.CharIndex(left, at), to = UniTextSelectable.CharIndex(left, end);
            return Apply(text ?? string.Empty, start, end - keptEnd + selection.Max - start, reason,
                left.Substring(from, split - from), left.Substring(split, to - split));
        }

        /// <summary>
        /// Hands the edit through the filters, fits it to the length limit and applies it, the inserted text put between
        /// open and close markup where given, the caret after it: false when read-only, rejected, or left without effect.
        /// </summary>
        private bool Apply(string text, int start, int replaced, string reason, string open = null, string close = null)
        {
            if (readOnly) return false;
            string source = Text;
            var edit = new InputEdit
            {
                text = text, insertCodepointIndex = start, replacedCodepoints = replaced,
                document = new StringDocument(source), caret = -1, Reason = reason,
            };
            InputFilter.Invoke(ref edit);
            if (edit.Rejected) return false;
            string inserted = edit.text ?? string.Empty;
            int insertedCount = UniTextSelectable.CountCodepoints(inserted);
            if (characterLimit > 0)
            {
                int room = characterLimit - (edit.document.CodepointCount - edit.replacedCodepoints);
                if (insertedCount > room)
                {
                    // Past the limit the insertion is cut to the room left; with none left it is refused.
                    if (room <= 0 && insertedCount > 0 && edit.replacedCodepoints == 0) return false;
                    insertedCount = Math.Max(0, room);
                    inserted = inserted.Substring(0, UniTextSelectable.CharIndex(inserted, insertedCount));
                }
            }
            int removeStart = UniTextSelectable.CharIndex(source, edit.insertCodepointIndex);
            string removed = source.Substring(removeStart, UniTextSelectable.CharIndex(source, edit.insertCodepointIndex + edit.replacedCodepoints) - removeStart);
            if (removed.Length == 0 && inserted.Length == 0) return false;
            int caret = edit.insertCodepointIndex + UniTextSelectable.CountCodepoints(open ?? string.Empty)
                + (edit.caret >= 0 ? Math.Min(edit.caret, insertedCount) : insertedCount);
            inserted = open + inserted + close;
            var record = new Edit
            {
                start = edit.insertCodepointIndex, removed = removed, inserted = inserted,
                before = Selectable.Selection, after = new TextSelection(caret, caret),
            };
            Splice(record.start, removed, inserted);
            undo.Add(record);
            if (undo.Count > undoLimit && undoLimit > 0) undo.RemoveAt(0);
            redo.Clear();
            Selectable.Select(caret, caret, reason);
            Changed();
            return true;
        }

        // Replaces the removed text at the code point start with the inserted one.
        private void Splice(int start, string removed, string inserted)
        {
            string source = Text;
            int at = UniTextSelectable.CharIndex(source, start);
            SetText(source.Substring(0, at) + inserted + source.Substring(at + removed.Length), notify: false);
        }

        private void SetText(string value, bool notify)
        {
            typingAt = -1;
            UniTextBase text = Selectable.Text;
            if (text.Text == value) return;
            text.Text = value;
            Version++;
            if (!notify) return;
            // A text set from code starts a new history and keeps the caret inside it.
            undo.Clear();
            redo.Clear();
            int count = Selectable.CodepointCount;
            TextSelection selection = Selectable.Selection;
            Selectable.Select(Math.Min(selection.Start, count), Math.Min(selection.End, count), "set");
            Changed();
        }

        private void Changed()
        {
            TextChanged?.Invoke();
            ValueChanged?.Invoke(Text);
        }

        private void OnTextInput(char character)
        {
            // Control characters come as keys (Enter, Tab, Backspace), not as text. A character outside the BMP comes
            // as two calls: the high surrogate waits for its low one, so the filters see the pair as one insertion.
            if (char.IsControl(character)) return;
            if (char.IsHighSurrogate(character)) { pendingHighSurrogate = character; return; }
            string typed = char.IsLowSurrogate(character) && pendingHighSurrogate != '\0'
                ? new string(new[] { pendingHighSurrogate, character }) : character.ToString();
            pendingHighSurrogate = '\0';
            InsertText(TypingMarkup == TypingMarkupPolicy.Literal ? AsLiteral(typed, typing: true) : typed);
        }

        // Pasted plain text by the policy: Auto parses it while the tags show Raw and keeps it literal otherwise.
        private string PastedPlainText(string text)
        {
            bool parse = PlainTextPaste == PlainTextPastePolicy.Parse
                || (PlainTextPaste == PlainTextPastePolicy.Auto && MarkupVisibility == MarkupVisibility.Raw);
            return parse ? text : AsLiteral(text, typing: false);
        }

        // The text as it reads: a char that could start markup of the text's style rules (typed: complete it) gets
        // the rule's escape prefix, where the rule has one for it, so it stays text.
        private string AsLiteral(string text, bool typing)
        {
            if (!(Selectable.Text is UniText styled)) return text;
            var literal = new System.Text.StringBuilder(text.Length);
            foreach (char c in text)
            {
                foreach (UniTextStyle style in styled.StyleList)
                {
                    ParseRule rule = style?.rule;
                    string triggers = rule == null ? null : typing ? rule.TypingTriggers : rule.MarkupTriggers;
                    if (triggers == null || triggers.IndexOf(c) < 0 || !rule.ProvidesLiteralEscape || !rule.IsEscapable(c)) continue;
                    literal.Append(rule.EscapePrefix);
                    break;
                }
                literal.Append(c);
            }
            return literal.ToString();
        }

        protected virtual void OnEnable()
        {
            Selectable.SelectionChanged += OnSelectionChanged;
            foreach (InputBehavior behavior in behaviors)
                if (behavior != null) Attach(behavior);
        }

        protected virtual void OnDisable()
        {
            EndEditing(EditingEndReason.Unfocused);
            Selectable.SelectionChanged -= OnSelectionChanged;
            foreach (InputBehavior behavior in attached) behavior.Detach();
            attached.Clear();
        }

        private void Attach(InputBehavior behavior)
        {
            attached.Add(behavior);
            behavior.Attach(this, this);
        }

        protected virtual void Update()
        {
            if (ActiveEditor != this) return;
            FrameTicked?.Invoke(Time.deltaTime);
            NativeModifiers modifiers = NativeModifiers.None;
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) modifiers |= NativeModifiers.Shift;
            if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) modifiers |= NativeModifiers.Ctrl;
            if (Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand)) modifiers |= NativeModifiers.Cmd;
            foreach (KeyCode code in EditingKeys)
            {
                if (ActiveEditor != this) return;
                if (Input.GetKeyDown(code) && NativeKeyCodeExtensions.TryFromUnity(code, out NativeKeyCode key)) ProcessKey(key, modifiers);
            }
        }

        void IInputBehaviorChangeSink.BehaviorChanged(InputBehavior behavior, StateMember member) => RaiseCaretContextChanged();
        void IInputBehaviorChangeSink.BehaviorStructureChanged(InputBehavior behavior, StateMember member) => RaiseCaretContextChanged();
        void IInputBehaviorChangeSink.BehaviorNestedChanged(InputBehavior behavior, object nested, StateMember member) => RaiseCaretContextChanged();

        /// <summary>The text as a document of code points, for the filters.</summary>
        private sealed class StringDocument : ITextDocument
        {
            private readonly int[] codepoints;

            public StringDocument(string text)
            {
                var list = new List<int>(text.Length);
                for (int i = 0; i < text.Length; i += char.IsSurrogatePair(text, i) ? 2 : 1)
                    list.Add(char.IsSurrogatePair(text, i) ? char.ConvertToUtf32(text[i], text[i + 1]) : text[i]);
                codepoints = list.ToArray();
            }

            public int CodepointCount => codepoints.Length;
            public int GetCodepointAt(int codepointIndex) => (uint)codepointIndex < (uint)codepoints.Length ? codepoints[codepointIndex] : 0;
        }
    }
}

/*
 * Drives the editable text field as a user would: InputStandIn queues typed text and key presses,
 * and Host.Frame lets the field take them, so most steps are a Type or Keys call followed by
 * asserts on the field's text, caret and selection. Field assembles a UniText with a selectable
 * and an editable component, adds the given behaviors and focuses it, while Proposal feeds filters
 * directly with no field at all. Caret, Select and TextSelection count code points of the source,
 * tags included, while arrow keys and pointer hits move over the shown text, so several tests
 * check how the two map across hidden markup. Further tests cover submit, tab and cancel keys,
 * filters, masks, case transforms, formatting commands, paste policies, localized command titles,
 * validation, touch handles and key-code mapping.
 */
using System.Collections.Generic;
using System.Globalization;
using BelraLix;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.StandIn;
using Xunit;

namespace Tests
{
    /// <summary>UniText's input field on the stand-in host: typing, keys, behaviors, filters, selection and key mapping.</summary>
    public class UniTextEditingTests
    {
        /// <summary>
        /// Builds a 400 by 40 field: a UniText with the shared fonts at 20 units, then a selectable
        /// and an editable component on the same object, in that order. Behaviors are added before
        /// Focus, so they are in place for the first key a test sends.
        /// </summary>
        internal static UniTextEditable Field(params InputBehavior[] behaviors)
        {
            Host.Start();
            var canvas = new GameObject("Canvas", typeof(RectTransform)).AddComponent<Canvas>();
            var go = new GameObject("Field", typeof(RectTransform));
            go.transform.SetParent(canvas.transform, false);
            ((RectTransform)go.transform).sizeDelta = new Vector2(400f, 40f);
            var text = go.AddComponent<UniText>();
            text.FontStack = UniTextComponentTests.Fonts();
            text.FontSize = 20f;
            go.AddComponent<UniTextSelectable>();
            var field = go.AddComponent<UniTextEditable>();
            foreach (InputBehavior behavior in behaviors) field.AddBehavior(behavior);
            field.Focus();
            return field;
        }

        /// <summary>
        /// Queues the text and runs one frame for the field to take it, so all its characters
        /// arrive in that single frame.
        /// </summary>
        static void Type(string text)
        {
            InputStandIn.TypeText(text);
            Host.Frame();
        }

        // Taps the keys together: all go down in one frame and up in the next.
        static void Keys(params string[] keys)
        {
            foreach (string key in keys) InputStandIn.PressKey(key);
            Host.Frame();
            foreach (string key in keys) InputStandIn.ReleaseKey(key);
            // The release frame leaves no key held, so the next call starts clean.
            Host.Frame();
        }

        /// <summary>
        /// A start below 0 means the end of the document, and replaced counts the code points the
        /// insert takes over; Proposal of -12, a minus, 0 and 1, for example, replaces the leading
        /// minus with a new one.
        /// </summary>
        static EditProposal Proposal(string document, string inserted, int start = -1, int replaced = 0)
        {
            var rope = Rope.FromChars(document);
            return new EditProposal(rope, inserted, new TextRange(start < 0 ? rope.CodepointCount : start, replaced));
        }

        [Fact]
        public void Typing_TheKeyboardsTextReachesTheTextCaretAndValueChanged_BackspaceDeletes()
        {
            UniTextEditable field = Field();
            var values = new List<string>();
            // values receives the field's text after each change.
            field.ValueChanged += values.Add;

            Type("Hi!");
            Assert.Equal("Hi!", field.Text);
            Assert.Equal("Hi!", field.Selectable.Text.Text);
            Assert.Equal(3, field.Caret);
            // Though typed in one frame, each character raises ValueChanged on its own.
            Assert.Equal(new[] { "H", "Hi", "Hi!" }, values);

            Keys("backspace");
            Assert.Equal("Hi", field.Text);
            // Backspace removes the character before the caret, and the caret follows it back.
            Assert.Equal(2, field.Caret);
        }

        [Fact]
        public void Keys_ShiftArrowsSelectAndCtrlZYUndoAndRedo()
        {
            UniTextEditable field = Field();
            Type("hello");
            Keys("leftShift", "leftArrow");
            Keys("leftShift", "leftArrow");
            // TextSelection is written anchor first: the anchor stays at 5 and the moving end
            // reaches 3.
            Assert.Equal(new TextSelection(5, 3), field.Selectable.Selection);
            Assert.Equal("lo", field.Selectable.GetSelectedText());

            // Typing over the selection replaces lo with p.
            Type("p");
            Assert.Equal("help", field.Text);
            Keys("leftCtrl", "z");
            Assert.Equal("hello", field.Text);
            // Undo restores the selection along with the text.
            Assert.Equal("lo", field.Selectable.GetSelectedText());
            Keys("leftCtrl", "y");
            Assert.Equal("help", field.Text);
            // Once the only undone edit is redone, there is nothing left to redo.
            Assert.False(field.CanRedo);

            // A plain arrow collapses a selection to its edge.
            Keys("leftCtrl", "a");
            Keys("leftArrow");
            Assert.Equal(new TextSelection(0, 0), field.Selectable.Selection);
        }

        [Fact]
        public void Keys_StepAndDeleteWholeGraphemeClusters_CtrlStepsAndDeletesToWordBoundaries()
        {
            UniTextEditable field = Field();
            // Code points: a 0, e 1, the combining mark 2, b 3, the space 4, then two code points
            // outside the BMP at 5 and 6.
            Type("ae\u0301b \U0001F44D\U0001F3FD");
            // One Backspace removes both of the last two code points, so they count as one
            // cluster.
            Keys("backspace");
            Assert.Equal("ae\u0301b ", field.Text);
            Keys("leftArrow");
            // Two steps left from 5 land on 3, before b.
            Keys("leftArrow");
            Assert.Equal(3, field.Caret);
            Keys("leftArrow");
            // One step left from 3 lands on 1, passing e and its mark together.
            Assert.Equal(1, field.Caret);
            Keys("leftShift", "rightArrow");
            Assert.Equal("e\u0301", field.Selectable.GetSelectedText());

            // Right collapses the selection to its right edge, 3; Ctrl+Right then stops at 4, the
            // end of the word.
            Keys("rightArrow");
            Keys("leftCtrl", "rightArrow");
            Assert.Equal(4, field.Caret);
            Keys("leftCtrl", "backspace");
            // Ctrl+Backspace deletes back to the word's start, leaving only the space.
            Assert.Equal(" ", field.Text);

            // Before the text is analysed again, the field steps by the segmenter over its source.
            field.Text = "\U0001F1E9\U0001F1EAx";
            // ProcessKey runs at once with no frame, so the text just set is not laid out yet;
            // Delete still removes its first two code points as one cluster.
            field.ProcessKey(NativeKeyCode.Delete, NativeModifiers.None);
            Assert.Equal("x", field.Text);
        }

        [Fact]
        public void SubmitKey_EnterSubmitsAndReleasesFocus_ModifierEnterBreaksTheLineOnAPlainEnter()
        {
            // With KeepFocusOnSubmit off, a submit also ends editing.
            var submit = new SubmitKeyBehavior { KeepFocusOnSubmit = false };
            UniTextEditable field = Field(submit);
            var submitted = new List<string>();
            var ended = new List<EditingEndReason>();
            field.Submitted += submitted.Add;
            field.Defocused += ended.Add;
            Type("go");
            Keys("enter");
            Assert.Equal(new[] { "go" }, submitted);
            // Defocused reports why editing ended.
            Assert.Equal(new[] { EditingEndReason.Submitted }, ended);
            Assert.False(field.IsFocused);

            // Under ModifierEnter a plain Enter breaks the line and Ctrl+Enter submits, and focus
            // now stays after a submit.
            submit.Submit = SubmitKey.ModifierEnter;
            submit.KeepFocusOnSubmit = true;
            field.Focus();
            Keys("enter");
            Assert.Equal("go\n", field.Text);
            Keys("leftCtrl", "enter");
            // The second submit carries the text with the newline that the plain Enter typed.
            Assert.Equal(new[] { "go", "go\n" }, submitted);
            Assert.True(field.IsFocused);
        }

        [Fact]
        public void TabAndCancel_TabInsertsATab_EscapeReleasesFocusAsCancelled()
        {
            UniTextEditable field = Field(new TabKeyBehavior(), new DefocusOnCancelBehavior());
            var ended = new List<EditingEndReason>();
            field.Defocused += ended.Add;
            Type("a");
            Keys("tab");
            // With TabKeyBehavior, Tab types a tab character while Shift+Tab types nothing.
            Assert.Equal("a\t", field.Text);
            Keys("leftShift", "tab");
            Assert.Equal("a\t", field.Text);
            Keys("escape");
            // Escape ends editing with the Cancelled reason.
            Assert.Equal(new[] { EditingEndReason.Cancelled }, ended);
            Type("b");
            // Once focus has gone, typed text no longer reaches the field.
            Assert.Equal("a\t", field.Text);
        }

        [Fact]
        public void IntegerFilter_AFieldRefusesALetterAndTakesOnlyALeadingMinus()
        {
            var filter = new IntegerFilter();
            UniTextEditable field = Field(filter);
            Type("4x2-");
            // x is refused anywhere and the minus is refused at the end, so only the digits
            // remain.
            Assert.Equal("42", field.Text);
            // The filter chooses the keyboard: a number pad while no minus is allowed.
            Assert.Equal(KeyboardType.NumberPad, field.KeyboardType);

            filter.AllowNegative = true;
            Keys("home");
            // Home puts the caret at 0, where one minus is taken; the second would come after it
            // at 1, not lead, and is refused.
            Type("-");
            Type("-");
            Assert.Equal("-42", field.Text);
            // With negatives allowed the keyboard offers punctuation too.
            Assert.Equal(KeyboardType.NumbersAndPunctuation, field.KeyboardType);
        }

        [Fact]
        public void Filters_AcceptAndRefuseByTheirRules()
        {
            var integer = new IntegerFilter { AllowNegative = true };
            // At 0 the minus leads and is taken; at 1 it would not lead.
            Assert.True(integer.Allows(Proposal("12", "-", 0)));
            Assert.False(integer.Allows(Proposal("12", "-", 1)));
            // A second minus is refused, but one replacing the existing minus is taken.
            Assert.False(integer.Allows(Proposal("-12", "-", 0)));
            Assert.True(integer.Allows(Proposal("-12", "-", 0, 1)));
            // A character outside 0 to 9 is refused.
            Assert.False(integer.Allows(Proposal("1", "٣")));
            // Deleting everything, an empty insert over both digits, is allowed.
            Assert.True(integer.Allows(Proposal("12", "", 0, 2)));

            var email = new EmailFilter();
            // Dots, a plus, a hyphen and one at sign with text before it all pass.
            Assert.True(email.Allows(Proposal("", "a.b+c@d-e.org")));
            // An at sign with nothing before it, a second at sign, a dot right after the at sign
            // and a space are each refused.
            Assert.False(email.Allows(Proposal("", "@a")));
            Assert.False(email.Allows(Proposal("a@b", "@")));
            Assert.False(email.Allows(Proposal("a@", ".")));
            Assert.False(email.Allows(Proposal("", "a b")));

            var name = new NameFilter();
            // Letters of any script, spaces, hyphens and apostrophes pass; a digit does not.
            Assert.True(name.Allows(Proposal("", "Anne-Marie O'Neil Ёлкин")));
            Assert.False(name.Allows(Proposal("", "R2")));
        }

        [Fact]
        public void NameFilter_ACharacterOutsideTheBmpTypedAsTwoUnitsReachesTheFilterWhole()
        {
            UniTextEditable field = Field(new NameFilter());
            // The first character lies outside the BMP and is typed as two UTF-16 units; it is
            // kept because the filter sees it as one code point, a letter.
            Type("𠮷田");
            Assert.Equal("𠮷田", field.Text);
        }

        [Fact]
        public void DecimalFilter_TakesOneSeparator_PeriodCommaOrTheCulturesOwn()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            try
            {
                // fr-FR writes a comma as its decimal separator; the filter takes a period as
                // well.
                CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("fr-FR");
                var filter = new DecimalFilter();
                Assert.True(filter.Allows(Proposal("3", ",5")));
                Assert.True(filter.Allows(Proposal("3", ".5")));
                // Only one separator is allowed, of either kind.
                Assert.False(filter.Allows(Proposal("3,1", ".")));
                Assert.False(filter.Allows(Proposal("", "1.2.3")));
                // No sign is accepted.
                Assert.False(filter.Allows(Proposal("", "-1")));
                Assert.Equal(KeyboardType.DecimalPad, filter.PreferredKeyboardType);

                // Whatever ar-SA's own separator is, it is taken once, and a period after it is
                // refused as a second.
                CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("ar-SA");
                string separator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
                Assert.True(filter.Allows(Proposal("1", separator)));
                Assert.False(filter.Allows(Proposal("1" + separator, ".")));
            }
            finally
            {
                // CurrentCulture stays changed for the rest of the thread's work, so it is put
                // back in finally, even after a failed assert.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void InputMask_FormatsTypedDigitsAsAPhoneNumberAndBackspaceSkipsLiterals()
        {
            UniTextEditable field = Field(new InputMaskBehavior());
            Type("2085551234");
            // The default mask groups ten digits as a phone number, and the caret ends past the
            // last of the 14 characters.
            Assert.Equal("(208) 555-1234", field.Text);
            Assert.Equal(14, field.Caret);

            field.Text = "";
            Type("208");
            // After the third digit the mask adds the closing bracket and the space at once.
            Assert.Equal("(208) ", field.Text);
            Keys("backspace");
            // Backspace removes the bracket, the space and the 8 before them, leaving the bracket
            // and 20.
            Assert.Equal("(20", field.Text);
        }

        [Fact]
        public void CaseTransform_UpperAndTitleCaseTypedText()
        {
            var transform = new CaseTransformBehavior();
            UniTextEditable field = Field(transform);
            Type("straße");
            // Upper case leaves ß as it is, so the text keeps its six characters.
            Assert.Equal("STRAßE", field.Text);

            field.Text = "";
            // The case setting lives in a private field, set by reflection as a scene load would.
            Serialize(transform, "case", LetterCase.Title);
            Type("ada lovelace-byron");
            // Title case capitalises the first letter of the text and each letter after a space or
            // a hyphen.
            Assert.Equal("Ada Lovelace-Byron", field.Text);
        }

        [Fact]
        public void TextFormatting_CtrlBWrapsTheSelectionInBoldMarkupAndTogglesItOff_CtrlBackslashClears()
        {
            UniTextEditable field = Field(new TextFormattingBehavior());
            var text = (UniText)field.Selectable.Text;
            text.StyleList.Add(new UniTextStyle(new TagRule("b"), new BoldModifier()));
            text.StyleList.Add(new UniTextStyle(new TagRule("i"), new ItalicModifier()));
            text.RefreshStyles();
            Type("make bold");
            // Selects the source range 5 to 9, the word bold.
            field.Select(5, 9);

            Keys("leftCtrl", "b");
            Assert.Equal("make <b>bold</b>", field.Text);
            // The selection grows to cover the tags too: 5 to 16 is the wrapped word, 11 code
            // points.
            Assert.Equal(new TextSelection(5, 16), field.Selectable.Selection);
            Host.Frame();
            // Once laid out, the tags are hidden: 9 shown code points, make bold.
            Assert.Equal(9, text.Buffers.codepoints.count);

            Keys("leftCtrl", "b");
            // Ctrl+B on a bold selection removes the tags and keeps the word selected.
            Assert.Equal("make bold", field.Text);
            Assert.Equal("bold", field.Selectable.GetSelectedText());

            // The wrap is one edit: undo takes it back whole.
            Keys("leftCtrl", "i");
            Assert.Equal("make <i>bold</i>", field.Text);
            Keys("leftCtrl", "z");
            Assert.Equal("make bold", field.Text);

            Keys("leftCtrl", "u");
            // Ctrl+U leaves the text as it is; only b and i have rules on this text.
            Assert.Equal("make bold", field.Text);
            field.Text = "<b>a</b> <i>b</i>";
            field.SelectAll();
            Keys("leftCtrl", "backslash");
            // Ctrl+Backslash on a selection takes out every tag in it.
            Assert.Equal("a b", field.Text);
        }

        /// <summary>
        /// Registers the b tag on the field's text, with RefreshStyles so the rule takes effect.
        /// </summary>
        static void AddBold(UniTextEditable field)
        {
            var text = (UniText)field.Selectable.Text;
            text.StyleList.Add(new UniTextStyle(new TagRule("b"), new BoldModifier()));
            text.RefreshStyles();
        }

        [Fact]
        public void HiddenMarkup_TheCaretStepsOverTagsAndTextTypedAtARangesStartGoesBeforeIt_ADeletionKeepsTheTagsItCuts()
        {
            UniTextEditable field = Field();
            AddBold(field);
            field.Text = "<b>ab</b> cd";
            // Caret at 12, the end of the source, which shown is after d.
            field.Select(12, 12);
            Host.Frame();
            // Four steps left over the shown ab cd land between a and b; the tags cost no steps.
            for (int i = 0; i < 4; i++) Keys("leftArrow");
            Type("Z");
            Assert.Equal("<b>aZb</b> cd", field.Text);
            // A range's edge is outside its formatting: typed at its start, the text goes before the opening tag.
            Keys("leftArrow");
            Keys("leftArrow");
            Type("Y");
            // Two steps back reach the start of the shown text, which is the bold range's edge.
            Assert.Equal("Y<b>aZb</b> cd", field.Text);

            field.Text = "a<b>b c</b>";
            field.Select(11, 11);
            Host.Frame();
            // The two word deletions remove all shown text but keep both tags, including the
            // opening tag the second one crosses.
            Keys("leftCtrl", "backspace");
            Keys("leftCtrl", "backspace");
            Assert.Equal("<b></b>", field.Text);
        }

        [Fact]
        public void TypingContext_CtrlBAtACaretBoldsWhatIsTypedNext_AnOutwardArrowLeavesIt_CtrlBackslashTypesPlainInsideARange()
        {
            UniTextEditable field = Field(new TextFormattingBehavior());
            AddBold(field);
            Type("ac");
            Keys("leftArrow");
            // At a collapsed caret Ctrl+B changes no text; it sets the style of what is typed
            // next.
            Keys("leftCtrl", "b");
            Type("xy");
            // The typed letters land inside a new b range at the caret.
            Assert.Equal("a<b>xy</b>c", field.Text);
            // At the bold range's end the first Right leaves it: the caret stays and what is typed next is plain.
            Keys("rightArrow");
            Type("z");
            // z lands after the closing tag, so it is plain.
            Assert.Equal("a<b>xy</b>zc", field.Text);

            Keys("leftArrow");
            Keys("leftArrow");
            // Two steps left put the caret between x and y, inside the bold range; Ctrl+Backslash
            // there makes the next text plain.
            Keys("leftCtrl", "backslash");
            Type("-");
            // The bold range splits around the plain hyphen.
            Assert.Equal("a<b>x</b>-<b>y</b>zc", field.Text);
        }

        // Types text and taps a key in one frame, before the text is laid out again.
        static void TypeWithKey(string text, string key)
        {
            InputStandIn.TypeText(text);
            InputStandIn.PressKey(key);
            Host.Frame();
            InputStandIn.ReleaseKey(key);
            Host.Frame();
        }

        [Fact]
        public void SelectionEdits_KeepTheTagsOfTheRangesTheSelectionCuts_TypedTextGoesWhereACaretThereTypes()
        {
            UniTextEditable field = Field();
            AddBold(field);
            field.Text = "x <b>ab</b>";
            Host.Frame();
            Keys("home");
            for (int i = 0; i < 3; i++) Keys("leftShift", "rightArrow");
            // Three shifted steps from Home select x, the space and a, with the opening tag lying
            // inside.
            Assert.Equal("x a", field.Selectable.GetSelectedText());
            Keys("delete");
            // Delete removes them, but the opening b tag inside the selection stays to hold the
            // remaining b.
            Assert.Equal("<b>b</b>", field.Text);

            // "b " selected in "<b>ab</b> cd": Backspace, typing and Ctrl+X keep the closing tag, and a typed
            // character goes where a caret there types it, past that tag. Each is one edit.
            field.Text = "<b>ab</b> cd";
            Host.Frame();
            Keys("home");
            Keys("rightArrow");
            Keys("leftShift", "rightArrow");
            Keys("leftShift", "rightArrow");
            Keys("backspace");
            // Backspace removes b and the space but keeps the closing tag.
            Assert.Equal("<b>a</b>cd", field.Text);
            // Undo brings back the selection as well, so the next edit works on the same range.
            Keys("leftCtrl", "z");
            Type("Q");
            Assert.Equal("<b>a</b>Qcd", field.Text);
            Keys("leftCtrl", "z");
            Keys("leftCtrl", "x");
            Assert.Equal("<b>a</b>cd", field.Text);
            // The clipboard gets the shown text, without the tag that stays behind.
            Assert.Equal("b ", GUIUtility.systemCopyBuffer);
        }

        [Fact]
        public void KeysInTheFrameOfTypedText_StepAndDeleteOverTheShownText()
        {
            UniTextEditable field = Field();
            AddBold(field);
            field.Text = "<b>ab</b> cd";
            Host.Frame();
            Keys("leftCtrl", "home");
            TypeWithKey("z", "delete");
            // Delete in the same frame as z removes a, the next shown character, not the tag
            // between them.
            Assert.Equal("z<b>b</b> cd", field.Text);

            field.Text = "<b>ab</b> cd";
            Host.Frame();
            Keys("leftCtrl", "home");
            TypeWithKey("x", "rightArrow");
            // Right steps over a, from 1 to 5, passing the tag: x is 0, the tag 1 to 3, a 4.
            Assert.Equal(5, field.Caret);
        }

        [Fact]
        public void TypingContext_CtrlBTurnsBoldOffAfterTypingAndInsideBold_TheCommandShowsTheStyleTypedTextTakes()
        {
            UniTextEditable field = Field(new TextFormattingBehavior());
            AddBold(field);
            // A standalone command; IsActive reads the field's typing style through a context.
            var bold = new ToggleStyleCommand();
            Type("ab");
            Keys("leftCtrl", "b");
            // Right after Ctrl+B, with nothing typed yet, the typing style already counts as bold.
            Assert.True(bold.IsActive(new TextCommandContext(field.Selectable)));
            Type("cd");
            Keys("leftCtrl", "b");
            Assert.False(bold.IsActive(new TextCommandContext(field.Selectable)));
            Type("ef");
            // Only the letters typed while bold are wrapped.
            Assert.Equal("ab<b>cd</b>ef", field.Text);

            // Inside bold, the bold ranges close before what is typed and open after it; an italic inside stays.
            var text = (UniText)field.Selectable.Text;
            text.StyleList.Add(new UniTextStyle(new TagRule("i"), new ItalicModifier()));
            text.RefreshStyles();
            field.Text = "<b><i>abcd</i></b>";
            // 8 is between b and c: the b tag is 0 to 2, the i tag 3 to 5, a 6 and b 7.
            field.Select(8, 8);
            Host.Frame();
            Keys("leftCtrl", "b");
            Type("X");
            Assert.Equal("<b><i>ab</i></b><i>X</i><b><i>cd</i></b>", field.Text);
        }

        [Fact]
        public void TypingContext_AStyleToggledOffOrClearedAmongOthersGoesAndKeepsTheOthers()
        {
            UniTextEditable field = Field(new TextFormattingBehavior());
            AddBold(field);
            var text = (UniText)field.Selectable.Text;
            text.StyleList.Add(new UniTextStyle(new TagRule("i"), new ItalicModifier()));
            text.RefreshStyles();
            var bold = new ToggleStyleCommand();
            // B and I are Ctrl+B and Ctrl+I, C the Clear command; a question mark asks whether the bold command is on.
            foreach ((string start, int caret, string keys, string expected) in new[]
            {
                ("ab", 2, "BIX BY", "ab<b><i>X</i></b><i>Y</i>"),
                ("ab", 2, "IX BY BW", "ab<i>X<b>Y</b>W</i>"),
                ("ab", 2, "BX IY IW BV", "ab<b>X<i>Y</i>W</b>V"),
                ("ab", 2, "BIB? X", "ab<i>X</i>"),
                ("ab", 2, "BX IBY", "ab<b>X</b><i>Y</i>"),
                ("<b>abcd</b>", 5, "IBI X", "<b>ab</b>X<b>cd</b>"),
                ("ab", 2, "BX CY", "ab<b>X</b>Y"),
            })
            {
                // Each case starts over from its own text and caret, laid out by a frame before
                // the keys.
                field.Text = start;
                field.Select(caret, caret);
                Host.Frame();
                foreach (char key in keys)
                    if (key == 'B' || key == 'I') Keys("leftCtrl", key == 'B' ? "b" : "i");
                    else if (key == 'C') new ClearFormattingCommand().Execute(new TextCommandContext(field.Selectable));
                    else if (key == '?') Assert.False(bold.IsActive(new TextCommandContext(field.Selectable)));
                    else if (key != ' ') Type(key.ToString());
                // For example, BIX BY types X under bold and italic, then Ctrl+B drops bold, so Y
                // keeps only italic.
                Assert.Equal(expected, field.Text);
            }
        }

        [Fact]
        public void LineEnd_AtAWrapTheCaretStaysOnTheLineBefore_ForHomeEndDownAndItsRectangle_AnotherMoveLeavesIt()
        {
            UniTextEditable field = Field();
            ((RectTransform)field.transform).sizeDelta = new Vector2(120f, 100f);
            // MultiLine is on, so the text wraps within the 120 width.
            field.MultiLine = true;
            field.Text = "the quick brown fox jumps over";
            Host.Frame();
            // The first line ends after quick and its space, at code point 10.
            Assert.Equal("the quick ", UniTextComponentTests.Lines((UniText)field.Selectable.Text)[0]);
            Keys("leftCtrl", "home");
            // The rect is read at the start to compare with the one after End.
            field.Selectable.TryGetContextMenuScreenRect(out Rect start);
            Keys("end");
            // 10 is both the end of the first line and the start of the second.
            Assert.Equal(10, field.Caret);
            field.Selectable.TryGetContextMenuScreenRect(out Rect end);
            // Same top, further right: the caret is drawn at the end of the first line, not the
            // start of the second.
            Assert.Equal(start.yMin, end.yMin);
            Assert.True(end.xMin > start.xMin);
            Keys("end");
            Assert.Equal(10, field.Caret);
            Keys("leftShift", "home");
            // Shift+Home reaches 0, so the caret still belonged to the first line.
            Assert.Equal(new TextSelection(10, 0), field.Selectable.Selection);
            Keys("end");
            Keys("downArrow");
            // Down from that end lands on the second line, somewhere from 11 to 20.
            Assert.InRange(field.Caret, 11, 20);

            // A press past a line's last glyph puts the caret at that line's end too; a step away and back leaves it.
            UniTextBase text = field.Selectable.Text;
            TextLine first = text.Buffers.lines[0];
            var data = new PointerEventData(new GameObject("EventSystem").AddComponent<EventSystem>()) { button = PointerEventData.InputButton.Left };
            // x lies 4 units past the first line's last glyph and y at the line's middle, with
            // line values, which grow downward, turned into mesh y through offsetY.
            data.position = text.rectTransform.TransformPoint(new Vector2(text.MeshGenerator.offsetX + first.left + first.width + 4f, text.MeshGenerator.offsetY - (first.top + first.bottom) * 0.5f));
            ((IPointerDownHandler)field.Selectable).OnPointerDown(data);
            Keys("leftShift", "home");
            Assert.Equal(new TextSelection(10, 0), field.Selectable.Selection);
            Keys("end");
            Keys("rightArrow");
            Keys("leftArrow");
            // Right then Left returns to 10, now as the start of the second line, so Shift+End
            // selects that line, brown fox and its space, 10 to 20.
            Keys("leftShift", "end");
            Assert.Equal(new TextSelection(10, 20), field.Selectable.Selection);

            // End on a line that a CR LF ends stops before the pair.
            field.Text = "ab\r\ncd";
            Host.Frame();
            Keys("leftCtrl", "home");
            Keys("end");
            // End stops at 2, before the CR, not between CR and LF.
            Assert.Equal(2, field.Caret);
        }

        [Fact]
        public void Paste_AFieldWithoutTheFormattingBehaviorPastesTheCopiedMarkupsPlainText()
        {
            var formatting = new TextFormattingBehavior();
            UniTextEditable field = Field(formatting);
            AddBold(field);
            field.Text = "<b>b</b> c";
            field.SelectAll();
            // Copied while the formatting behavior is on, so the copy carries the markup.
            Keys("leftCtrl", "c");
            field.RemoveBehavior(formatting);
            Keys("leftCtrl", "v");
            // Without the behavior, paste drops the tags and keeps their text.
            Assert.Equal("b c", field.Text);
        }

        [Fact]
        public void LineKeys_UpDownKeepTheCaretsX_HomeEndGoToTheLinesEdges_CtrlToTheTexts_PageDownByTheLinesTheBoxShows()
        {
            UniTextEditable field = Field();
            ((RectTransform)field.transform).sizeDelta = new Vector2(400f, 50f);
            field.MultiLine = true;
            // The lines hold 0 to 4, 5 to 7 and 8 to 12, with the newlines at 4 and 7.
            field.Text = "abcd\nab\nabcd";
            field.Select(3, 3);
            Host.Frame();
            Keys("downArrow");
            // From column 3, the second line is only 2 long, so Down stops at its end, 7.
            Assert.Equal(7, field.Caret);
            Keys("downArrow");
            // The next Down keeps the remembered column 3: 8 + 3 = 11.
            Assert.Equal(11, field.Caret);
            Keys("home");
            Assert.Equal(8, field.Caret);
            Keys("upArrow");
            Keys("end");
            // Up from 8 reaches the second line, and End puts the caret at its end, 7.
            Assert.Equal(7, field.Caret);
            Keys("leftShift", "upArrow");
            // Shift+Up from column 2 selects back to 2 on the first line.
            Assert.Equal(new TextSelection(7, 2), field.Selectable.Selection);

            Keys("pageDown");
            // From the caret at 2, PageDown moves two lines at column 2 and lands on 10, as the
            // 50-high box shows two lines.
            Assert.Equal(10, field.Caret);
            Keys("leftCtrl", "home");
            Keys("leftCtrl", "leftShift", "end");
            // Ctrl+Shift+End selects from the text's start to its end, 12.
            Assert.Equal(new TextSelection(0, 12), field.Selectable.Selection);
        }

        [Fact]
        public void MarkupPolicies_TheFormattingBehaviorShowsTagsRawWhileEnabledAndGivesTheFieldsOwnBack()
        {
            var formatting = new TextFormattingBehavior { MarkupVisibility = MarkupVisibility.Raw, TypingMarkup = TypingMarkupPolicy.Literal };
            UniTextEditable field = Field();
            var text = (UniText)field.Selectable.Text;
            text.StyleList.Add(new UniTextStyle(new TagRule("b"), new BoldModifier()));
            text.RefreshStyles();
            field.Text = "a <b>b</b>";
            Host.Frame();
            // Without the behavior the tags are hidden: 3 shown code points, a b.
            Assert.Equal(3, text.Buffers.codepoints.count);

            field.AddBehavior(formatting);
            // Adding the behavior hands its settings to the field at once.
            Assert.Equal(MarkupVisibility.Raw, field.MarkupVisibility);
            Assert.True(field.RichPaste);
            Assert.Equal(TypingMarkupPolicy.Literal, field.TypingMarkup);
            Host.Frame();
            // Raw shows the whole source: 10 code points.
            Assert.Equal(10, text.Buffers.codepoints.count);

            // A change of the behavior's setting reaches the field while it is enabled.
            formatting.MarkupVisibility = MarkupVisibility.Hidden;
            Assert.Equal(MarkupVisibility.Hidden, field.MarkupVisibility);

            formatting.Enabled = false;
            // Disabled, the behavior gives back the field's own settings: hidden tags, no rich
            // paste and parsed typing.
            Assert.Equal(MarkupVisibility.Hidden, field.MarkupVisibility);
            Assert.False(field.RichPaste);
            Assert.Equal(TypingMarkupPolicy.Parse, field.TypingMarkup);
            Host.Frame();
            Assert.Equal(3, text.Buffers.codepoints.count);

            // Pasted plain text stays text while the tags are hidden (escaped for the tag rule), unless the policy
            // parses it; typed markup stays text under the literal typing policy.
            field.Text = "";
            UniTextClipboard.SetText("<b>x</b>");
            field.Paste();
            Assert.Equal("\\<b>x\\</b>", field.Text);
            field.Text = "";
            field.PlainTextPaste = PlainTextPastePolicy.Parse;
            field.Paste();
            Assert.Equal("<b>x</b>", field.Text);
            field.TypingMarkup = TypingMarkupPolicy.Literal;
            Type("<");
            // The literal policy escapes the typed less-than sign with a backslash, after the text
            // pasted before.
            Assert.Equal("<b>x</b>\\<", field.Text);
        }

        [Fact]
        public void RevealActiveRange_ShowsTheTagsAroundTheCaretInTheMostSpecificChromeColourAndHidesTheOthers()
        {
            Color grey = new Color(0.5f, 0.5f, 0.5f, 1f), red = new Color(1f, 0f, 0f, 1f);
            var formatting = new TextFormattingBehavior { MarkupVisibility = MarkupVisibility.RevealActiveRange };
            // Grey applies to every tag and red only to the rule with identity tag:b; for the b
            // tags the red rule wins.
            formatting.MarkupChrome.ReplaceAll(new[]
            {
                new ChromeRule { Color = grey }, new ChromeRule { Selector = new ByRule { Identity = "tag:b" }, Color = red },
            });
            UniTextEditable field = Field(formatting);
            var text = (UniText)field.Selectable.Text;
            text.StyleList.Add(new UniTextStyle(new TagRule("b"), new BoldModifier()));
            text.StyleList.Add(new UniTextStyle(new TagRule("i"), new ItalicModifier()));
            text.RefreshStyles();
            field.Text = "<b>ab</b> <i>cd</i>";
            // Reads the colour attribute at a shown index; null means no colour was set there.
            Color32? Colour(int shown) => text.Buffers.GetAttributeData<PooledArrayAttribute<Color32?>>(AttributeKeys.Color)[shown];

            field.Select(4, 4);
            // Caret 4 lies inside the b range: its tags are shown and the i tags stay hidden.
            Host.Frame();
            Assert.Equal("<b>ab</b> cd".Length, text.Buffers.codepoints.count);
            // Index 0 is the first character of the opening b tag, red; index 3 is the a, with no
            // colour.
            Assert.Equal((Color32)red, Colour(0));
            Assert.Null(Colour(3));

            field.Select(14, 14);
            Host.Frame();
            Assert.Equal("ab <i>cd</i>".Length, text.Buffers.codepoints.count);
            // Caret 14 lies inside the i range, so its tags show and the b tags hide; index 3 is
            // the first character of the opening i tag, grey.
            Assert.Equal((Color32)grey, Colour(3));
        }

        [Fact]
        public void CommandTitles_ALocalizedTitleReadsTheSelectedLocalesEntryAndTellsOfItsChange()
        {
            Host.Start();
            // A fresh settings instance for this test, put back to null in finally.
            LocalizationSettings.Instance = ScriptableObject.CreateInstance<LocalizationSettings>();
            try
            {
                LocalizationSettings.SelectedLocale = Locale.CreateLocale("en");
                LocalizedString.SetEntry("Menu", "cut", "en", "Cut out");
                LocalizedString.SetEntry("Menu", "cut", "de", "Ausschneiden");
                var command = new CutCommand();
                // With no localized title the command keeps its own default title.
                Assert.Equal("Cut", command.Title);

                var title = new LocalizedCommandTitle { Entry = new LocalizedString("Menu", "cut") };
                // title is declared on TextCommand, and GetField on a derived type does not return
                // a private field of its base class, so the lookup starts from the base type.
                typeof(TextCommand).GetField("title", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(command, title);
                Assert.Equal("Cut out", command.Title);
                var changes = 0;
                title.Changed += () => changes++;
                LocalizationSettings.SelectedLocale = Locale.CreateLocale("de");
                Assert.Equal("Ausschneiden", command.Title);
                // The test only asks that Changed fired at least once on the switch.
                Assert.True(changes > 0);

                Assert.Throws<System.ArgumentNullException>(() => title.Entry = null);
            }
            finally
            {
                LocalizationSettings.Instance = null;
            }
        }

        /// <summary>
        /// A validator that fails with the message required while the field is empty.
        /// </summary>
        sealed class NotEmpty : InputValidatorBase
        {
            public override ValidationState Validate(UniTextEditable editable) =>
                editable.Text.Length > 0 ? ValidationState.Valid() : ValidationState.Invalid("required");
        }

        [Fact]
        public void AutoValidate_RerunsTheValidatorsWhenTheFieldLosesFocus()
        {
            UniTextEditable field = Field(new NotEmpty(), new AutoValidateBehavior());
            field.Defocus();
            // Losing focus with nothing typed runs the validator and fails.
            Assert.False(field.State.Validation.IsValid);
            Assert.Equal("required", field.Validation.Message);

            field.Focus();
            Type("x");
            // Typing alone does not rerun validation; the state stays invalid until the next
            // defocus.
            Assert.False(field.Validation.IsValid);
            field.Defocus();
            Assert.True(field.Validation.IsValid);
        }

        [Fact]
        public void Selection_ADragAcrossTheLaidOutGlyphsSelectsTheirText()
        {
            UniTextEditable field = Field();
            field.Text = "drag me here";
            Host.Frame();
            UniTextBase text = field.Selectable.Text;

            var events = new GameObject("EventSystem").AddComponent<EventSystem>();
            var data = new PointerEventData(events) { button = PointerEventData.InputButton.Left };
            // Press just inside cluster 5, the m, and drag to cluster 7, the space after me,
            // selecting 5 to 7.
            data.position = ScreenPointBefore(text, 5);
            ((IPointerDownHandler)field.Selectable).OnPointerDown(data);
            data.position = ScreenPointBefore(text, 7);
            ((IDragHandler)field.Selectable).OnDrag(data);

            Assert.Equal("me", field.Selectable.GetSelectedText());
            field.Selectable.SelectAll();
            field.Selectable.CopyToClipboard();
            // Copying the whole selection puts its text on the system clipboard.
            Assert.Equal("drag me here", GUIUtility.systemCopyBuffer);
            field.Selectable.ClearSelection();
            Assert.True(field.Selectable.Selection.IsCollapsed);

            // Under markup the selection counts the source's code points: the drag over the shown "me" selects it
            // past the bold tags.
            ((UniText)text).StyleList.Add(new UniTextStyle(new TagRule("b"), new BoldModifier()));
            ((UniText)text).RefreshStyles();
            field.Text = "<b>drag</b> me here";
            Host.Frame();
            data.position = ScreenPointBefore(text, 5);
            ((IPointerDownHandler)field.Selectable).OnPointerDown(data);
            data.position = ScreenPointBefore(text, 7);
            ((IDragHandler)field.Selectable).OnDrag(data);
            // The two b tags add 7 code points before me, so shown 5 and 7 map to source 12 and
            // 14.
            Assert.Equal(new TextSelection(12, 14), field.Selectable.Selection);
            Assert.Equal("me", field.Selectable.GetSelectedText());
        }

        // A screen point a little inside the left half of the glyph of the cluster.
        internal static Vector2 ScreenPointBefore(UniTextBase text, int cluster)
        {
            // Scans the positioned glyphs for the first one of the cluster; x is 1 unit right of
            // its left edge and y the middle of its line, both turned into mesh space with the
            // generator's offsets, where line values grow downward, and then into world space. A
            // cluster with no glyph throws.
            UniTextBuffers buffers = text.Buffers;
            for (int g = 0; g < buffers.positionedGlyphs.count; g++)
            {
                PositionedGlyph glyph = buffers.positionedGlyphs[g];
                if (glyph.cluster != cluster) continue;
                TextLine line = buffers.lines[glyph.line];
                var local = new Vector2(text.MeshGenerator.offsetX + glyph.left + 1f, text.MeshGenerator.offsetY - (line.top + line.bottom) * 0.5f);
                return text.rectTransform.TransformPoint(local);
            }
            throw new System.InvalidOperationException("no glyph for cluster " + cluster);
        }

        [Fact]
        public void SelectionUI_TouchHandlesComeOncePerRootCanvasAndReportDragsButNotDragEndsAsTaps()
        {
            UniTextEditable field = Field();
            Canvas canvas = field.GetComponentInParent<Canvas>();
            var prefab = new GameObject("Handle", typeof(RectTransform)).AddComponent<SelectionHandleDragger>();
            // With no existing handle, Resolve copies the prefab and parents the copy to the
            // canvas.
            SelectionHandleDragger handle = TouchPresentation<SelectionHandleDragger>.Resolve(null, prefab, canvas);
            Assert.NotSame(prefab, handle);
            Assert.Same(canvas.transform, handle.transform.parent);
            // Given the existing handle, Resolve returns it as it is.
            Assert.Same(handle, TouchPresentation<SelectionHandleDragger>.Resolve(prefab, null, canvas));
            // With neither, there is no handle.
            Assert.Null(TouchPresentation<SelectionHandleDragger>.Resolve(null, null, canvas));

            var taps = 0;
            var drags = new List<Vector2>();
            handle.onTapped += () => taps++;
            handle.onDragged += drags.Add;
            var data = new PointerEventData(new GameObject("EventSystem").AddComponent<EventSystem>())
            { pressPosition = new Vector2(4f, -3f), position = new Vector2(10f, 10f) };
            ((IBeginDragHandler)handle).OnBeginDrag(data);
            // OnBeginDrag takes the grab offset; dragging is set by hand, as an event system sets
            // it during a drag.
            data.dragging = true;
            ((IDragHandler)handle).OnDrag(data);
            ((IEndDragHandler)handle).OnEndDrag(data);
            ((IPointerClickHandler)handle).OnPointerClick(data);
            // The click while dragging was not a tap; the one after, with dragging off, is the
            // only tap counted.
            data.dragging = false;
            ((IPointerClickHandler)handle).OnPointerClick(data);
            // The handle sits at the origin: the grab offset keeps it where it was grabbed.
            Assert.Equal(new[] { new Vector2(6f, 13f) }, drags);
            // The grab offset is the press less the handle's origin, (4, -3), and the drag reports
            // the position less it: (10 - 4, 10 + 3) = (6, 13).
            Assert.Equal(1, taps);
            // The end of the drag clears IsDragging.
            Assert.False(handle.IsDragging);
        }

        [Fact]
        public void KeyMapping_UnityKeysMapToNativeKeysAndClassify()
        {
            Assert.True(NativeKeyCodeExtensions.TryFromUnity(KeyCode.Backslash, out NativeKeyCode key));
            Assert.Equal(NativeKeyCode.Backslash, key);
            Assert.True(NativeKeyCodeExtensions.TryFromUnity(KeyCode.Menu, out key));
            Assert.Equal(NativeKeyCodeExtensions.MaxDelivered, key);
            // Alpha1 has no native code: TryFromUnity returns false and sets None.
            Assert.False(NativeKeyCodeExtensions.TryFromUnity(KeyCode.Alpha1, out key));
            Assert.Equal(NativeKeyCode.None, key);

            // Each letter key from A to Z maps, counts as a letter and is deliverable.
            for (KeyCode letter = KeyCode.A; letter <= KeyCode.Z; letter++)
            {
                Assert.True(NativeKeyCodeExtensions.TryFromUnity(letter, out key));
                Assert.True(NativeKeyCodeExtensions.IsLetter(key), letter.ToString());
                Assert.True(NativeKeyCodeExtensions.IsDeliverable((int)key));
            }
            Assert.False(NativeKeyCodeExtensions.IsLetter(NativeKeyCode.Backslash));
            Assert.False(NativeKeyCodeExtensions.IsDeliverable((int)NativeKeyCode.None));
            Assert.False(NativeKeyCodeExtensions.IsDeliverable(45));
        }

        [Fact]
        public void Errors_AnEditPastTheLengthLimitIsCutOrRefused_AReadOnlyFieldRefusesTyping()
        {
            UniTextEditable field = Field();
            field.CharacterLimit = 4;
            Type("abcdef");
            // Typed past the limit of 4, the extra characters are dropped.
            Assert.Equal("abcd", field.Text);
            // A full field refuses an insert outright, and InsertText reports false.
            Assert.False(field.InsertText("x"));
            field.Select(0, 4);
            Assert.True(field.InsertText("xyz!?"));
            // Replacing all 4 frees the room: 5 characters come in, cut to 4, and the call still
            // reports true.
            Assert.Equal("xyz!", field.Text);

            field.ReadOnly = true;
            Type("q");
            Keys("backspace");
            Assert.Equal("xyz!", field.Text);
            // Read-only, neither typing nor Backspace changes the text, and the field reports
            // nothing to undo.
            Assert.False(field.CanUndo);
        }

        /// <summary>
        /// Sets a private instance field declared on the target's own type, as loading a scene
        /// would.
        /// </summary>
        static void Serialize(object target, string field, object value) =>
            target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(target, value);
    }
}

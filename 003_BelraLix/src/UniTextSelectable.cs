using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace BelraLix
{
    /// <summary>
    /// Lets the text of the <see cref="UniTextBase"/> beside it be selected: a press places the
    /// caret, a drag (Shift+press) extends the selection, through the last layout. Positions are
    /// code points of the text's source.
    /// </summary>
    [AddComponentMenu("BelraLix/UniText/UniText Selectable")]
    [RequireComponent(typeof(UniTextBase))]
    public class UniTextSelectable : MonoBehaviour, IPointerDownHandler, IBeginDragHandler, IDragHandler
    {
        [NonSerialized] internal UniTextEditable editable;
        [NonSerialized] private UniTextBase text;
        [NonSerialized] private TextSelection selection;

        public UniTextBase Text => text != null ? text : text = GetComponent<UniTextBase>();

        public TextSelection Selection => selection;

        public event Action<SelectionChangedArgs> SelectionChanged;

        public int CodepointCount => CountCodepoints(Text.Text);

        public string GetSelectedText()
        {
            string source = Text.Text;
            int start = CharIndex(source, selection.Min);
            return source.Substring(start, CharIndex(source, selection.Max) - start);
        }

        public void SelectAll() => Select(0, CodepointCount, "select.all");

        public void ClearSelection(string userEvent = "select.clear") => Select(selection.End, selection.End, userEvent);

        /// <summary>Selects from anchor to caret, clamped to the text.</summary>
        public void Select(int anchor, int caret, string userEvent = "select")
        {
            int count = CodepointCount;
            var next = new TextSelection(Mathf.Clamp(anchor, 0, count), Mathf.Clamp(caret, 0, count));
            if (next.Start == selection.Start && next.End == selection.End) return;
            TextSelection previous = selection;
            selection = next;
            SelectionChanged?.Invoke(new SelectionChangedArgs(previous, next, userEvent));
        }

        public void CopyToClipboard()
        {
            if (selection.IsCollapsed || (editable != null && !editable.IsCopyAllowed())) return;
            UniTextClipboard.SetText(GetSelectedText());
        }

        /// <summary>The caret position under a screen point.</summary>
        public int HitTest(Vector2 screenPosition, Camera eventCamera)
        {
            RectTransformUtility.ScreenPointToLocalPointInRectangle(Text.rectTransform, screenPosition, eventCamera, out Vector2 local);
            return Mathf.Clamp(Text.GetCaretAtLocalPoint(local), 0, CodepointCount);
        }

        void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            editable?.Focus();
            int caret = HitTest(eventData.position, eventData.pressEventCamera);
            bool extend = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
            Select(extend ? selection.Start : caret, caret, "select.pointer");
        }

        void IBeginDragHandler.OnBeginDrag(PointerEventData eventData) { }

        void IDragHandler.OnDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            Select(selection.Start, HitTest(eventData.position, eventData.pressEventCamera), "select.pointer");
        }

        internal static int CountCodepoints(string source)
        {
            int count = 0;
            for (int i = 0; i < source.Length; i++, count++)
                if (char.IsHighSurrogate(source[i]) && i + 1 < source.Length && char.IsLowSurrogate(source[i + 1])) i++;
            return count;
        }

        /// <summary>The char index of a code point index, the length past the end.</summary>
        internal static int CharIndex(string source, int codepoint)
        {
            int i = 0;
            for (int cp = 0; cp < codepoint && i < source.Length; cp++)
                i += char.IsHighSurrogate(source[i]) && i + 1 < source.Length && char.IsLowSurrogate(source[i + 1]) ? 2 : 1;
            return i;
        }
    }
}

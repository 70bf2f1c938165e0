using System;
using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// A formatting command over one of the styles the field's text carries: the style whose
    /// modifiers hold one of the same type as <see cref="Modifier"/> and whose rule can wrap.
    /// Toggling wraps the selection in that rule's markup, or takes the markup off when the
    /// selection is wrapped in it already; at a collapsed caret it toggles the markup on what is typed next.
    /// </summary>
    [Serializable]
    [TypeDescription("A style of the field, by its modifier")]
    public sealed class ReferencedStyle : IFormatStyleSource
    {
        [SerializeReference, TypeSelector, Tooltip("The modifier whose type picks the style among the field's styles.")]
        private BaseModifier modifier;

        public event Action Changed;

        public BaseModifier Modifier
        {
            get => modifier;
            set
            {
                if (ReferenceEquals(modifier, value)) return;
                modifier = value;
                Changed?.Invoke();
            }
        }

        public string Label => modifier == null ? null : TextCommand.SentenceCase(modifier.GetType().Name, "Modifier");

        public bool CanToggle(UniTextEditable editable) => Resolve(editable) != null;

        /// <summary>At a collapsed caret, whether text typed there would take the style; else whether the selection is wrapped in it.</summary>
        public bool IsActive(UniTextEditable editable)
        {
            UniTextStyle style = Resolve(editable);
            return style != null && (editable.Selectable.Selection.IsCollapsed ? editable.TypesStyled(style) : Wrapped(editable, style, out _, out _, out _));
        }

        public bool Toggle(UniTextEditable editable)
        {
            UniTextStyle style = Resolve(editable);
            TextSelection selection = editable.Selectable.Selection;
            if (style == null) return false;
            if (selection.IsCollapsed)
            {
                if (!Markup(style, out string head, out string tail)) return false;
                editable.ToggleTypingMarkup(style, head, tail);
                return true;
            }
            if (Wrapped(editable, style, out int start, out int end, out string inner))
            {
                editable.Select(start, end);
                if (!editable.ReplaceSelection(inner, "format.toggle", asTyped: false)) return false;
                editable.Select(start, start + UniTextSelectable.CountCodepoints(inner));
                return true;
            }
            string selected = editable.Selectable.GetSelectedSource();
            string wrapped = style.rule.Apply(selected.AsSpan(), null);
            if (!editable.ReplaceSelection(wrapped, "format.toggle", asTyped: false)) return false;
            editable.Select(selection.Min, selection.Min + UniTextSelectable.CountCodepoints(wrapped));
            return true;
        }

        private UniTextStyle Resolve(UniTextEditable editable)
        {
            if (modifier == null || editable == null || !(editable.Selectable.Text is UniText text)) return null;
            foreach (UniTextStyle style in text.StyleList)
            {
                if (style?.rule == null || !style.rule.CanWrap || style.modifiers == null) continue;
                foreach (BaseModifier candidate in style.modifiers)
                    if (candidate != null && candidate.GetType() == modifier.GetType()) return style;
            }
            return null;
        }

        // The style's markup before and after its content; false when its rule does not wrap a sample.
        private static bool Markup(UniTextStyle style, out string head, out string tail)
        {
            const string Marker = "\u0001";
            string sample = style.rule.Apply(Marker.AsSpan(), null);
            int at = sample.IndexOf(Marker, StringComparison.Ordinal);
            head = at < 0 ? null : sample.Substring(0, at);
            tail = at < 0 ? null : sample.Substring(at + 1);
            return at >= 0;
        }

        // Whether the selection is the style's markup with its content, or the content with the
        // markup right around it: gives the whole wrapped span in code points and its content.
        private static bool Wrapped(UniTextEditable editable, UniTextStyle style, out int start, out int end, out string inner)
        {
            start = end = 0;
            inner = null;
            if (style == null || !Markup(style, out string head, out string tail)) return false;
            string source = editable.Text;
            TextSelection selection = editable.Selectable.Selection;
            int min = UniTextSelectable.CharIndex(source, selection.Min), max = UniTextSelectable.CharIndex(source, selection.Max);
            string selected = source.Substring(min, max - min);
            int from, to;
            if (selected.Length >= head.Length + tail.Length && selected.StartsWith(head, StringComparison.Ordinal) && selected.EndsWith(tail, StringComparison.Ordinal))
            {
                from = min;
                to = max;
            }
            else if (min >= head.Length && string.CompareOrdinal(source, min - head.Length, head, 0, head.Length) == 0
                && max + tail.Length <= source.Length && string.CompareOrdinal(source, max, tail, 0, tail.Length) == 0)
            {
                from = min - head.Length;
                to = max + tail.Length;
            }
            else return false;
            inner = source.Substring(from + head.Length, to - from - head.Length - tail.Length);
            start = UniTextSelectable.CountCodepoints(source.Substring(0, from));
            end = start + UniTextSelectable.CountCodepoints(source.Substring(from, to - from));
            return true;
        }
    }
}

using System;

namespace BelraLix
{
    /// <summary>
    /// A behavior that refuses edits before they are applied: each edit reaches <see cref="Allows"/>
    /// as an <see cref="EditProposal"/>, and a refused one is rejected.
    /// </summary>
    [Serializable]
    public abstract class InputFilterBase : InputBehavior
    {
        /// <summary>The on-screen keyboard that suits what the filter accepts.</summary>
        public virtual KeyboardType PreferredKeyboardType => KeyboardType.Default;

        public abstract bool Allows(in EditProposal proposal);

        protected override void OnEnable() => editable.InputFilter.Subscribe(Filter, -100);

        protected override void OnDisable() => editable.InputFilter.Unsubscribe(Filter);

        private void Filter(ref InputEdit edit)
        {
            if (edit.Rejected) return;
            var proposal = new EditProposal(edit.document, edit.text, new TextRange(edit.insertCodepointIndex, edit.replacedCodepoints));
            if (!Allows(in proposal)) edit.Rejected = true;
        }

        /// <summary>Whether the document holds the character outside the range the proposal replaces.</summary>
        protected static bool DocumentContains(in EditProposal proposal, char character)
        {
            ITextDocument document = proposal.Document;
            if (document == null) return false;
            int start = proposal.ReplacedRange.start, end = start + proposal.ReplacedRange.length;
            for (int i = 0, n = document.CodepointCount; i < n; i++)
                if ((i < start || i >= end) && document.GetCodepointAt(i) == character) return true;
            return false;
        }

        /// <summary>
        /// Whether a sign at index of the insertion is a leading one: it lands at the document's
        /// start and the rest of the document holds no sign yet.
        /// </summary>
        protected static bool AcceptsLeadingSign(in EditProposal proposal, int index, char sign)
            => proposal.ReplacedRange.start + index == 0 && !DocumentContains(proposal, sign);
    }
}

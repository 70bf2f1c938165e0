namespace BelraLix
{
    /// <summary>
    /// An edit on its way into a field, handed through the field's input filters: text replaces
    /// replacedCodepoints code points of document at insertCodepointIndex. A filter may change it
    /// or set Rejected. caret is the caret's code point offset into text after the edit, -1 for
    /// its end. Reason names the user event ("input.type", "input.delete.backward", ...).
    /// </summary>
    public struct InputEdit
    {
        public string text;
        public int insertCodepointIndex;
        public int replacedCodepoints;
        public ITextDocument document;
        public int caret;
        public bool Rejected;
        public string Reason;
    }
}

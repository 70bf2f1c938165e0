/*
 * Holds one immutable reading of an input field: whether it is empty, focused or composing IME
 * text, plus its length limit and validation state.
 */
namespace BelraLix
{
    /// <summary>
    /// Snapshot of an input field's state.
    /// </summary>
    public readonly struct FieldState
    {
        public readonly bool IsEmpty;
        public readonly bool IsFocused;
        public readonly bool IsComposing;
        public readonly LengthLimit LengthLimit;
        public readonly ValidationState Validation;

        /// <summary>
        /// Every value is set here, in field order, and cannot change afterwards.
        /// </summary>
        public FieldState(bool isEmpty, bool isFocused, bool isComposing, LengthLimit lengthLimit, ValidationState validation)
        {
            IsEmpty = isEmpty;
            IsFocused = isFocused;
            IsComposing = isComposing;
            LengthLimit = lengthLimit;
            Validation = validation;
        }
    }
}

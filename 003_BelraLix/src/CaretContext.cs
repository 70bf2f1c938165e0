namespace BelraLix
{
    /// <summary>
    /// What a field offers at its caret, handed on with <see cref="UniTextEditable.CaretContextChanged"/>: the selection
    /// and the field's validation state.
    /// </summary>
    public readonly struct CaretContext
    {
        public CaretContext(TextSelection selection, ValidationState validation)
        {
            Selection = selection;
            Validation = validation;
        }

        public TextSelection Selection { get; }

        public ValidationState Validation { get; }
    }
}

namespace BelraLix
{
    /// <summary>The result of a field's validation: valid, or invalid with a message.</summary>
    public readonly struct ValidationState
    {
        public readonly bool IsValid;
        public readonly string Message;

        private ValidationState(bool isValid, string message)
        {
            IsValid = isValid;
            Message = message;
        }

        public static ValidationState Valid() => new ValidationState(true, null);
        public static ValidationState Invalid(string message) => new ValidationState(false, message);
    }
}

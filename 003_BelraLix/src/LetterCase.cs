namespace BelraLix
{
    /// <summary>The case <see cref="CaseTransformBehavior"/> gives typed text.</summary>
    public enum LetterCase
    {
        Upper,
        Lower,
        Title,
    }
}

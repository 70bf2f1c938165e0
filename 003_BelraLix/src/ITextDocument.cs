namespace BelraLix
{
    /// <summary>Read access to a text by code point, as <see cref="Rope"/> offers it.</summary>
    public interface ITextDocument
    {
        int CodepointCount { get; }

        /// <summary>The code point at the index, or 0 past the end.</summary>
        int GetCodepointAt(int codepointIndex);
    }
}

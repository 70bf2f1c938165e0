namespace BelraLix
{
    /// <summary>What a <see cref="ParagraphCache{T}"/> keeps per paragraph; Return hands its pooled arrays back.</summary>
    internal interface IParagraphPayload
    {
        void Return();
    }
}

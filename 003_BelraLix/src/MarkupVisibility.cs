namespace BelraLix
{
    /// <summary>How a field shows its markup tags: Hidden (styled, tags invisible), RevealActiveRange (tags show around the caret), Raw (tags always visible).</summary>
    public enum MarkupVisibility
    {
        Hidden,
        RevealActiveRange,
        Raw,
    }
}

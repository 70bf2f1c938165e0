namespace BelraLix
{
    /// <summary>The edit commands the platforms' own menus know and show under their own titles.</summary>
    public enum StandardEditCommand
    {
        Cut,
        Copy,
        Paste,
        PasteAsPlainText,
        SelectAll,
        Share,
    }
}

namespace BelraLix
{
    /// <summary>Which Enter submits: a bare Enter (Shift+Enter breaks the line) or Ctrl/Cmd+Enter (Enter breaks the line).</summary>
    public enum SubmitKey
    {
        Enter,
        ModifierEnter,
    }
}

namespace BelraLix
{
    /// <summary>
    /// What a key does in a field, as the key resolvers decide: None leaves it to the field's own
    /// keys (arrows, deletion, shortcuts), Ignore swallows it, Insert lets the key insert what it
    /// stands for.
    /// </summary>
    public enum EditAction
    {
        None,
        Ignore,
        Insert,
        InsertNewline,
        InsertTab,
        Submit,
    }
}

namespace BelraLix
{
    /// <summary>A modifier that says which parts of a text's commit its changes touch.</summary>
    public interface IModifierCommitChanges
    {
        UniTextCommitChanges CommitChanges { get; }
    }
}

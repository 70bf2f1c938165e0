namespace BelraLix
{
    /// <summary>How a rule's value combines with the parameter's baseline: replacing it, added to it or multiplying it.</summary>
    public enum ParameterComposition : byte
    {
        Replace,
        Add,
        Multiply,
    }
}

namespace BelraLix
{
    /// <summary>A record that covers the code points First..Last, both inclusive.</summary>
    internal interface ICodePointRange
    {
        int First { get; }

        int Last { get; }
    }
}

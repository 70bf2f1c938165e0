namespace BelraLix;

/// <summary>The vertical rules in one gap between table columns: <c>||</c> gives a count of two.</summary>
internal struct TableVerticalRule
{
    public byte count;
    public bool dashed;
}

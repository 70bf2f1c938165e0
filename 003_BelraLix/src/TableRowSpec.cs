namespace BelraLix;

/// <summary>One table row: the extra space a <c>\\[len]</c> adds below it.</summary>
internal struct TableRowSpec
{
    public LatexLength extraBelow;
    /// <summary>A longtable head row.</summary>
    public bool header;
}

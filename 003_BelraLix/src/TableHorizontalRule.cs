namespace BelraLix;

/// <summary>
/// A horizontal table rule above <see cref="row"/>, spanning <see cref="firstColumn"/> to <see cref="lastColumn"/>
/// (a <see cref="lastColumn"/> of -1 spans the whole table). Thickness, trims and spaces are in ems; a NaN thickness
/// takes the table's default.
/// </summary>
internal struct TableHorizontalRule
{
    public int row;
    public int firstColumn;
    public int lastColumn;
    public float thickness;
    public float trimStart;
    public float trimEnd;
    public float spaceAbove;
    public float spaceBelow;
    public bool dashed;
    public bool takesSpace;
}

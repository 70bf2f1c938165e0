namespace BelraLix;

/// <summary>Where a table cell's content sits in the height of its row.</summary>
internal enum TableCellVerticalAlign : byte
{
    Top = 0,
    Middle = 1,
    Bottom = 2,
    Baseline = 3,
}

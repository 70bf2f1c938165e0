namespace BelraLix
{
    /// <summary>One cell of a parsed table: its grid position and spanning.</summary>
    internal sealed class TableCellSpec
    {
        public TableSpec table;
        public int row;
        public int column;

        /// <summary>
        /// Spans default to 1, so a cell covers only its own grid slot.
        /// </summary>
        public int columnSpan = 1;
        public int rowSpan = 1;

        public bool isCaption;
        public TableCellVerticalAlign rowSpanAlign = TableCellVerticalAlign.Middle;

        /// <summary>
        /// Null unless the cell carries its own column spec.
        /// </summary>
        public TableColumnSpec? spanSpec;
        public TableVerticalRule spanLeftRule;
        public TableVerticalRule spanRightRule;

        public HorizontalAlignment? align;
    }
}

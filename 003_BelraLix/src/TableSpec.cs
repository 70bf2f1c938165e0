/*
 * Holds one parsed table in plain mutable fields with no checks, so callers set and read the
 * columns, rules, rows and layout settings directly.
 */
using System.Collections.Generic;

namespace BelraLix
{
    /// <summary>
    /// One parsed table: its column preamble, rules and rows.
    /// </summary>
    internal sealed class TableSpec
    {
        public TableColumnSpec[] columns;                // one per column, positional
        public TableVerticalRule[] verticalRules;
        public TableHorizontalRule[] horizontalRules;
        public TableRowSpec[] rows;

        public LatexLength? declaredWidth;
        public HorizontalAlignment? placement;
        public LatexLength? cellPadding;

        /// <summary>
        /// Both counts read array lengths, so reading either before columns or rows is assigned
        /// throws a NullReferenceException.
        /// </summary>
        public int ColumnCount => columns.Length;
        public int RowCount => rows.Length;

        public TableCellVerticalAlign verticalPosition = TableCellVerticalAlign.Middle;
        public float arrayStretch = 1f;

        public List<string> warnings;
        public int order;
    }
}

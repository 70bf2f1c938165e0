namespace BelraLix
{
    /// <summary>
    /// How a table column's width and cell alignment are decided: an <see cref="Auto"/> (<c>l</c>/<c>c</c>/<c>r</c>) column carries a horizontal alignment, while other column kinds take a declared width.
    /// </summary>
    internal struct TableColumnSpec
    {
        public TableColumnKind kind;
        /// <summary>
        /// Nullable. Auto always sets it; other kinds may leave it null.
        /// </summary>
        public HorizontalAlignment? align;
        public TableCellVerticalAlign verticalAlign;

        public LatexLength width;
        public float flexWeight;
        public float padStart;           // NaN when unspecified
        public float padEnd;             // NaN when unspecified

        /// <summary>
        /// Padding starts as NaN rather than 0, so an explicit zero stays distinct from no value.
        /// The width is not set here.
        /// </summary>
        public static TableColumnSpec Auto(HorizontalAlignment align) => new TableColumnSpec
        {
            kind = TableColumnKind.Auto,
            align = align,
            verticalAlign = TableCellVerticalAlign.Baseline,
            padStart = float.NaN,
            padEnd = float.NaN
        };
    }
}

namespace BelraLix
{
    /// <summary>The style changes fitting may make besides the font size: letter spacing in ems (negative tightens).</summary>
    public struct FitBudgets
    {
        public float trackingEm;

        /// <summary>No change.</summary>
        public static FitBudgets Identity => default;
    }
}

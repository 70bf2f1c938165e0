namespace BelraLix
{
    /// <summary>How a context menu item shows while its command does not apply.</summary>
    public enum UnavailableMenuItem
    {
        /// <summary>Left out of the menu.</summary>
        Hide = 0,
        /// <summary>Shown, but cannot be chosen.</summary>
        Disable = 1,
    }
}

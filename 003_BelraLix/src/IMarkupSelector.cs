namespace BelraLix
{
    /// <summary>
    /// Picks markup: the parse rule and the modifier a style pairs. Of several selectors that
    /// match, the one of highest specificity decides.
    /// </summary>
    public interface IMarkupSelector
    {
        int Specificity { get; }

        bool Matches(ParseRule rule, BaseModifier modifier);
    }
}

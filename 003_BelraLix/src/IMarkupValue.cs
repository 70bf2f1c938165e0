namespace BelraLix
{
    /// <summary>A value written to and read from one token of markup, such as a tag's parameter.</summary>
    public interface IMarkupValue
    {
        string ToToken();

        void FromToken(string token);
    }
}

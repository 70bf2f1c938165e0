namespace BelraLix
{
    /// <summary>
    /// A modifier that shows media in place of a self-closing tag: the text processor puts an object
    /// replacement character (U+FFFC) there, one cluster the media takes the place of.
    /// </summary>
    internal interface IInlineMediaModifier
    {
    }
}

namespace BelraLix
{
    /// <summary>What a range means to a screen reader.</summary>
    public enum TextSemanticRole : byte
    {
        None,
        Link,
        Button,
        Mention,
        Heading,
        Code,
        Emphasis,
        Image,
    }
}

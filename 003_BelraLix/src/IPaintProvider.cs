namespace BelraLix
{
    /// <summary>
    /// What provides paints by reference (<see cref="PaintRef"/>). No file calls a member of it: property values carry
    /// a provider as it is.
    /// </summary>
    public interface IPaintProvider
    {
    }
}

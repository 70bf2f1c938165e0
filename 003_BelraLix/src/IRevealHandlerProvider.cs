namespace BelraLix
{
    /// <summary>Gives the reveal handler a reveal runs with; every <see cref="RevealHandler"/> gives itself.</summary>
    public interface IRevealHandlerProvider
    {
        RevealHandler Handler { get; }
    }
}

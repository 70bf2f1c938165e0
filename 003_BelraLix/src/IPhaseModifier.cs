namespace BelraLix
{
    /// <summary>A modifier animated over time: the text redraws its mesh every frame while one is active.</summary>
    public interface IPhaseModifier
    {
        bool IsAnimating { get; }
    }
}

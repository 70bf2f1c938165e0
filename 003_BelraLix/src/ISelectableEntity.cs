namespace BelraLix
{
    /// <summary>A piece of a text's selection UI (a magnifier, a handle) that lives while it is attached to a text.</summary>
    public interface ISelectableEntity
    {
        void Attach(UniTextBase owner);
        void Detach();
    }
}

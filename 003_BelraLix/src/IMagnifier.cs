using UnityEngine;

namespace BelraLix
{
    /// <summary>A loupe over the text at a screen position, shown while a caret or handle is dragged.</summary>
    public interface IMagnifier
    {
        void Show(Vector2 position);
        void Hide();
        void UpdatePosition(Vector2 position);
    }
}

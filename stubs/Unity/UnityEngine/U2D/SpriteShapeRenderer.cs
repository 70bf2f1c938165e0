// Stand-in for UnityEngine.U2D.SpriteShapeRenderer (Unity engine 2D sprite shape module); written from Unity's
// documentation and this project's callers, not Unity's code. The renderer of a sprite shape; it draws nothing.
namespace UnityEngine.U2D
{
    public sealed class SpriteShapeRenderer : Renderer { }
}

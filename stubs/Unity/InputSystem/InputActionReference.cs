// Stand-in for UnityEngine.InputSystem.InputActionReference (Unity Input System package); written from Unity's
// documentation and this project's callers, not Unity's code. An asset that names one action, as a component's
// serialized reference to it.
namespace UnityEngine.InputSystem
{
    public class InputActionReference : ScriptableObject
    {
        InputAction m_Action;

        /// <summary>The action referred to.</summary>
        public InputAction action => m_Action;

        /// <summary>Refers to the action.</summary>
        public void Set(InputAction action) => m_Action = action;
    }
}

// Stand-in for UnityEngine.InputSystem.UI.InputSystemUIInputModule (Unity Input System package); written from Unity's
// documentation and this project's callers, not Unity's code. The Input System's UI input module keeps its actions
// asset and the references to the actions it reads UI input from; in the stand-in it processes no input.
using UnityEngine.EventSystems;

namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : BaseInputModule
    {
        /// <summary>The asset whose actions the module uses.</summary>
        public InputActionAsset actionsAsset { get; set; }

        public InputActionReference point { get; set; }
        public InputActionReference leftClick { get; set; }
        public InputActionReference rightClick { get; set; }
        public InputActionReference middleClick { get; set; }
        public InputActionReference scrollWheel { get; set; }
        public InputActionReference move { get; set; }
        public InputActionReference submit { get; set; }
        public InputActionReference cancel { get; set; }
        public InputActionReference trackedDevicePosition { get; set; }
        public InputActionReference trackedDeviceOrientation { get; set; }

        public override void Process() { }
    }
}

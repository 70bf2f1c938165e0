/*
 * Starts the host and builds an event system, whose input module the settings switch to BelraLix,
 * and a canvas. It then runs three demos in turn: a click on an Interactable, a custom mesh visual
 * under a rect mask, and Tab inside a focus scope. Every input performed through InputStandIn is
 * followed by Host.Frame, so each press, release or pointer move is handled in its own frame
 * before the next, and the printed lines show what Core reported between them.
 */
using System;
using BelraLix;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace Examples
{
    /// <summary>
    /// BelraLix Core on the Unity stand-in: an Interactable clicked through the BelraLix input module, a custom
    /// CanvasVisual under a rect mask, and Tab moving focus within a focus scope. Prints what Core did.
    /// </summary>
    public static class Program
    {
        /// <summary>A custom visual: one quad over its rect.</summary>
        sealed class Panel : CanvasVisual
        {
            /// <summary>
            /// Created on the first vertex rebuild and reused afterwards; Clear drops the previous
            /// geometry before the new quad is set.
            /// </summary>
            Mesh mesh;

            protected override Material DefaultMaterial => BelraLixMaterials.Ui(BelraLixSurfaceTier.Base);

            /// <summary>
            /// The two flags act separately: a vertex rebuild does not reassign the material, and a
            /// material rebuild does not touch the mesh.
            /// </summary>
            protected override void Rebuild(bool vertices, bool material)
            {
                if (vertices)
                {
                    mesh ??= new Mesh { name = "Panel" };
                    Rect r = DrawBounds;
                    mesh.Clear();
                    // The corners of DrawBounds in order bottom-left, top-left, top-right,
                    // bottom-right; triangles 0-1-2 and 2-3-0 cover the quad.
                    mesh.SetVertices(new[] { new Vector3(r.xMin, r.yMin), new Vector3(r.xMin, r.yMax), new Vector3(r.xMax, r.yMax), new Vector3(r.xMax, r.yMin) });
                    mesh.SetTriangles(new[] { 0, 1, 2, 2, 3, 0 }, 0);
                    CanvasGeometry.SetMesh(CanvasRenderer, mesh);
                }
                if (material) CanvasRenderer.SetMaterial(MaterialForRendering, 0);
            }
        }

        public static void Main()
        {
            // Runs before any GameObject is created.
            Host.Start();

            // The settings asset switches the scene's Input System UI module for the BelraLix module.
            BelraLixSettings.SetInstance(ScriptableObject.CreateInstance<BelraLixSettings>());
            var events = new GameObject("EventSystem").AddComponent<BelraLixEventSystem>();
            // The map name and the action names form the paths "UI/Point" and "UI/Click" that
            // InputStandIn.Perform uses below.
            InputActionMap ui = ScriptableObject.CreateInstance<InputActionAsset>().AddActionMap("UI");
            var module = events.gameObject.AddComponent<InputSystemUIInputModule>();
            module.actionsAsset = ui.asset;
            module.point = Reference(ui.AddAction("Point"));
            module.leftClick = Reference(ui.AddAction("Click", InputActionType.Button));
            module.move = Reference(ui.AddAction("Navigate"));
            // Set only after the module has its actions assigned.
            BelraLixSettings.UseBelraLixInputModule = true;

            var canvas = new GameObject("Canvas", typeof(RectTransform)).AddComponent<Canvas>();
            canvas.gameObject.AddComponent<GraphicRaycaster>();

            // An Interactable, clicked through the module.
            var play = Place<Interactable>(canvas.transform, "Play", new Vector2(300f, 200f), new Vector2(200f, 80f));
            play.gameObject.AddComponent<Image>();
            play.StatesChanged += states => Console.WriteLine("Play states: " + states);
            play.Clicked += _ => Console.WriteLine("Play clicked");
            Host.Frame();
            Console.WriteLine("input module: " + events.currentInputModule.GetType().Name);
            // Point over Play, press, release, then point away; the handlers above print any state
            // change and the click as they happen.
            InputStandIn.Perform("UI/Point", new Vector2(300f, 200f));
            Host.Frame();
            InputStandIn.Perform("UI/Click");
            Host.Frame();
            InputStandIn.Release("UI/Click");
            Host.Frame();
            InputStandIn.Perform("UI/Point", new Vector2(900f, 900f));
            Host.Frame();

            // A custom visual under a rect mask with padding: clipped to the padded rect, culled once outside it.
            var mask = Place<BelraLixRectMask>(canvas.transform, "Mask", new Vector2(200f, 500f), new Vector2(200f, 100f));
            // The x and z components are 10, and the others are 0.
            mask.Padding = new Vector4(10f, 0f, 10f, 0f);
            // Zero anchored position places the 50 by 50 panel at the mask's anchor; moving it to
            // x 300 takes it past the mask's 200-unit width.
            var panel = Place<Panel>(mask.transform, "Panel", Vector2.zero, new Vector2(50f, 50f));
            Host.Frame();
            Console.WriteLine("panel clip rect: " + panel.CanvasRenderer.clipRect + ", culled: " + panel.CanvasRenderer.cull);
            ((RectTransform)panel.transform).anchoredPosition = new Vector2(300f, 0f);
            Host.Frame();
            Console.WriteLine("panel moved out, culled: " + panel.CanvasRenderer.cull);

            // Tab within a focus scope: the dialog's buttons in hierarchy order, never the Play button outside it.
            var dialog = Place<RectTransform>(canvas.transform, "Dialog", new Vector2(800f, 200f), new Vector2(400f, 200f));
            Place<Interactable>(dialog, "Ok", new Vector2(-100f, 0f), new Vector2(100f, 50f)).gameObject.AddComponent<Image>();
            Place<Interactable>(dialog, "Cancel", new Vector2(100f, 0f), new Vector2(100f, 50f)).gameObject.AddComponent<Image>();
            FocusNavigation.EnterScope(dialog);
            FocusNavigation.FocusChanged += focused => Console.WriteLine("focus: " + (focused != null ? focused.name : "none"));
            // Three Tab presses over two buttons show where focus goes after the last one.
            for (int i = 0; i < 3; i++)
            {
                InputStandIn.PressKey("tab");
                Host.Frame();
                InputStandIn.ReleaseKey("tab");
                Host.Frame();
            }
            // Leaves the scope entered above.
            FocusNavigation.ExitScope(dialog);
        }

        /// <summary>
        /// The module's action fields take references, so each action is wrapped in a new
        /// InputActionReference.
        /// </summary>
        static InputActionReference Reference(InputAction action)
        {
            var reference = ScriptableObject.CreateInstance<InputActionReference>();
            reference.Set(action);
            return reference;
        }

        static T Place<T>(Transform parent, string name, Vector2 at, Vector2 size) where T : Component
        {
            var go = new GameObject(name, typeof(RectTransform));
            // worldPositionStays false keeps the object's local layout under its parent.
            go.transform.SetParent(parent, false);
            var rect = (RectTransform)go.transform;
            rect.anchoredPosition = at;
            rect.sizeDelta = size;
            // Looking up T first lets T be RectTransform, which the object already has, as the
            // Dialog call uses.
            return go.GetComponent<T>() ?? go.AddComponent<T>();
        }
    }
}

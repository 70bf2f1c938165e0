/*
 * Exercises the BelraLix event system, raycasters, input module, interaction states and focus
 * navigation by building scenes in code, running the host frame by frame and asserting on hit
 * order, selection and state flags. Most tests start from Scene, which wires a Unity UI module to
 * an action map named UI and switches the BelraLix module on. Elements come from Element, which
 * puts an image under a parent. Input reaches the module only through those actions, fed by
 * PointAt and Click or through keys. Each fed input is followed by Host.Frame, since the module
 * reads input only when a frame runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using BelraLix;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>BelraLix Core's event system, raycasters, input module, interaction states and focus navigation, on
    /// the stand-in host with input fed through the Input System actions the module reads.</summary>
    public class BelraLixInputTests
    {
        /// <summary>
        /// A scene as a project using BelraLix has it: the settings asset with the BelraLix module switched on, a
        /// BelraLix event system that a scene set up with the Input System's UI module (which the settings replace),
        /// and an overlay canvas with a graphic raycaster. One frame runs, so the event system takes its module.
        /// </summary>
        static Canvas Scene(out BelraLixEventSystem events)
        {
            Host.Start();
            BelraLixSettings.SetInstance(ScriptableObject.CreateInstance<BelraLixSettings>());
            events = new GameObject("EventSystem").AddComponent<BelraLixEventSystem>();
            // The map is named UI and its actions Point, Click, Navigate and so on, because
            // PointAt, Click and the tests address them as "UI/Point", "UI/Click" and
            // "UI/Navigate"; renaming one here breaks those paths.
            InputActionMap ui = ScriptableObject.CreateInstance<InputActionAsset>().AddActionMap("UI");
            var standard = events.gameObject.AddComponent<InputSystemUIInputModule>();
            standard.actionsAsset = ui.asset;
            // The module's action slots take InputActionReference values, so every action is
            // wrapped by Reference before it is assigned.
            standard.point = Reference(ui.AddAction("Point"));
            standard.leftClick = Reference(ui.AddAction("Click", InputActionType.Button));
            standard.rightClick = Reference(ui.AddAction("RightClick", InputActionType.Button));
            standard.middleClick = Reference(ui.AddAction("MiddleClick", InputActionType.Button));
            standard.scrollWheel = Reference(ui.AddAction("ScrollWheel"));
            standard.move = Reference(ui.AddAction("Navigate"));
            standard.submit = Reference(ui.AddAction("Submit", InputActionType.Button));
            standard.cancel = Reference(ui.AddAction("Cancel", InputActionType.Button));
            // The switch is flipped only after the standard module has all its actions. The
            // settings test then finds that module disabled and listed in the BelraLix module's
            // replacedModules.
            BelraLixSettings.UseBelraLixInputModule = true;

            var canvas = new GameObject("Canvas", typeof(RectTransform)).AddComponent<Canvas>();
            canvas.gameObject.AddComponent<GraphicRaycaster>();
            Host.Frame();
            return canvas;
        }

        static InputActionReference Reference(InputAction action)
        {
            // A new reference asset is created for each action, and Set points it at that action
            // within its map.
            var reference = ScriptableObject.CreateInstance<InputActionReference>();
            reference.Set(action);
            return reference;
        }

        /// <summary>An image under the parent (the canvas, by default), centred at the given point of it, with a
        /// component of type T (the image itself when T is Image).</summary>
        static T Element<T>(Transform parent, string name, Vector2 at, Vector2 size) where T : Component
        {
            var go = new GameObject(name, typeof(RectTransform));
            // Passing false keeps the parent's space, so the anchoredPosition and sizeDelta set
            // below are in the parent's terms, not world terms.
            go.transform.SetParent(parent, false);
            var rect = (RectTransform)go.transform;
            rect.anchoredPosition = at;
            rect.sizeDelta = size;
            var image = go.AddComponent<Image>();
            // When the Image already is a T, it is returned as is. Otherwise T is added beside it,
            // so every element has a graphic for a graphic raycaster to hit.
            return image as T ?? go.AddComponent<T>();
        }

        static void PointAt(float x, float y)
        {
            // The frame after the perform lets the module read the new position, so hover has
            // settled by the time PointAt returns.
            InputStandIn.Perform("UI/Point", new Vector2(x, y));
            Host.Frame();
        }

        static void Click()
        {
            // The press and the release each get their own frame. The interactable test shows the
            // click is raised on the release frame, not on the press.
            InputStandIn.Perform("UI/Click");
            Host.Frame();
            InputStandIn.Release("UI/Click");
            Host.Frame();
        }

        [Fact]
        public void EventSystem_RanksOverlappingCanvasesBySortOrder()
        {
            // No Scene here: the test calls the static Raycast directly, without running a frame
            // or an input module.
            Host.Start();
            var events = new GameObject("EventSystem").AddComponent<BelraLixEventSystem>();
            Image Layer(string name, int order)
            {
                // Each layer is its own canvas with a graphic raycaster and one 200 by 200 image
                // at its origin, so one pointer can hit both.
                var canvas = new GameObject(name, typeof(RectTransform)).AddComponent<Canvas>();
                canvas.sortingOrder = order;
                canvas.gameObject.AddComponent<GraphicRaycaster>();
                return Element<Image>(canvas.transform, name + " Image", Vector2.zero, new Vector2(200f, 200f));
            }

            Image front = Layer("Front", 5);
            Image back = Layer("Back", 0);
            var hits = new List<RaycastResult>();
            // Both images are centred at (0, 0) and span 100 each way, so (10, 10) lies inside
            // both.
            var pointer = new PointerEventData(events) { position = new Vector2(10f, 10f) };

            BelraLixEventSystem.Raycast(pointer, hits);
            // Front (order 5) ranks ahead of Back (order 0). The second raycast below shows that
            // the ranking follows sortingOrder and not the order in which the canvases were made.
            Assert.Equal(new[] { front.gameObject, back.gameObject }, hits.Select(hit => hit.gameObject));

            front.canvas.sortingOrder = -1;
            // The same list is passed again, and the assertion expects exactly two entries, so
            // Raycast refills hits rather than appending to it.
            BelraLixEventSystem.Raycast(pointer, hits);
            Assert.Equal(new[] { back.gameObject, front.gameObject }, hits.Select(hit => hit.gameObject));
        }

        /// <summary>
        /// Sign is a world pointer target that claims a hit at every local point and is always
        /// visible, so only its sorting order and distance decide where it ranks.
        /// </summary>
        sealed class Sign : MonoBehaviour, IWorldPointerTarget
        {
            public int order;
            public bool RaycastTarget => true;
            public bool IsVisible => true;
            public GameObject HitObject => gameObject;
            public RectTransform Rect => (RectTransform)transform;
            public int SortingLayerID => 0;
            /// <summary>
            /// The order is read through this property at raycast time, so Place can set the field
            /// after OnEnable has already registered the sign.
            /// </summary>
            public int SortingOrder => order;
            public bool IsHitAt(Vector2 local) => true;
            /// <summary>
            /// Registering on enable and unregistering on disable is how the WorldPointerRaycaster
            /// finds signs; a disabled sign drops out of the hits.
            /// </summary>
            void OnEnable() => WorldPointerTargets.Register(this);
            void OnDisable() => WorldPointerTargets.Unregister(this);
        }

        [Fact]
        public void WorldAndPhysicsRaycasters_RankSortingOrderFirstAndTheNearerHitOtherwise()
        {
            Host.Start();
            var events = new GameObject("EventSystem").AddComponent<BelraLixEventSystem>();
            var camera = new GameObject("Camera").AddComponent<Camera>();
            // The camera keeps the default rotation, so it looks along +z from z -10 toward the
            // ball (-5), the near sign (0) and the far sign (5).
            camera.transform.position = new Vector3(0f, 0f, -10f);
            camera.gameObject.AddComponent<WorldPointerRaycaster>();
            camera.gameObject.AddComponent<BelraLixPhysicsRaycaster>();
            Sign Place(string name, float z, int order)
            {
                var sign = new GameObject(name, typeof(RectTransform)).AddComponent<Sign>();
                sign.transform.position = new Vector3(0f, 0f, z);
                sign.order = order;
                return sign;
            }

            Sign near = Place("Near", 0f, 0);
            Sign far = Place("Far", 5f, 2);
            // The SphereCollider keeps its default radius of 0.5 and is centred at z -5.
            var ball = new GameObject("Ball").AddComponent<SphereCollider>();
            ball.transform.position = new Vector3(0f, 0f, -5f);
            var hits = new List<RaycastResult>();

            // The pointer sits at the centre of the screen, so the ray runs down the z axis
            // through all three objects.
            BelraLixEventSystem.Raycast(new PointerEventData(events) { position = new Vector2(Screen.width / 2f, Screen.height / 2f) }, hits);

            // The far sign sorts above the rest; of the two in the same order the ball is nearer.
            Assert.Equal(new[] { far.gameObject, ball.gameObject, near.gameObject }, hits.Select(hit => hit.gameObject));
            Assert.Equal(4.2f, hits[1].distance, 3);
            // The hit lands on the sphere's near face: its centre at -5 less the 0.5 radius gives
            // -5.5.
            Assert.Equal(-5.5f, hits[1].worldPosition.z, 3);
        }

        [Fact]
        public void Interactable_ClickedThroughTheInputModuleIsHoveredPressedAndRestsAgain()
        {
            Canvas canvas = Scene(out BelraLixEventSystem events);
            var button = Element<Interactable>(canvas.transform, "Button", new Vector2(300f, 200f), new Vector2(200f, 100f));
            int clicks = 0;
            button.Clicked += _ => clicks++;
            // The single frame run by Scene has already made the BelraLix module current.
            Assert.IsType<BelraLixInputModule>(events.currentInputModule);

            PointAt(300f, 200f);
            Assert.True(button.States.Has(InteractionStates.Hovered));
            Assert.False(button.States.Has(InteractionStates.Pressed));

            // The button is pressed and held without a release, so the state in the middle of a
            // click can be checked before Clicked fires.
            InputStandIn.Perform("UI/Click");
            Host.Frame();
            Assert.True(button.IsPressed);
            Assert.True(button.States.Has(InteractionStates.Pressed) && button.States.Has(InteractionStates.Focused));
            // Focus that came with a press is not shown as keyboard focus.
            Assert.False(button.States.Has(InteractionStates.FocusVisible));
            Assert.Equal(0, clicks);

            InputStandIn.Release("UI/Click");
            Host.Frame();
            Assert.Equal(1, clicks);
            Assert.False(button.States.Has(InteractionStates.Pressed));
            Assert.True(button.States.Has(InteractionStates.Hovered));

            // Moving the pointer away clears hover, but the press leaves the button selected.
            PointAt(900f, 900f);
            Assert.False(button.States.Has(InteractionStates.Hovered));
            Assert.Same(button.gameObject, events.currentSelectedGameObject);
        }

        [Fact]
        public void FocusNavigation_TabGoesInHierarchyOrderAndAnArrowToTheNearest()
        {
            Canvas canvas = Scene(out BelraLixEventSystem events);
            // In the hierarchy: Left, Far, Middle; on the screen, from left to right: Left, Middle, Far.
            var left = Element<Interactable>(canvas.transform, "Left", new Vector2(0f, 0f), new Vector2(100f, 50f));
            // Far is made before Middle although it lies further right. This splits hierarchy
            // order (Tab) from screen distance (arrow keys).
            var far = Element<Interactable>(canvas.transform, "Far", new Vector2(600f, 0f), new Vector2(100f, 50f));
            var middle = Element<Interactable>(canvas.transform, "Middle", new Vector2(300f, 0f), new Vector2(100f, 50f));

            // Tab from nothing focused enters the first stop, then goes on; Shift+Tab goes back.
            void Key(string key)
            {
                // A key is pressed and released with a frame after each, the same pattern Click
                // uses for the click action.
                InputStandIn.PressKey(key);
                Host.Frame();
                InputStandIn.ReleaseKey(key);
                Host.Frame();
            }
            Key("tab");
            Assert.Same(left.gameObject, events.currentSelectedGameObject);
            // A second Tab goes to Far, the next element in the hierarchy, not to Middle, the next
            // one on screen.
            Key("tab");
            Assert.Same(far.gameObject, events.currentSelectedGameObject);
            // Shift is held across the whole Tab press and release, then let go with a frame of
            // its own, so Tab is read as Shift+Tab.
            InputStandIn.PressKey("leftShift");
            Key("tab");
            InputStandIn.ReleaseKey("leftShift");
            Host.Frame();
            Assert.Same(left.gameObject, events.currentSelectedGameObject);
            // A focus reached by keyboard shows FocusVisible, unlike the focus that came with a
            // press in the click test.
            Assert.True(left.States.Has(InteractionStates.FocusVisible));

            // Right from Left, through the module's move action, lands on the nearest: Middle, not Far.
            InputStandIn.Perform("UI/Navigate", new Vector2(1f, 0f));
            // Navigate is set to (1, 0), one step right, and is released afterwards with a frame
            // of its own.
            Host.Frame();
            InputStandIn.Release("UI/Navigate");
            Host.Frame();
            Assert.Same(middle.gameObject, events.currentSelectedGameObject);
            Assert.True(middle.IsFocused && middle.States.Has(InteractionStates.FocusVisible));
            Assert.False(left.IsFocused);
        }

        [Fact]
        public void PointerRouting_ABlockingProfileStopsHoverAtItsTargetAndAHoverProfileLetsTheClickThrough()
        {
            Canvas canvas = Scene(out _);
            var button = Element<Interactable>(canvas.transform, "Button", new Vector2(300f, 200f), new Vector2(200f, 100f));
            int clicks = 0;
            button.Clicked += _ => clicks++;
            // Drawn after the button, so on top of it.
            var cover = Element<PointerRouting>(canvas.transform, "Cover", new Vector2(300f, 200f), new Vector2(400f, 300f));
            int coverEntered = 0;
            // The count shows whether the cover's own trigger hears the pointer enter.
            cover.gameObject.AddComponent<BelraLixEventTrigger>().Add(TriggerEvent.PointerEnter).Action.AddListener(_ => coverEntered++);

            cover.Profile = new PointerRoutingProfileRef("blocker");
            PointAt(300f, 200f);
            Click();
            Assert.Equal(0, coverEntered);
            Assert.False(button.States.Has(InteractionStates.Hovered));
            // With the blocker profile, the cover's trigger hears no enter, and the button gets
            // neither hover nor the click.
            Assert.Equal(0, clicks);

            // Hover Through: the cover hears hover and lets it and the buttons on to the button below.
            cover.Profile = new PointerRoutingProfileRef("hover");
            // A point 10 to the right is still over both the cover and the button.
            PointAt(310f, 200f);
            Assert.Equal(1, coverEntered);
            Assert.True(button.States.Has(InteractionStates.Hovered));
            Click();
            Assert.Equal(1, clicks);
        }

        [Fact]
        public void Settings_SwapTheStandardModuleForTheBelraLixModuleAndBack()
        {
            Scene(out BelraLixEventSystem events);
            var standard = events.GetComponent<InputSystemUIInputModule>();
            var module = events.GetComponent<BelraLixInputModule>();
            // After the one frame run by Scene, the standard module is disabled and the BelraLix
            // module has taken its place.
            Assert.False(standard.enabled);
            Assert.Same(module, events.currentInputModule);
            Assert.Equal(new BaseInputModule[] { standard }, module.replacedModules);

            BelraLixSettings.UseBelraLixInputModule = false;
            // Turning the switch off takes effect on the next frame.
            Host.Frame();
            Assert.True(standard.enabled);
            // The module is compared with == null, which goes through Unity's object equality and
            // so is true once the component has been destroyed.
            Assert.True(module == null);
            Assert.Same(standard, events.currentInputModule);
        }

        [Fact]
        public void EventTrigger_HearsPressesWithinItAndItsStateEdges()
        {
            Canvas canvas = Scene(out _);
            var menu = Element<Interactable>(canvas.transform, "Menu", new Vector2(300f, 200f), new Vector2(400f, 300f));
            var heard = new List<string>();
            var trigger = menu.gameObject.AddComponent<BelraLixEventTrigger>();
            // PressWithin listeners receive the pointer data, and its pointerPress names the
            // element that was actually pressed.
            trigger.Add(TriggerEvent.PressWithin).Action.AddListener(data => heard.Add("within " + ((PointerEventData)data).pointerPress.name));
            // Each state trigger carries a spec with the state names to watch: entering Pressed
            // here and leaving Hovered on the next line.
            trigger.Add(TriggerEvent.StateEntered, new InteractionStateSpec(new[] { "Pressed" }, null)).Action.AddListener(_ => heard.Add("pressed"));
            trigger.Add(TriggerEvent.StateExited, new InteractionStateSpec(new[] { "Hovered" }, null)).Action.AddListener(_ => heard.Add("left"));
            // The item is a child at the menu's centre: 100 by 50 inside the menu's 400 by 300.
            var item = Element<Interactable>(menu.transform, "Item", Vector2.zero, new Vector2(100f, 50f));
            int itemClicks = 0;
            item.Clicked += _ => itemClicks++;

            // A press on the item is a press within the menu; the menu itself is not pressed.
            PointAt(300f, 200f);
            // The item takes the click, so the menu hears only "within Item" and never enters
            // Pressed.
            Click();
            Assert.Equal(1, itemClicks);
            Assert.Equal(new[] { "within Item" }, heard);

            // A press on the menu beside the item presses the menu.
            PointAt(450f, 200f);
            Click();
            PointAt(900f, 900f);
            // Trace: pressing the menu fires "pressed", then "within Menu" for that press, and
            // moving to (900, 900) takes hover off the menu, which fires "left".
            Assert.Equal(new[] { "within Item", "pressed", "within Menu", "left" }, heard);
        }

        [Fact]
        public void InteractionStates_RefuseASixtyFifthName()
        {
            // The registry is process-wide, so this runs in a fresh load of Core and the other tests keep their room.
            var context = new AssemblyLoadContext(nameof(InteractionStates_RefuseASixtyFifthName), isCollectible: true);
            try
            {
                // A second copy of the Core assembly is loaded, and its InteractionStates type is
                // reached only through reflection, so registering states here leaves the copy the
                // other tests use untouched.
                Type states = context.LoadFromAssemblyPath(typeof(InteractionStates).Assembly.Location).GetType(typeof(InteractionStates).FullName);
                MethodInfo register = states.GetMethod(nameof(InteractionStates.Register));
                // The same list object is read again after each register call, and the counts
                // asserted later reflect those calls.
                var names = (IReadOnlyList<string>)states.GetProperty(nameof(InteractionStates.Names)).GetValue(null);
                // The loop registers new names from the current count up to Capacity. The
                // assertion of 64 after it means Capacity is 64.
                for (int i = names.Count; i < InteractionStates.Capacity; i++) register.Invoke(null, new object[] { "State " + i });
                Assert.Equal(64, names.Count);

                // Reflection wraps the exception thrown inside Register in a
                // TargetInvocationException, so the real type is checked on InnerException.
                var refused = Assert.Throws<TargetInvocationException>(() => register.Invoke(null, new object[] { "One Too Many" }));
                Assert.IsType<InvalidOperationException>(refused.InnerException);
                Assert.Equal(64, names.Count);
                // A name already held is still handed out at capacity.
                object hovered = register.Invoke(null, new object[] { "Hovered" });
                // Registering Hovered, a name already held, returns its existing state with Id 1
                // instead of throwing, even though the registry is full.
                Assert.Equal(1, (int)hovered.GetType().GetField(nameof(InteractionState.Id)).GetValue(hovered));
            }
            finally
            {
                // The load context is collectible, so unloading it in finally drops the second
                // copy even when an assertion fails.
                context.Unload();
            }
        }

        [Fact]
        public void CanvasGroup_ThatIsNotInteractableDisablesTheControlAndOneThatBlocksNoRaycastsHidesIt()
        {
            Canvas canvas = Scene(out BelraLixEventSystem events);
            var panel = new GameObject("Panel", typeof(RectTransform));
            panel.transform.SetParent(canvas.transform, false);
            CanvasGroup group = panel.AddComponent<CanvasGroup>();
            // The button sits under the CanvasGroup's panel, so the group's flags reach it.
            var button = Element<Interactable>(panel.transform, "Button", Vector2.zero, new Vector2(200f, 100f));
            int clicks = 0;
            button.Clicked += _ => clicks++;

            group.interactable = false;
            Assert.False(button.IsInteractable);
            Assert.True(button.States.Has(InteractionStates.Disabled));
            PointAt(10f, 10f);
            Click();
            Assert.Equal(0, clicks);
            Assert.False(button.States.Has(InteractionStates.Hovered));
            // A non-interactable control refuses focus: Focus returns false and nothing is
            // selected.
            Assert.False(button.Focus());
            Assert.Null(events.currentSelectedGameObject);

            group.interactable = true;
            Assert.False(button.States.Has(InteractionStates.Disabled));
            // No new PointAt is needed: the pointer is still at (10, 10) over the button, and only
            // the group's flag has changed.
            Click();
            Assert.Equal(1, clicks);

            // With blocksRaycasts off, the button is no longer hit, so it loses hover and clicks.
            group.blocksRaycasts = false;
            PointAt(12f, 10f);
            Click();
            Assert.False(button.States.Has(InteractionStates.Hovered));
            Assert.Equal(1, clicks);
        }
        [Fact]
        public void PointerKind_ComesFromTheModulesDataTheInputSystemsPointerTypeOrTheUguiPointerId()
        {
            Canvas canvas = Scene(out BelraLixEventSystem events);
            var button = Element<Interactable>(canvas.transform, "Button", Vector2.zero, new Vector2(200f, 100f));
            var kinds = new List<PointerKind>();
            button.gameObject.AddComponent<BelraLixEventTrigger>().Add(TriggerEvent.PointerDown).Action
                .AddListener(data => kinds.Add(BelraLixCore.GetPointerKind((PointerEventData)data)));
            PointAt(10f, 10f);
            Click();
            // A click fed through the UI actions reports Mouse.
            Assert.Equal(new[] { PointerKind.Mouse }, kinds);

            // For the Input System's data, a Pen device yields Pen, MouseOrPen without a device
            // yields Mouse, and Touch yields Touch.
            Assert.Equal(PointerKind.Pen, BelraLixCore.GetPointerKind(new ExtendedPointerEventData(events) { pointerType = UIPointerType.MouseOrPen, device = new Pen() }));
            Assert.Equal(PointerKind.Mouse, BelraLixCore.GetPointerKind(new ExtendedPointerEventData(events) { pointerType = UIPointerType.MouseOrPen }));
            Assert.Equal(PointerKind.Touch, BelraLixCore.GetPointerKind(new ExtendedPointerEventData(events) { pointerType = UIPointerType.Touch }));
            // Plain uGUI data falls back to the pointer id: 0, as a touch id, yields Touch, and
            // -1, the left mouse button's id, yields Mouse.
            Assert.Equal(PointerKind.Touch, BelraLixCore.GetPointerKind(new PointerEventData(events) { pointerId = 0 }));
            Assert.Equal(PointerKind.Mouse, BelraLixCore.GetPointerKind(new PointerEventData(events) { pointerId = -1 }));
            Assert.Throws<ArgumentNullException>(() => BelraLixCore.GetPointerKind(null));
        }

        [Fact]
        public void PointerForward_AnEventTriggerThatDoesNotAnswerAClickHandsItToItsParent()
        {
            Canvas canvas = Scene(out _);
            var card = Element<Interactable>(canvas.transform, "Card", new Vector2(300f, 200f), new Vector2(400f, 300f));
            int cardClicks = 0;
            card.Clicked += _ => cardClicks++;
            // The label is an image with a trigger that starts with a PointerEnter binding only.
            var label = Element<BelraLixEventTrigger>(card.transform, "Label", Vector2.zero, new Vector2(100f, 50f));
            int entered = 0;
            label.Add(TriggerEvent.PointerEnter).Action.AddListener(_ => entered++);

            PointAt(300f, 200f);
            Click();
            Assert.Equal(1, entered);
            // The label hears the enter, but having no click binding, it forwards the click, and
            // the parent card counts it.
            Assert.Equal(1, cardClicks);

            // Bound to clicks itself, the trigger keeps them.
            int labelClicks = 0;
            label.Add(TriggerEvent.PointerClick).Action.AddListener(_ => labelClicks++);
            // The pointer is still over the label from the PointAt above, so this click goes to
            // the label's new binding and the card's count stays at 1.
            Click();
            Assert.Equal(1, labelClicks);
            Assert.Equal(1, cardClicks);
        }
    }
}

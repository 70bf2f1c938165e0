using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;

namespace BelraLix
{
	/// <summary>
	/// Pointer and navigation input for BelraLix. It reads the pointer, its three buttons, the
	/// scroll wheel, move, submit and cancel from Input System actions, raycasts through the event
	/// system, and routes every pointer channel through the routing profiles of the objects hit:
	/// from the topmost hit down, a hit receives the channel when its profile says Receive and ends
	/// the walk when it says Block, so a profile can let hover or clicks through to what lies below.
	/// Presses also tell the pressed object and its ancestors through <see cref="IPressWithinHandler"/>.
	/// Only objects under <see cref="PlayerRoot"/> take this module's input, so each player of a shared
	/// screen can have a module of their own.
	/// <see cref="BelraLixInputModuleInstallation"/> puts this module in place of the standard modules
	/// when the settings ask for it, configured from the module it replaces.
	/// </summary>
	[DisallowMultipleComponent]
	[AddComponentMenu(BelraLixCore.Menu.AddComponent.BelraLixInputModule)]
	public sealed class BelraLixInputModule : BaseInputModule
	{
		/// <summary>
		/// A held move repeats after half a second, then every tenth of a second.
		/// </summary>
		private const float MoveRepeatDelay = 0.5f;
		private const float MoveRepeatInterval = 0.1f;
		/// <summary>
		/// Move input shorter than this reads as no direction.
		/// </summary>
		private const float MoveDeadZone = 0.6f;
		/// <summary>
		/// A press on the same object within this many seconds of the last one counts as another click of a run.
		/// </summary>
		private const float MultiClickTime = 0.3f;

		[Tooltip("The pointer's screen position (Vector2).")]
		[SerializeField] private InputActionReference point;
		[Tooltip("The primary button.")]
		[SerializeField] private InputActionReference leftClick;
		[Tooltip("The secondary button.")]
		[SerializeField] private InputActionReference rightClick;
		[Tooltip("The middle button.")]
		[SerializeField] private InputActionReference middleClick;
		[Tooltip("The scroll wheel (Vector2, a delta per update).")]
		[SerializeField] private InputActionReference scrollWheel;
		[Tooltip("Directional navigation (Vector2).")]
		[SerializeField] private InputActionReference move;
		[Tooltip("Activates the selected object.")]
		[SerializeField] private InputActionReference submit;
		[Tooltip("Cancels on the selected object, or goes back.")]
		[SerializeField] private InputActionReference cancel;
		[Tooltip("Only objects under this transform take this module's pointer and navigation; empty reaches every object.")]
		[SerializeField] private Transform playerRoot;

		/// <summary>
		/// The standard modules this one stands in for; <see cref="RestoreStandardModules"/> enables them again.
		/// </summary>
		[NonSerialized] internal readonly List<BaseInputModule> replacedModules = new List<BaseInputModule>();

		/// <summary>
		/// Added by the installation rather than placed in the scene, so it goes when the standard modules come back.
		/// </summary>
		[NonSerialized] internal bool createdBySettings;

		/// <summary>
		/// The enabled modules, for <see cref="RestoreLeasedActions"/>.
		/// </summary>
		private static readonly List<BelraLixInputModule> active = new List<BelraLixInputModule>();
		/// <summary>
		/// Actions of replaced standard modules that no enabled module reads yet; the next module to read
		/// one answers for it.
		/// </summary>
		private static readonly HashSet<InputAction> handedOver = new HashSet<InputAction>();
		private static readonly ExecuteEvents.EventFunction<IPressWithinHandler> pressWithin = static (handler, data) =>
			handler.OnPressWithin((PointerEventData)data);
		private static readonly List<IPointerRoutingTarget> routingTargets = new List<IPointerRoutingTarget>();

		/// <summary>
		/// Actions this module enabled, or took over from a replaced module; it disables them when it stops.
		/// </summary>
		[NonSerialized] private readonly List<InputAction> leased = new List<InputAction>();
		[NonSerialized] private readonly List<KeyValuePair<InputAction, Action<InputAction.CallbackContext>>> hooks =
			new List<KeyValuePair<InputAction, Action<InputAction.CallbackContext>>>();
		[NonSerialized] private Action<InputAction.CallbackContext> pointChanged, scrolled, moved, submitted, cancelled;
		[NonSerialized] private Button[] buttons;

		// What the actions reported since the last Process.
		[NonSerialized] private Vector2 pointerPosition;
		[NonSerialized] private Vector2 scrollDelta;
		[NonSerialized] private Vector2 moveVector;
		/// <summary>
		/// A move that began since the last Process, kept so a move released within one update still counts.
		/// </summary>
		[NonSerialized] private Vector2 moveStarted;
		[NonSerialized] private int submits, cancels;

		[NonSerialized] private MoveDirection heldDirection;
		[NonSerialized] private float nextMoveTime;
		[NonSerialized] private bool settingsPresent;

		// Scratch lists, filled and emptied within one use.
		[NonSerialized] private readonly List<GameObject> receivers = new List<GameObject>();
		[NonSerialized] private readonly List<GameObject> under = new List<GameObject>();
		[NonSerialized] private readonly List<GameObject> touched = new List<GameObject>();

		/// <summary>
		/// The root of the objects this module reaches; null reaches every object.
		/// </summary>
		public Transform PlayerRoot { get => playerRoot; set => playerRoot = value; }

		/// <summary>
		/// Whether the target lies under <see cref="PlayerRoot"/>, or there is no root.
		/// </summary>
		public bool InPlayerRoot(Transform target) => playerRoot == null || (target != null && target.IsChildOf(playerRoot));

		/// <summary>
		/// Sends the event to the first object from <paramref name="root"/> up that handles it, as
		/// ExecuteEvents.ExecuteHierarchy does, but never beyond this module's player root. Returns the
		/// object that handled it, or null.
		/// </summary>
		internal GameObject ExecuteHierarchy<T>(GameObject root, PointerEventData eventData, ExecuteEvents.EventFunction<T> handler)
			where T : IEventSystemHandler
		{
			GameObject target = ExecuteEvents.GetEventHandler<T>(root);
			if (target == null || !InPlayerRoot(target.transform))
			{
				return null;
			}

			ExecuteEvents.Execute(target, eventData, handler);
			return target;
		}

		/// <summary>
		/// Takes the input setup of a standard module: the action references of an Input System module,
		/// or the settings' default UI actions in place of the legacy module, which reads no actions.
		/// </summary>
		internal void ConfigureFrom(BaseInputModule source)
		{
			bool listening = hooks.Count != 0;
			if (listening)
			{
				CancelPointer();
				Unhook();
			}

			inputOverride = source.inputOverride;
			if (source is InputSystemUIInputModule actions)
			{
				point = actions.point;
				leftClick = actions.leftClick;
				rightClick = actions.rightClick;
				middleClick = actions.middleClick;
				scrollWheel = actions.scrollWheel;
				move = actions.move;
				submit = actions.submit;
				cancel = actions.cancel;
			}
			else
			{
				// Throws when the settings have no default UI actions: there is nothing else to read.
				InputActionAsset defaults = BelraLixSettings.DefaultInputActions;
				point = Reference(defaults, "UI/Point");
				leftClick = Reference(defaults, "UI/Click");
				rightClick = Reference(defaults, "UI/RightClick");
				middleClick = Reference(defaults, "UI/MiddleClick");
				scrollWheel = Reference(defaults, "UI/ScrollWheel");
				move = Reference(defaults, "UI/Navigate");
				submit = Reference(defaults, "UI/Submit");
				cancel = Reference(defaults, "UI/Cancel");
			}

			if (listening || isActiveAndEnabled)
			{
				Hook();
			}
		}

		/// <summary>
		/// Enables the replaced standard modules again and forgets them; a module the settings added
		/// goes with them.
		/// </summary>
		internal void RestoreStandardModules()
		{
			for (int i = 0; i < replacedModules.Count; i++)
			{
				if (replacedModules[i] != null)
				{
					replacedModules[i].enabled = true;
				}
			}

			replacedModules.Clear();
			if (createdBySettings)
			{
				Destroy(this);
			}
		}

		/// <summary>
		/// Enables again every action an enabled module answers for, after something else (a standard
		/// module being disabled, for one) switched it off.
		/// </summary>
		internal static void RestoreLeasedActions()
		{
			for (int i = 0; i < active.Count; i++)
			{
				BelraLixInputModule module = active[i];
				if (module == null)
				{
					continue;
				}

				for (int j = 0; j < module.leased.Count; j++)
				{
					if (!module.leased[j].enabled)
					{
						module.leased[j].Enable();
					}
				}
			}
		}

		/// <summary>
		/// Detaches a replaced standard module from the actions it read: from now on the BelraLix
		/// module reading an action answers for it, keeping it enabled while it reads it and disabling
		/// it when it stops. An action no module reads yet waits for the next one that does.
		/// </summary>
		internal static void UnhookSourceActions(InputSystemUIInputModule source)
		{
			HandOver(source.point);
			HandOver(source.leftClick);
			HandOver(source.rightClick);
			HandOver(source.middleClick);
			HandOver(source.scrollWheel);
			HandOver(source.move);
			HandOver(source.submit);
			HandOver(source.cancel);
		}

		private static void HandOver(InputActionReference reference)
		{
			InputAction action = reference != null ? reference.action : null;
			if (action == null)
			{
				return;
			}

			for (int i = 0; i < active.Count; i++)
			{
				BelraLixInputModule module = active[i];
				if (module != null && module.Reads(action))
				{
					if (!module.leased.Contains(action))
					{
						module.leased.Add(action);
					}

					return;
				}
			}

			handedOver.Add(action);
		}

		private static InputActionReference Reference(InputActionAsset asset, string path)
		{
			InputAction action = asset.FindAction(path);
			if (action == null)
			{
				return null;
			}

			InputActionReference reference = ScriptableObject.CreateInstance<InputActionReference>();
			reference.hideFlags = HideFlags.HideAndDontSave;
			reference.Set(action);
			return reference;
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			active.Add(this);
			Hook();
		}

		protected override void OnDisable()
		{
			CancelPointer();
			Unhook();
			active.Remove(this);
			base.OnDisable();
		}

		public override void DeactivateModule()
		{
			CancelPointer();
			base.DeactivateModule();
		}

		#region Actions

		private bool Reads(InputAction action)
		{
			for (int i = 0; i < hooks.Count; i++)
			{
				if (hooks[i].Key == action)
				{
					return true;
				}
			}

			return false;
		}

		private void Hook()
		{
			Buttons();
			if (hooks.Count != 0)
			{
				return;
			}

			Hook(point, pointChanged ??= context => pointerPosition = context.ReadValue<Vector2>());
			Hook(leftClick, buttons[0].changed);
			Hook(rightClick, buttons[1].changed);
			Hook(middleClick, buttons[2].changed);
			Hook(scrollWheel, scrolled ??= context =>
			{
				// Each report is a delta; they add up until the next Process.
				if (context.performed)
				{
					scrollDelta += context.ReadValue<Vector2>();
				}
			});
			Hook(move, moved ??= context =>
			{
				Vector2 value = context.ReadValue<Vector2>();
				if (moveVector == Vector2.zero && value != Vector2.zero)
				{
					moveStarted = value;
				}

				moveVector = value;
			});
			Hook(submit, submitted ??= context =>
			{
				if (context.performed)
				{
					submits++;
				}
			});
			Hook(cancel, cancelled ??= context =>
			{
				if (context.performed)
				{
					cancels++;
				}
			});
		}

		private void Hook(InputActionReference reference, Action<InputAction.CallbackContext> handler)
		{
			InputAction action = reference != null ? reference.action : null;
			if (action == null)
			{
				return;
			}

			action.performed += handler;
			action.canceled += handler;
			hooks.Add(new KeyValuePair<InputAction, Action<InputAction.CallbackContext>>(action, handler));
			// An action nothing has enabled, or one a replaced module handed over, is this module's to
			// answer for.
			if ((!action.enabled || handedOver.Remove(action)) && !leased.Contains(action))
			{
				leased.Add(action);
			}

			action.Enable();
		}

		private void Unhook()
		{
			Buttons();
			for (int i = 0; i < hooks.Count; i++)
			{
				hooks[i].Key.performed -= hooks[i].Value;
				hooks[i].Key.canceled -= hooks[i].Value;
			}

			hooks.Clear();
			for (int i = 0; i < leased.Count; i++)
			{
				InputAction action = leased[i];
				// Left on while another enabled module still answers for it.
				bool shared = false;
				for (int j = 0; j < active.Count && !shared; j++)
				{
					shared = active[j] != null && active[j] != this && active[j].leased.Contains(action);
				}

				if (!shared)
				{
					action.Disable();
				}
			}

			leased.Clear();
			for (int i = 0; i < buttons.Length; i++)
			{
				buttons[i].held = false;
			}

			scrollDelta = moveVector = moveStarted = Vector2.zero;
			submits = cancels = 0;
		}

		private void Buttons()
		{
			if (buttons != null)
			{
				return;
			}

			buttons = new[]
			{
				new Button(PointerEventData.InputButton.Left, PointerRoutingChannel.Primary, PointerInputModule.kMouseLeftId),
				new Button(PointerEventData.InputButton.Right, PointerRoutingChannel.Secondary, PointerInputModule.kMouseRightId),
				new Button(PointerEventData.InputButton.Middle, PointerRoutingChannel.Middle, PointerInputModule.kMouseMiddleId),
			};
		}

		/// <summary>
		/// One pointer button: what its action reported and what Process made of it.
		/// </summary>
		private sealed class Button
		{
			public readonly PointerEventData.InputButton id;
			public readonly PointerRoutingChannel channel;
			public readonly int pointerId;
			public readonly Action<InputAction.CallbackContext> changed;
			/// <summary>
			/// The objects that took the press, one per receiver; null where a receiver had no handler.
			/// </summary>
			public readonly List<GameObject> pressed = new List<GameObject>();
			public BelraLixPointerEventData data;
			/// <summary>
			/// Held as the action last reported.
			/// </summary>
			public bool held;
			/// <summary>
			/// Held as Process last sent it.
			/// </summary>
			public bool down;
			public int presses;
			public int releases;
			public GameObject lastPressed;

			public Button(PointerEventData.InputButton id, PointerRoutingChannel channel, int pointerId)
			{
				this.id = id;
				this.channel = channel;
				this.pointerId = pointerId;
				changed = context =>
				{
					// Edges are counted, so a press and its release within one update both reach Process.
					if (context.performed && !held)
					{
						held = true;
						presses++;
					}
					else if (context.canceled && held)
					{
						held = false;
						releases++;
					}
				};
			}
		}

		#endregion

		#region Process

		public override void Process()
		{
			if (eventSystem == null)
			{
				return;
			}

			Buttons();
			settingsPresent = BelraLixSettings.InstanceSilent != null;
			bool selectionUsed = SendUpdateToSelected();
			ProcessPointer();
			if (!selectionUsed && eventSystem.sendNavigationEvents)
			{
				ProcessNavigation();
			}

			moveStarted = Vector2.zero;
			submits = cancels = 0;
		}

		private BelraLixPointerEventData Data(Button button)
		{
			if (button.data == null)
			{
				button.data = new BelraLixPointerEventData(eventSystem)
				{
					pointerId = button.pointerId,
					button = button.id,
					pointerType = UIPointerType.MouseOrPen,
					Kind = PointerKind.Mouse,
					// Every button is the same device: hover and press tracking key on this identity.
					PhysicalPointerId = PointerInputModule.kMouseLeftId,
				};
			}

			button.data.Reset();
			return button.data;
		}

		private void ProcessPointer()
		{
			// The primary button's data carries the hover; the others copy where the pointer is.
			BelraLixPointerEventData hover = Data(buttons[0]);
			hover.delta = pointerPosition - hover.position;
			hover.position = pointerPosition;
			hover.scrollDelta = scrollDelta;
			Raycast(hover);
			ProcessHover(hover);
			for (int i = 1; i < buttons.Length; i++)
			{
				BelraLixPointerEventData data = Data(buttons[i]);
				data.delta = hover.delta;
				data.position = hover.position;
				data.pointerCurrentRaycast = hover.pointerCurrentRaycast;
				data.pointerEnter = hover.pointerEnter;
				data.hovered.Clear();
				data.hovered.AddRange(hover.hovered);
			}

			for (int i = 0; i < buttons.Length; i++)
			{
				ProcessButton(buttons[i]);
			}

			if (scrollDelta != Vector2.zero)
			{
				Route(hover, PointerRoutingChannel.Scroll, receivers);
				for (int i = 0; i < receivers.Count; i++)
				{
					// Receivers under one handler scroll it once.
					GameObject handler = ExecuteEvents.GetEventHandler<IScrollHandler>(receivers[i]);
					if (handler != null && !touched.Contains(handler))
					{
						touched.Add(handler);
						ExecuteHierarchy(receivers[i], hover, ExecuteEvents.scrollHandler);
					}
				}

				receivers.Clear();
				touched.Clear();
				scrollDelta = Vector2.zero;
			}

			m_RaycastResultCache.Clear();
		}

		private void Raycast(PointerEventData data)
		{
			// A BelraLix event system ranks the hits its own way.
			if (eventSystem is BelraLixEventSystem)
			{
				BelraLixEventSystem.Raycast(data, m_RaycastResultCache);
			}
			else
			{
				eventSystem.RaycastAll(data, m_RaycastResultCache);
			}

			// Hits outside the player root belong to another player's module.
			if (playerRoot != null)
			{
				for (int i = m_RaycastResultCache.Count - 1; i >= 0; i--)
				{
					GameObject hit = m_RaycastResultCache[i].gameObject;
					if (hit == null || !InPlayerRoot(hit.transform))
					{
						m_RaycastResultCache.RemoveAt(i);
					}
				}
			}

			data.pointerCurrentRaycast = FindFirstRaycast(m_RaycastResultCache);
		}

		/// <summary>
		/// The hits that receive the channel, topmost first. Each hit's profile passes the channel to
		/// what lies below, receives it, blocks it, or receives and blocks it; the walk ends at the
		/// first block.
		/// </summary>
		private void Route(PointerEventData data, PointerRoutingChannel channel, List<GameObject> into)
		{
			into.Clear();
			for (int i = 0; i < m_RaycastResultCache.Count; i++)
			{
				GameObject hit = m_RaycastResultCache[i].gameObject;
				if (hit == null)
				{
					continue;
				}

				PointerRoutingMode mode = ModeAt(hit, data, channel);
				if ((mode & PointerRoutingMode.Receive) != 0 && !into.Contains(hit))
				{
					into.Add(hit);
				}

				if ((mode & PointerRoutingMode.Block) != 0)
				{
					break;
				}
			}
		}

		/// <summary>
		/// The routing of the channel at a hit: the profile of the nearest routing target at or above it,
		/// the default profile where there is none. Without settings there are no profiles, and a hit
		/// without a target takes the channel and hides what lies below, as in uGUI.
		/// </summary>
		private PointerRoutingMode ModeAt(GameObject hit, PointerEventData data, PointerRoutingChannel channel)
		{
			IPointerRoutingTarget target = RoutingTargetOf(hit);
			if (target == null && !settingsPresent)
			{
				return PointerRoutingMode.ReceiveAndBlock;
			}

			PointerRoutingProfileRef profile = target != null ? target.GetPointerRoutingProfile(data) : default;
			return profile.Resolve()[channel];
		}

		private static IPointerRoutingTarget RoutingTargetOf(GameObject hit)
		{
			for (Transform node = hit.transform; node != null; node = node.parent)
			{
				node.GetComponents(routingTargets);
				for (int i = 0; i < routingTargets.Count; i++)
				{
					IPointerRoutingTarget target = routingTargets[i];
					if (!(target is Behaviour behaviour) || behaviour.isActiveAndEnabled)
					{
						routingTargets.Clear();
						return target;
					}
				}
			}

			routingTargets.Clear();
			return null;
		}

		/// <summary>
		/// Everything the hover receivers are, or are under, is hovered: objects that leave that set
		/// hear pointer exit (deepest first), objects that join it pointer enter, and a moving pointer
		/// tells every hovered object.
		/// </summary>
		private void ProcessHover(PointerEventData data)
		{
			Route(data, PointerRoutingChannel.Hover, receivers);
			under.Clear();
			for (int i = 0; i < receivers.Count; i++)
			{
				for (Transform node = receivers[i].transform; node != null; node = node.parent)
				{
					if (!under.Contains(node.gameObject))
					{
						under.Add(node.gameObject);
					}
				}
			}

			data.pointerEnter = receivers.Count > 0 ? receivers[0] : null;
			receivers.Clear();

			touched.Clear();
			touched.AddRange(data.hovered);
			for (int i = 0; i < touched.Count; i++)
			{
				GameObject left = touched[i];
				if (left == null)
				{
					data.hovered.Remove(left);
				}
				else if (!under.Contains(left))
				{
					ExecuteEvents.Execute(left, data, ExecuteEvents.pointerExitHandler);
					data.hovered.Remove(left);
				}
			}

			for (int i = 0; i < under.Count; i++)
			{
				GameObject entered = under[i];
				if (entered != null && !data.hovered.Contains(entered))
				{
					data.hovered.Add(entered);
					ExecuteEvents.Execute(entered, data, ExecuteEvents.pointerEnterHandler);
				}
			}

			under.Clear();
			touched.Clear();
			if (!data.IsPointerMoving())
			{
				return;
			}

			touched.AddRange(data.hovered);
			for (int i = 0; i < touched.Count; i++)
			{
				ExecuteEvents.Execute(touched[i], data, ExecuteEvents.pointerMoveHandler);
			}

			touched.Clear();
		}

		private void ProcessButton(Button button)
		{
			// A press and a release within one update are sent in the order they can have happened.
			while (button.presses > 0 || button.releases > 0)
			{
				if (!button.down && button.presses > 0)
				{
					button.presses--;
					Press(button);
				}
				else if (button.down && button.releases > 0)
				{
					button.releases--;
					Release(button, false);
				}
				else
				{
					// Edges that do not fit what was sent (a release of a press this module never saw).
					button.presses = button.releases = 0;
				}
			}

			if (button.down)
			{
				Drag(button);
			}
		}

		private void Press(Button button)
		{
			BelraLixPointerEventData data = button.data;
			button.down = true;
			data.Canceled = false;
			data.eligibleForClick = true;
			data.dragging = false;
			data.useDragThreshold = true;
			data.pressPosition = data.position;
			data.pointerPressRaycast = data.pointerCurrentRaycast;

			Route(data, button.channel, receivers);
			GameObject first = receivers.Count > 0 ? receivers[0] : null;
			// A primary press on anything but the selection takes the selection away first.
			if (button.id == PointerEventData.InputButton.Left)
			{
				GameObject selected = eventSystem.currentSelectedGameObject;
				if (selected != null && InPlayerRoot(selected.transform)
					&& (first == null || ExecuteEvents.GetEventHandler<ISelectHandler>(first) != selected))
				{
					eventSystem.SetSelectedGameObject(null, data);
				}
			}

			button.pressed.Clear();
			for (int i = 0; i < receivers.Count; i++)
			{
				// Receivers under one handler press it once.
				GameObject handler = ExecuteEvents.GetEventHandler<IPointerDownHandler>(receivers[i]);
				if (handler != null && button.pressed.Contains(handler))
				{
					button.pressed.Add(null);
					continue;
				}

				GameObject target = ExecuteHierarchy(receivers[i], data, ExecuteEvents.pointerDownHandler);
				// An object that only handles clicks is pressed all the same.
				if (target == null)
				{
					target = ExecuteEvents.GetEventHandler<IPointerClickHandler>(receivers[i]);
				}

				button.pressed.Add(target);
			}

			GameObject press = button.pressed.Count > 0 ? button.pressed[0] : null;
			float now = Time.unscaledTime;
			data.clickCount = press != null && press == button.lastPressed && now - data.clickTime < MultiClickTime
				? data.clickCount + 1
				: 1;
			data.clickTime = now;
			button.lastPressed = press;
			data.pointerPress = press;
			data.rawPointerPress = first;
			// The pressed objects and every object they lie within hear that the press landed inside them.
			for (int i = 0; i < receivers.Count; i++)
			{
				for (Transform node = receivers[i].transform; node != null; node = node.parent)
				{
					if (!under.Contains(node.gameObject))
					{
						under.Add(node.gameObject);
						ExecuteEvents.Execute(node.gameObject, data, pressWithin);
					}
				}
			}

			under.Clear();
			GameObject drag = first != null ? ExecuteEvents.GetEventHandler<IDragHandler>(first) : null;
			data.pointerDrag = drag != null && InPlayerRoot(drag.transform) ? drag : null;
			if (data.pointerDrag != null)
			{
				ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.initializePotentialDrag);
			}

			receivers.Clear();
		}

		/// <summary>
		/// Ends a press: pointer up to each pressed object, a click to each one the pointer is still
		/// over (unless the press was canceled or became a drag), then drop and end drag.
		/// </summary>
		private void Release(Button button, bool canceled)
		{
			BelraLixPointerEventData data = button.data;
			button.down = false;
			data.Canceled = canceled;
			if (!canceled)
			{
				Route(data, button.channel, receivers);
			}

			for (int i = 0; i < button.pressed.Count; i++)
			{
				GameObject target = button.pressed[i];
				if (target == null)
				{
					continue;
				}

				ExecuteEvents.Execute(target, data, ExecuteEvents.pointerUpHandler);
				if (data.eligibleForClick && Over(target))
				{
					ExecuteEvents.Execute(target, data, ExecuteEvents.pointerClickHandler);
				}
			}

			if (data.pointerDrag != null && data.dragging)
			{
				for (int i = 0; i < receivers.Count; i++)
				{
					ExecuteHierarchy(receivers[i], data, ExecuteEvents.dropHandler);
				}

				ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.endDragHandler);
			}

			receivers.Clear();
			button.pressed.Clear();
			data.eligibleForClick = false;
			data.dragging = false;
			data.pointerPress = null;
			data.rawPointerPress = null;
			data.pointerDrag = null;
		}

		/// <summary>
		/// Whether a receiver of the release clicks through to the pressed object.
		/// </summary>
		private bool Over(GameObject pressed)
		{
			for (int i = 0; i < receivers.Count; i++)
			{
				if (ExecuteEvents.GetEventHandler<IPointerClickHandler>(receivers[i]) == pressed)
				{
					return true;
				}
			}

			return false;
		}

		private void Drag(Button button)
		{
			BelraLixPointerEventData data = button.data;
			if (data.pointerDrag == null || !data.IsPointerMoving())
			{
				return;
			}

			if (!data.dragging)
			{
				float threshold = eventSystem.pixelDragThreshold;
				if (data.useDragThreshold && (data.position - data.pressPosition).sqrMagnitude < threshold * threshold)
				{
					return;
				}

				// A handler may hand the drag on (PointerForward.DragToParent) by replacing pointerDrag.
				ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.beginDragHandler);
				data.dragging = true;
				if (data.pointerDrag == null)
				{
					return;
				}
			}

			// Once something else is dragged, the press ends without a click.
			if (data.pointerPress != null && data.pointerPress != data.pointerDrag)
			{
				for (int i = 0; i < button.pressed.Count; i++)
				{
					if (button.pressed[i] != null)
					{
						ExecuteEvents.Execute(button.pressed[i], data, ExecuteEvents.pointerUpHandler);
					}
				}

				button.pressed.Clear();
				data.eligibleForClick = false;
				data.pointerPress = null;
				data.rawPointerPress = null;
			}

			ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.dragHandler);
		}

		/// <summary>
		/// Lets go of the pointer: held buttons end as canceled (pointer up, no click), and every hovered
		/// object hears pointer exit.
		/// </summary>
		private void CancelPointer()
		{
			if (buttons == null)
			{
				return;
			}

			for (int i = 0; i < buttons.Length; i++)
			{
				Button button = buttons[i];
				button.presses = button.releases = 0;
				if (button.down)
				{
					Release(button, true);
				}
			}

			BelraLixPointerEventData hover = buttons[0].data;
			if (hover == null)
			{
				return;
			}

			touched.AddRange(hover.hovered);
			hover.hovered.Clear();
			hover.pointerEnter = null;
			for (int i = 0; i < touched.Count; i++)
			{
				if (touched[i] != null)
				{
					ExecuteEvents.Execute(touched[i], hover, ExecuteEvents.pointerExitHandler);
				}
			}

			touched.Clear();
		}

		private bool SendUpdateToSelected()
		{
			GameObject selected = eventSystem.currentSelectedGameObject;
			if (selected == null || !InPlayerRoot(selected.transform))
			{
				return false;
			}

			BaseEventData data = GetBaseEventData();
			ExecuteEvents.Execute(selected, data, ExecuteEvents.updateSelectedHandler);
			return data.used;
		}

		/// <summary>
		/// Move, submit and cancel to the selected object. A move is sent when a direction is first
		/// held and then repeats; a cancel that nothing answers is reported through
		/// <see cref="FocusNavigation.UnhandledCancel"/>.
		/// </summary>
		private void ProcessNavigation()
		{
			GameObject selected = eventSystem.currentSelectedGameObject;
			// Another player's selection is not this module's to drive.
			if (selected != null && !InPlayerRoot(selected.transform))
			{
				return;
			}

			Vector2 vector = moveVector != Vector2.zero ? moveVector : moveStarted;
			MoveDirection direction = DetermineMoveDirection(vector.x, vector.y, MoveDeadZone);
			if (direction == MoveDirection.None)
			{
				heldDirection = MoveDirection.None;
			}
			else
			{
				float now = Time.unscaledTime;
				bool fresh = direction != heldDirection || moveStarted != Vector2.zero;
				if (fresh || now >= nextMoveTime)
				{
					nextMoveTime = now + (fresh ? MoveRepeatDelay : MoveRepeatInterval);
					heldDirection = moveVector != Vector2.zero ? direction : MoveDirection.None;
					if (selected != null)
					{
						AxisEventData axis = GetAxisEventData(vector.x, vector.y, MoveDeadZone);
						ExecuteEvents.Execute(selected, axis, ExecuteEvents.moveHandler);
					}
				}
			}

			for (; submits > 0; submits--)
			{
				selected = eventSystem.currentSelectedGameObject;
				if (selected != null && InPlayerRoot(selected.transform))
				{
					ExecuteEvents.Execute(selected, GetBaseEventData(), ExecuteEvents.submitHandler);
				}
			}

			for (; cancels > 0; cancels--)
			{
				selected = eventSystem.currentSelectedGameObject;
				BaseEventData data = GetBaseEventData();
				if (selected != null && !InPlayerRoot(selected.transform))
				{
					continue;
				}

				GameObject handler = selected != null ? ExecuteEvents.ExecuteHierarchy(selected, data, ExecuteEvents.cancelHandler) : null;
				if (handler == null && !data.used)
				{
					FocusNavigation.RaiseUnhandledCancel(data);
				}
			}
		}

		#endregion
	}
}

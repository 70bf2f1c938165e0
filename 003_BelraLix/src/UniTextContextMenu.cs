using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BelraLix
{
	/// <summary> <include path="UniTextContextMenu/class/summary"/> </summary>
	[RequireComponent(typeof(RectTransform), typeof(CanvasGroup), typeof(FocusGuard)), AddComponentMenu("BelraLix/UniText/UniTextContextMenu")]
	public sealed class UniTextContextMenu : TextContextMenu, IPointerClickHandler, IStateOwnershipContainer, IStateMemberReplay, IStateLinkGraph, IStateAccessSource, IPropertySource
	{
		[SerializeField, StateLink(nameof(OnItemChanged)), Tooltip("Objects of the layout and the commands they run. An item without a command shows every other command the field offers, each on a copy of its object."), StateList(nameof(Rewire), AllowNullItems = false)] List<ContextMenuItem> items = new List<ContextMenuItem>();
		readonly List<TextMenuEntry> entries = new List<TextMenuEntry>();
		readonly List<Control> controls = new List<Control>();
		readonly List<Control> copies = new List<Control>();
		readonly Dictionary<GameObject, Control> controlsByRoot = new Dictionary<GameObject, Control>();
		readonly List<Control> navigation = new List<Control>();
		readonly List<UniTextBase> labelScratch = new List<UniTextBase>();
		readonly List<Transform> transformScratch = new List<Transform>();
		readonly Vector3[] corners = new Vector3[4];
		CanvasGroup canvasGroup;
		bool wired, shown;
		int copiesUsed;
		bool navigationStale;
		GameObject template;
		int templateLabel = -1;
		UnavailableMenuItem templateWhenUnavailable;
		Action<int> invoke;
		TextMenuPlacement placement;
		int highlighted = -1;
		PointerEventData highlightPointer;
		GameObject blocker;

		/// <summary> <include path="UniTextContextMenu/IsVisible/summary"/> </summary>
		public override bool IsVisible => shown;

		/// <summary> <include path="UniTextContextMenu/Items/summary"/> </summary>
		public StateList<ContextMenuItem> Items => new StateList<ContextMenuItem>(this, __LS_items_StateListAccess.Instance);

		/// <summary> <include path="UniTextContextMenu.Members/class/summary"/> </summary>
		public static class Members
		{
			/// <summary> <include path="UniTextContextMenu.Members/Items/summary"/> </summary>
			public static readonly StateMember Items = StateMember.Create<UniTextContextMenu>(1);
		}

		/// <summary> <include path="UniTextContextMenu.StateAccess/class/summary"/> </summary>
		public static class StateAccess
		{
			private static readonly StateAccessor[] __lsOwnAccess = StateAccessors.None;

			/// <summary> <include path="UniTextContextMenu.StateAccess/All/summary"/> </summary>
			public static readonly StateAccessor[] All = __lsOwnAccess;

			private static readonly StateAccessor[] __lsOwnMarked = StateAccessors.None;

			/// <summary> <include path="UniTextContextMenu.StateAccess/Marked/summary"/> </summary>
			public static readonly StateAccessor[] Marked = __lsOwnMarked;
		}
		StateAccessor[] IStateAccessSource.StateAccessors => StateAccess.All;
		StateAccessor[] IStateAccessSource.MarkedStateAccessors => StateAccess.Marked;

		/// <summary> <include path="UniTextContextMenu.PropertyAccess/class/summary"/> </summary>
		public static class PropertyAccess
		{
			private static readonly IPropertyReader[] __lsOwnProperties;

			static PropertyAccess()
			{
					IsVisible = new PropertyReader<UniTextContextMenu, bool>("IsVisible", owner => owner.IsVisible);
					destroyCancellationToken = new PropertyReader<UniTextContextMenu, System.Threading.CancellationToken>("destroyCancellationToken", owner => owner.destroyCancellationToken);
					useGUILayout = new PropertyAccessor<UniTextContextMenu, bool>("useGUILayout", owner => owner.useGUILayout, (owner, value) => owner.useGUILayout = value, PropertyValueAdapters.Get<bool>());
					didStart = new PropertyReader<UniTextContextMenu, bool>("didStart", owner => owner.didStart);
					didAwake = new PropertyReader<UniTextContextMenu, bool>("didAwake", owner => owner.didAwake);
					enabled = new PropertyAccessor<UniTextContextMenu, bool>("enabled", owner => owner.enabled, (owner, value) => owner.enabled = value, PropertyValueAdapters.Get<bool>());
					isActiveAndEnabled = new PropertyReader<UniTextContextMenu, bool>("isActiveAndEnabled", owner => owner.isActiveAndEnabled);
					transform = new PropertyReader<UniTextContextMenu, UnityEngine.Transform>("transform", owner => owner.transform);
					transformHandle = new PropertyReader<UniTextContextMenu, UnityEngine.TransformHandle>("transformHandle", owner => owner.transformHandle);
					gameObject = new PropertyReader<UniTextContextMenu, UnityEngine.GameObject>("gameObject", owner => owner.gameObject);
					tag = new PropertyAccessor<UniTextContextMenu, string>("tag", owner => owner.tag, (owner, value) => owner.tag = value, PropertyValueAdapters.Get<string>());
					name = new PropertyAccessor<UniTextContextMenu, string>("name", owner => owner.name, (owner, value) => owner.name = value, PropertyValueAdapters.Get<string>());
					hideFlags = new PropertyAccessor<UniTextContextMenu, UnityEngine.HideFlags>("hideFlags", owner => owner.hideFlags, (owner, value) => owner.hideFlags = value, PropertyValueAdapters.Enum<UnityEngine.HideFlags>(value => (int)value, value => (UnityEngine.HideFlags)(int)value));
				__lsOwnProperties = new IPropertyReader[]{IsVisible, destroyCancellationToken, useGUILayout, didStart, didAwake, enabled, isActiveAndEnabled, transform, transformHandle, gameObject, tag, name, hideFlags};
				__LS_Table = __lsOwnProperties;
			}

			/// <summary> <include path="UniTextContextMenu.PropertyAccess/IsVisible/summary"/> </summary>
			public static readonly PropertyReader<UniTextContextMenu, bool> IsVisible;
			/// <summary> <include path="UniTextContextMenu.PropertyAccess/destroyCancellationToken/summary"/> </summary>
			public static readonly PropertyReader<UniTextContextMenu, System.Threading.CancellationToken> destroyCancellationToken;
			/// <summary> <include path="UniTextContextMenu.PropertyAccess/useGUILayout/summary"/> </summary>
			public static readonly PropertyAccessor<UniTextContextMenu, bool> useGUILayout;
			/// <summary> <include path="UniTextContextMenu.PropertyAccess/didStart/summary"/> </summary>
			public static readonly PropertyReader<UniTextContextMenu, bool> didStart;
			/// <summary> <include path="UniTextContextMenu.PropertyAccess/didAwake/summary"/> </summary>
			public static readonly PropertyReader<UniTextContextMenu, bool> didAwake;
			/// <summary> <include path="UniTextContextMenu.PropertyAccess/enabled/summary"/> </summary>
			public static readonly PropertyAccessor<UniTextContextMenu, bool> enabled;
			/// <summary> <include path="UniTextContextMenu.PropertyAccess/isActiveAndEnabled/summary"/> </summary>
			public static readonly PropertyReader<UniTextContextMenu, bool> isActiveAndEnabled;
			/// <summary> <include path="UniTextContextMenu.PropertyAccess/transform/summary"/> </summary>
			public static readonly PropertyReader<UniTextContextMenu, UnityEngine.Transform> transform;
			/// <summary> <include path="UniTextContextMenu.PropertyAccess/transformHandle/summary"/> </summary>
			public static readonly PropertyReader<UniTextContextMenu, UnityEngine.TransformHandle> transformHandle;
			/// <summary> <include path="UniTextContextMenu.PropertyAccess/gameObject/summary"/> </summary>
			public static readonly PropertyReader<UniTextContextMenu, UnityEngine.GameObject> gameObject;
			/// <summary> <include path="UniTextContextMenu.PropertyAccess/tag/summary"/> </summary>
			public static readonly PropertyAccessor<UniTextContextMenu, string> tag;
			/// <summary> <include path="UniTextContextMenu.PropertyAccess/name/summary"/> </summary>
			public static readonly PropertyAccessor<UniTextContextMenu, string> name;
			/// <summary> <include path="UniTextContextMenu.PropertyAccess/hideFlags/summary"/> </summary>
			public static readonly PropertyAccessor<UniTextContextMenu, UnityEngine.HideFlags> hideFlags;

			/// <summary> <include path="UniTextContextMenu.PropertyAccess/__LS_Table/summary"/> </summary>
			public static readonly IPropertyReader[] __LS_Table;
		}
		IPropertyReader[] IPropertySource.PropertyAccessors => PropertyAccess.__LS_Table;

		void Awake()
		{
			canvasGroup = GetComponent<CanvasGroup>();
			SetShown(false);
		}

		void OnEnable()
		{
			((IStateLinkGraph)this).RetainStateLinks();
			Wire();
		}

		void OnDisable()
		{
			Hide();
			((IStateLinkGraph)this).ReleaseStateLinks();
			Unwire();
		}

		void OnDestroy()
		{
			if (blocker != null)
				Destroy(blocker);
		}

		void OnItemChanged(IStateChangeSource source, in StateChange change) => Rewire();

		void Rewire()
		{
			if (!wired)
				return;
			Unwire();
			Wire();
			Refresh();
		}

		/// <summary> <include path="UniTextContextMenu/Show/summary"/> </summary>
		public override void Show(in TextMenuPlacement placement, IReadOnlyList<TextMenuEntry> entries, Action<int> invoke)
		{
			if (entries == null)
				throw new ArgumentNullException(nameof(entries));
			this.invoke = invoke ?? throw new ArgumentNullException(nameof(invoke));
			this.placement = placement;
			this.entries.Clear();
			for (int i = 0; i < entries.Count; i++)
				this.entries.Add(entries[i]);
			gameObject.SetActive(true);
			if (!PresentEntries())
			{
				Hide();
				return;
			}
			shown = true;
			SetShown(true);
			PositionAt(this.placement);
			// The block behind the menu stops a press from falling through to the field and moving the selection out from under the command.
			if (this.placement.Trigger == TextMenuTrigger.Selection)
				HideBlocker();
			else
				ShowBlocker();
			transform.SetAsLastSibling();
			if (this.placement.Trigger == TextMenuTrigger.Keyboard && Navigation().Count > 0)
				Highlight(0);
		}

		/// <summary> <include path="UniTextContextMenu/Hide/summary"/> </summary>
		public override void Hide()
		{
			Highlight(-1);
			shown = false;
			invoke = null;
			entries.Clear();
			HideBlocker();
			SetShown(false);
		}

		/// <summary> <include path="UniTextContextMenu/HandleKey/summary"/> </summary>
		public override void HandleKey(NativeKeyCode key, NativeModifiers modifiers)
		{
			if (!shown)
				return;
			int count = Navigation().Count;
			if (count == 0)
				return;
			switch (key)
			{
				case NativeKeyCode.RightArrow:
				case NativeKeyCode.DownArrow:
					Highlight(highlighted < 0 ? 0 : (highlighted + 1) % count);
					break;
				case NativeKeyCode.LeftArrow:
				case NativeKeyCode.UpArrow:
					Highlight(highlighted <= 0 ? count - 1 : highlighted - 1);
					break;
				case NativeKeyCode.Home:
					Highlight(0);
					break;
				case NativeKeyCode.End:
					Highlight(count - 1);
					break;
				case NativeKeyCode.Return:
				case NativeKeyCode.KeypadEnter:
					if (highlighted >= 0)
						Run(navigation[highlighted]);
					break;
			}
		}

		void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
		{
			if (!shown || eventData.button != PointerEventData.InputButton.Left)
				return;
			// The press passes through copies of the object the item carries and under plain labels, so running a
			// command means walking up from the pressed object to the one that declared it.
			GameObject pressed = eventData.pointerPressRaycast.gameObject;
			for (Transform at = pressed != null ? pressed.transform : null; at != null && at != transform; at = at.parent)
				if (controlsByRoot.TryGetValue(at.gameObject, out Control control))
				{
					Run(control);
					return;
				}
		}

		void Run(Control control)
		{
			if (!shown || !control.Invocable)
				return;
			Action<int> invoke = this.invoke;
			int entry = control.entry;
			Hide();
			invoke(entry);
		}

		void Refresh()
		{
			if (!shown)
				return;
			if (!PresentEntries())
			{
				Hide();
				return;
			}
			PositionAt(placement);
		}

		/// <summary> Hands each entry to its control or to a copy of the template, and returns whether anything is left to show. </summary>
		bool PresentEntries()
		{
			Highlight(-1);
			navigationStale = true;
			for (int i = 0; i < controls.Count; i++)
				controls[i].entry = -1;
			copiesUsed = 0;
			for (int i = 0; i < entries.Count; i++)
			{
				TextMenuEntry entry = entries[i];
				if (TryMatch(entry, out Control control))
					control?.Present(i, entry);
				else if (template != null && (entry.IsEnabled || templateWhenUnavailable != UnavailableMenuItem.Hide))
				{
					// A command the field offers but no control speaks for is spoken by a copy of the object of the item without one.
					if (copiesUsed == copies.Count)
						copies.Add(CreateCopy());
					copies[copiesUsed++].Present(i, entry);
				}
			}
			bool present = false;
			for (int i = 0; i < controls.Count; i++)
				present |= controls[i].ApplyVisibility();
			for (int i = 0; i < copies.Count; i++)
			{
				if (i >= copiesUsed)
					copies[i].entry = -1;
				present |= copies[i].ApplyVisibility();
			}
			ArrangeCopies();
			return present;
		}

		bool TryMatch(in TextMenuEntry entry, out Control control)
		{
			control = null;
			if (!(entry.Source is TextCommand source))
				return false;
			bool named = false;
			for (int i = 0; i < controls.Count; i++)
			{
				if (!controls[i].command.Matches(source))
					continue;
				named = true;
				if (controls[i].entry < 0)
				{
					control = controls[i];
					return true;
				}
			}
			// A command some control names never falls to a copy, even when every such control is already taken.
			return named;
		}

		/// <summary> Each copy below the object it copies, behind the copies before it, taking back its place when the menu is opened again. </summary>
		void ArrangeCopies()
		{
			if (copiesUsed == 0)
				return;
			int index = template.transform.GetSiblingIndex() + 1;
			for (int i = 0; i < copiesUsed; i++, index++)
			{
				Transform copy = copies[i].root.transform;
				if (copy.GetSiblingIndex() != index)
					copy.SetSiblingIndex(index);
			}
		}

		/// <summary> The controls reached by a directional key, in the order the menu shows them, gathered anew after the entries are presented again. </summary>
		List<Control> Navigation()
		{
			if (!navigationStale)
				return navigation;
			navigationStale = false;
			navigation.Clear();
			// Only active objects are gathered, in hierarchy order, so hidden controls and spare copies are skipped.
			GetComponentsInChildren(false, transformScratch);
			for (int i = 0; i < transformScratch.Count; i++)
				if (controlsByRoot.TryGetValue(transformScratch[i].gameObject, out Control control) && control.Invocable)
					navigation.Add(control);
			transformScratch.Clear();
			return navigation;
		}

		void Wire()
		{
			wired = true;
			for (int i = 0; i < items.Count; i++)
			{
				ContextMenuItem item = items[i];
				GameObject target = item.Target;
				if (target == null)
					continue;
				if (item.Command != null)
				{
					Control control = new Control(this, target, item.Command, item.Label, item.WhenUnavailable);
					controls.Add(control);
					controlsByRoot[target] = control;
				}
				else if (template == null)
				{
					// The first empty item names the copies: the command it labels comes from every other command of the
					// field, which is how the menu can follow commands the authors did not list.
					templateLabel = LabelIndex(target, item.Label);
					templateWhenUnavailable = item.WhenUnavailable;
					template = target;
					// Each copy is made while this object is off the hierarchy and stays so whenever it isn't used:
					// cloning an active one would run its display code before its own label is given the command's title.
					target.SetActive(false);
				}
			}
		}

		void Unwire()
		{
			Highlight(-1);
			for (int i = 0; i < controls.Count; i++)
				controls[i].Release();
			for (int i = 0; i < copies.Count; i++)
			{
				copies[i].Release();
				// A copy belongs to the menu, so a field reading settings another time sweeps copies made for a set of commands that has gone.
				if (copies[i].root != null)
					Destroy(copies[i].root);
			}
			controls.Clear();
			copies.Clear();
			controlsByRoot.Clear();
			navigation.Clear();
			copiesUsed = 0;
			template = null;
			templateLabel = -1;
			wired = false;
		}

		/// <summary> The position of a label among the ones on its object, which is the same on that object and on every copy made of it. </summary>
		int LabelIndex(GameObject target, UniTextBase label)
		{
			if (label == null)
				return -1;
			target.GetComponentsInChildren(true, labelScratch);
			int index = labelScratch.IndexOf(label);
			labelScratch.Clear();
			if (index >= 0)
				return index;
			throw new InvalidOperationException($"{nameof(UniTextContextMenu)} '{name}': the label '{label.name}' of the item without a command lies outside its object '{target.name}', so the copies made of the object would not show their own titles.");
		}

		/// <summary> A copy of the template beside it, its label found at the position the template's label holds. </summary>
		Control CreateCopy()
		{
			GameObject copy = Instantiate(template, template.transform.parent, false);
			UniTextBase label = null;
			if (templateLabel >= 0)
			{
				copy.GetComponentsInChildren(true, labelScratch);
				label = labelScratch[templateLabel];
				labelScratch.Clear();
			}
			Control control = new Control(this, copy, null, label, templateWhenUnavailable);
			controlsByRoot[copy] = control;
			return control;
		}

		/// <summary> Moves the keyboard highlight through the controls' pointer enter and exit handlers, on one pointer object reused for every showing. </summary>
		void Highlight(int index)
		{
			if (index == highlighted)
				return;
			if (highlightPointer == null)
				highlightPointer = new PointerEventData(EventSystem.current);
			if (highlighted >= 0)
				navigation[highlighted].SetHighlighted(false, highlightPointer);
			highlighted = index;
			if (index >= 0)
				navigation[index].SetHighlighted(true, highlightPointer);
		}

		void SetShown(bool value)
		{
			if (canvasGroup == null)
				canvasGroup = GetComponent<CanvasGroup>();
			canvasGroup.alpha = value ? 1f : 0f;
			canvasGroup.interactable = value;
			canvasGroup.blocksRaycasts = value;
		}

		void PositionAt(in TextMenuPlacement at)
		{
			RectTransform rect = (RectTransform)transform;
			Canvas canvas = GetComponentInParent<Canvas>();
			if (canvas == null)
				return;
			RectTransform canvasRect = (RectTransform)canvas.transform;
			Camera camera = CanvasUtil.GetCanvasCamera(canvas.rootCanvas);
			// The controls changed a moment ago, and the size used to tell which edge to grow from has to be current too.
			LayoutRebuilder.ForceRebuildLayoutImmediate(rect);
			Vector2 size = rect.rect.size;
			Rect area = VisibleArea(canvasRect, camera);
			if (!ToCanvas(canvasRect, at.Point, camera, out Vector2 point))
				return;
			Vector2 pivot;
			Vector2 anchor;
			if (at.Trigger == TextMenuTrigger.Selection)
			{
				// Above the selection, or below it when there is no room at the top but room at the bottom.
				Rect span = at.HasTarget && ToCanvas(canvasRect, at.Target.min, camera, out Vector2 lower) && ToCanvas(canvasRect, at.Target.max, camera, out Vector2 higher)
					? Rect.MinMaxRect(Mathf.Min(lower.x, higher.x), Mathf.Min(lower.y, higher.y), Mathf.Max(lower.x, higher.x), Mathf.Max(lower.y, higher.y))
					: new Rect(point, Vector2.zero);
				bool above = span.yMax + size.y <= area.yMax || span.yMin - size.y < area.yMin;
				pivot = new Vector2(0.5f, above ? 0f : 1f);
				anchor = new Vector2(span.center.x, above ? span.yMax : span.yMin);
			}
			else
			{
				// At the point, growing down and to the right where there is room.
				bool above = point.y - size.y >= area.yMin;
				pivot = new Vector2(point.x + size.x <= area.xMax ? 0f : 1f, above ? 1f : 0f);
				anchor = point;
				if (!above && at.Trigger == TextMenuTrigger.Keyboard && at.HasTarget)
				{
					// Growing upward, the menu starts at the top of the target instead of covering it.
					if (ToCanvas(canvasRect, new Vector2(at.Point.x, at.Target.yMax), camera, out Vector2 glyph))
						anchor.y = glyph.y;
				}
			}
			rect.pivot = pivot;
			rect.position = canvasRect.TransformPoint(anchor);
			ShiftInto(rect, canvasRect, area);
		}

		/// <summary> The part of the canvas inside the screen's safe area and above the on-screen keyboard. </summary>
		static Rect VisibleArea(RectTransform canvas, Camera camera)
		{
			Rect area = canvas.rect;
			Rect safe = Screen.safeArea;
			Rect keyboard = UniTextNativeInput.KeyboardArea;
			if (keyboard.height > 0)
				safe.yMin = Mathf.Min(Mathf.Max(safe.yMin, keyboard.yMax), safe.yMax);
			if (!ToCanvas(canvas, safe.min, camera, out Vector2 min) || !ToCanvas(canvas, safe.max, camera, out Vector2 max))
				return area;
			return Rect.MinMaxRect(Mathf.Max(area.xMin, Mathf.Min(min.x, max.x)), Mathf.Max(area.yMin, Mathf.Min(min.y, max.y)),
				Mathf.Min(area.xMax, Mathf.Max(min.x, max.x)), Mathf.Min(area.yMax, Mathf.Max(min.y, max.y)));
		}

		void ShiftInto(RectTransform menu, RectTransform canvas, Rect area)
		{
			// Corners 0 and 2 are the bottom-left and top-right ends, whatever way the menu grows in.
			menu.GetWorldCorners(corners);
			Vector2 min = (Vector2)canvas.InverseTransformPoint(corners[0]);
			Vector2 max = (Vector2)canvas.InverseTransformPoint(corners[2]);
			Vector2 shift = Vector2.zero;
			if (min.x < area.xMin)
				shift.x = area.xMin - min.x;
			else if (max.x > area.xMax)
				shift.x = area.xMax - max.x;
			if (min.y < area.yMin)
				shift.y = area.yMin - min.y;
			else if (max.y > area.yMax)
				shift.y = area.yMax - max.y;
			if (shift == Vector2.zero)
				return;
			menu.position = canvas.TransformPoint((Vector2)canvas.InverseTransformPoint(menu.position) + shift);
		}

		static bool ToCanvas(RectTransform canvas, Vector2 screenPoint, Camera camera, out Vector2 local) =>
			RectTransformUtility.ScreenPointToLocalPointInRectangle(canvas, screenPoint, camera, out local);

		/// <summary> A transparent block behind the menu that closes it on a press outside. </summary>
		void ShowBlocker()
		{
			Transform parent = transform.parent;
			if (parent == null)
				return;
			if (blocker == null)
			{
				blocker = new GameObject("ContextMenuBlocker", typeof(RectTransform), typeof(Image), typeof(ContextMenuBlocker));
				Graphic graphic = blocker.GetComponent<Image>();
				graphic.color = new Color(0, 0, 0, 0);
				graphic.raycastTarget = true;
				blocker.GetComponent<ContextMenuBlocker>().menu = this;
			}
			RectTransform rect = (RectTransform)blocker.transform;
			rect.SetParent(parent, false);
			rect.StretchToParent();
			rect.SetAsLastSibling();
			blocker.SetActive(true);
		}

		void HideBlocker()
		{
			if (blocker != null)
				blocker.SetActive(false);
		}

		/// <summary> <include path="UniTextContextMenu.ContextMenuBlocker/class/summary"/> </summary>
		[AddComponentMenu("")] // Hidden from the inspector's Add Component dialog because this component is not meant to be attached by users.
		sealed class ContextMenuBlocker : MonoBehaviour, IPointerDownHandler
		{
			internal UniTextContextMenu menu;

			void IPointerDownHandler.OnPointerDown(PointerEventData eventData) => menu?.Hide();
		}

		/// <summary> One object of the menu and the button or toggle on it that runs the entry it shows. </summary>
		sealed class Control
		{
			internal readonly GameObject root;
			internal readonly TextCommand command;
			readonly UniTextBase label;
			readonly UnavailableMenuItem whenUnavailable;
			readonly Button button;
			readonly Toggle toggle;
			readonly List<Selectable> selectables = new List<Selectable>();
			readonly UnityEngine.Events.UnityAction click;
			readonly UnityEngine.Events.UnityAction<bool> toggled;
			bool available;
			/// <summary> The entry the control shows, or -1 while it is spare on a visible menu. </summary>
			internal int entry = -1;

			internal Control(UniTextContextMenu menu, GameObject root, TextCommand command, UniTextBase label, UnavailableMenuItem whenUnavailable)
			{
				this.root = root;
				this.command = command;
				this.label = label;
				this.whenUnavailable = whenUnavailable;
				root.GetComponentsInChildren(true, selectables);
				button = root.GetComponent<Button>();
				toggle = root.GetComponent<Toggle>();
				click = () => menu.Run(this);
				toggled = _ => menu.Run(this);
				if (button != null)
					button.onClick.AddListener(click);
				if (toggle != null)
					toggle.onValueChanged.AddListener(toggled);
			}

			/// <summary> Whether the control shows its entry: when it is available, or greyed out when it is not. </summary>
			internal bool Shown => entry >= 0 && (available || whenUnavailable == UnavailableMenuItem.Disable);

			internal bool Invocable => entry >= 0 && available;

			internal void Present(int index, in TextMenuEntry presented)
			{
				entry = index;
				available = presented.IsEnabled;
				if (!Shown)
					return;
				if (label != null)
					label.Text = presented.Title;
				if (whenUnavailable == UnavailableMenuItem.Disable)
					for (int i = 0; i < selectables.Count; i++)
						if (selectables[i] != null)
							selectables[i].interactable = available;
				if (toggle != null)
					toggle.SetIsOnWithoutNotify(presented.IsActive);
			}

			/// <summary> Returns whether the control is shown after this refresh. </summary>
			internal bool ApplyVisibility()
			{
				if (root == null)
					return false;
				bool shown = Shown;
				if (root.activeSelf != shown)
					root.SetActive(shown);
				return shown;
			}

			internal void SetHighlighted(bool highlighted, PointerEventData pointer)
			{
				// Each control raises the pointer enter and exit handlers of its own selectables, which show them highlighted.
				for (int i = 0; i < selectables.Count; i++)
				{
					Selectable selectable = selectables[i];
					if (selectable == null)
						continue;
					if (highlighted)
						selectable.OnPointerEnter(pointer);
					else
						selectable.OnPointerExit(pointer);
				}
			}

			internal void Release()
			{
				if (button != null)
					button.onClick.RemoveListener(click);
				if (toggle != null)
					toggle.onValueChanged.RemoveListener(toggled);
			}
		}
		sealed class __LS_items_StateListAccess : IStateListAccess<ContextMenuItem>
		{
			internal static readonly __LS_items_StateListAccess Instance = new __LS_items_StateListAccess();
			int IStateListAccess<ContextMenuItem>.Count(object owner) => ((UniTextContextMenu)owner).items?.Count ?? 0;
			ContextMenuItem IStateListAccess<ContextMenuItem>.Get(object owner, int index) => ((UniTextContextMenu)owner).items[index];
			void IStateListAccess<ContextMenuItem>.Mutate(object owner, in StateListMutation<ContextMenuItem> mutation)
			{
				UniTextContextMenu item = (UniTextContextMenu)owner;
				StateListRules.ValidateReferences(in mutation, false, true, "items");
				if (item.items == null)
				{
					List<ContextMenuItem> value = new List<ContextMenuItem>();
					mutation.ApplyTo(value);
					var rollback = mutation.CaptureRollback();
					mutation.CaptureCommitted();
					List<ContextMenuItem> previousValue = item.items;
					List<ContextMenuItem> replacementValue = value;
					item.items = replacementValue;
					try
					{
						item.CommitItemsState();
					}
					catch (Exception firstFailure)
					{
						rollback.CaptureCommitted();
						_ = item.items;
						item.items = previousValue;
						try
						{
							item.CommitItemsState();
						}
						catch (Exception rollbackFailure)
						{
							throw new AggregateException("State transition failed and its rollback also failed.", firstFailure, rollbackFailure);
						}
						throw;
					}
					return;
				}
				StateListMutation<ContextMenuItem> rollbackMutation = mutation.CaptureRollback();
				mutation.CaptureCommitted();
				try
				{
					mutation.ApplyTo(item.items);
					item.CommitItemsState();
				}
				catch (Exception firstFailure)
				{
					try
					{
						rollbackMutation.CaptureCommitted();
						rollbackMutation.ApplyTo(item.items);
						item.CommitItemsState();
					}
					catch (Exception rollbackFailure)
					{
						throw new AggregateException("State transition failed and its rollback also failed.", firstFailure, rollbackFailure);
					}
					throw;
				}
			}
		}

		void SetItemsState(List<ContextMenuItem> candidate)
		{
			if (candidate == null)
				candidate = new List<ContextMenuItem>();
			StateListMutation<ContextMenuItem> replacement = StateListMutation<ContextMenuItem>.CreateReplacement(candidate);
			StateListRules.ValidateReferences(in replacement, false, true, "items");
			bool changed = !StateCollection.ContentEquals<ContextMenuItem, ContextMenuItem.__LS_ValueSnapshot, ContextMenuItem.__LS_ValueSnapshotStrategy>(items, candidate);
			List<ContextMenuItem> previousValue = items;
			items = candidate;
			__LS_SetStateLink_items(__LS_StateLinksRetained);
			if (!changed)
				return;
			try
			{
				Rewire();
			}
			catch (Exception firstFailure)
			{
				items = previousValue;
				__LS_SetStateLink_items(__LS_StateLinksRetained);
				try
				{
					Rewire();
				}
				catch (Exception rollbackFailure)
				{
					throw new AggregateException("State transition failed and its rollback also failed.", firstFailure, rollbackFailure);
				}
				throw;
			}
		}

		void CommitItemsState()
		{
			__LS_SetStateLink_items(__LS_StateLinksRetained);
			Rewire();
		}

		void __LS_InitializeOwnedStateCore()
		{
			StateOwnership.Initialize(this);
		}

		void __LS_VisitOwnedStateCore(IStateOwnershipVisitor visitor)
		{
		}

		void __LS_BindStateCollectionsCore()
		{
		}

		void __LS_ValidateDeserializedStateCore()
		{
			if (items == null)
				items = new List<ContextMenuItem>();
			StateListRules.ValidateReferences(items, false, true, "items");
		}

		[System.CodeDom.Compiler.GeneratedCodeAttribute("BelraLix.StateCodeGen", "1.0")]
		void CaptureStateAfterDeserialize()
		{
			__LS_ValidateDeserializedStateCore();
			__LS_InitializeOwnedStateCore();
			__LS_BindStateCollectionsCore();
		}

		[NonSerialized]
		int __lsStateLinkRetainCount;
		[NonSerialized]
		bool __lsStateLinkTraversalActive;

		bool __LS_StateLinksRetained => __lsStateLinkRetainCount != 0;

		void IStateLinkGraph.RetainStateLinks()
		{
			if (__lsStateLinkTraversalActive)
				throw new System.InvalidOperationException("State link graphs must be acyclic and cannot be traversed reentrantly.");
			__lsStateLinkRetainCount = checked(__lsStateLinkRetainCount + 1);
			if (__lsStateLinkRetainCount != 1)
				return;
			__lsStateLinkTraversalActive = true;
			try
			{
				__LS_SetStateLinksRetainedCore(true);
			}
			catch (System.Exception firstFailure)
			{
				try
				{
					try
					{
						__LS_SetStateLinksRetainedCore(false);
					}
					catch (System.Exception rollbackFailure)
					{
						throw new System.AggregateException("State link retention failed and its rollback also failed.", firstFailure, rollbackFailure);
					}
				}
				finally
				{
					__lsStateLinkRetainCount = 0;
				}
				throw;
			}
			finally
			{
				__lsStateLinkTraversalActive = false;
			}
		}

		void IStateLinkGraph.ReleaseStateLinks()
		{
			if (__lsStateLinkTraversalActive)
				throw new System.InvalidOperationException("State link graphs must be acyclic and cannot be traversed reentrantly.");
			if (__lsStateLinkRetainCount == 0)
				throw new System.InvalidOperationException("State links cannot be released without a matching retain.");
			if (__lsStateLinkRetainCount != 1)
			{
				__lsStateLinkRetainCount--;
				return;
			}
			__lsStateLinkTraversalActive = true;
			try
			{
				__LS_SetStateLinksRetainedCore(false);
				__lsStateLinkRetainCount = 0;
			}
			finally
			{
				__lsStateLinkTraversalActive = false;
			}
		}

		int IStateLinkGraph.FindStateGraphTargets(IStateLinkGraph sourceRoot, IStateChangeSource source, ref IStateMemberReplay target)
		{
			if (__lsStateLinkTraversalActive)
				throw new System.InvalidOperationException("State link graphs must be acyclic and cannot be traversed reentrantly.");
			__lsStateLinkTraversalActive = true;
			try
			{
				int count = 0;
				if (sourceRoot is UniTextContextMenu sourceOwner && ReferenceEquals(sourceOwner, source))
				{
					target = this;
					count++;
				}
				count += __LS_FindStateGraphTargetsCore(sourceRoot, source, ref target);
				return count;
			}
			finally
			{
				__lsStateLinkTraversalActive = false;
			}
		}

		void __LS_OnStateLink_items(IStateChangeSource source, in StateChange change)
		{
			OnItemChanged(source, in change);
		}

		[NonSerialized]
		ReferenceBinding<ContextMenuItem> __lsStateLinkBinding_items;

		void __LS_LinkStateItem_items(ContextMenuItem item)
		{
			IStateLinkGraph __lsGraphTarget = item as IStateLinkGraph;
			if (__lsGraphTarget != null)
				__lsGraphTarget.RetainStateLinks();
			IStateChangeSource __lsSource = item as IStateChangeSource;
			if (__lsSource != null)
				__lsSource.Changed += __lsStateLinkHandler_items;
		}

		void __LS_UnlinkStateItem_items(ContextMenuItem item)
		{
			IStateChangeSource __lsSource = item as IStateChangeSource;
			if (__lsSource != null)
				__lsSource.Changed -= __lsStateLinkHandler_items;
			IStateLinkGraph __lsGraphTarget = item as IStateLinkGraph;
			if (__lsGraphTarget != null)
				__lsGraphTarget.ReleaseStateLinks();
		}

		[NonSerialized]
		StateChangedHandler __lsStateLinkHandler_items;

		void __LS_SetStateLink_items(bool retained)
		{
			if (__lsStateLinkHandler_items == null)
				__lsStateLinkHandler_items = __LS_OnStateLink_items;
			if (__lsStateLinkBinding_items == null)
				__lsStateLinkBinding_items = new ReferenceBinding<ContextMenuItem>(__LS_LinkStateItem_items, __LS_UnlinkStateItem_items);
			if (retained)
			{
				__lsStateLinkBinding_items.Reconcile(items);
			}
			else
			{
				__lsStateLinkBinding_items.Clear();
			}
		}

		void __LS_SetStateLinksRetainedCore(bool retained)
		{
			__LS_SetStateLink_items(retained);
		}

		int __LS_FindStateGraphTargetsCore(IStateLinkGraph sourceRoot, IStateChangeSource source, ref IStateMemberReplay target)
		{
			int count = 0;
			if (sourceRoot is UniTextContextMenu __lsSourceOwner)
			{
				count += StateGraphReplay.FindItemTargets(__lsSourceOwner.items, items, source, ref target);
			}
			return count;
		}

		bool __LS_ReplayStateMemberCore(IStateMemberReplay source, StateMember member)
		{
			return false;
		}

		void IStateOwnershipContainer.VisitOwnedState(IStateOwnershipVisitor visitor)
		{
			__LS_VisitOwnedStateCore(visitor);
		}

		bool IStateMemberReplay.ReplayStateMember(IStateMemberReplay source, StateMember member)
		{
			if (source == null)
				throw new System.ArgumentNullException(nameof(source));
			if (!member.IsValid)
				throw new System.ArgumentException("A generated member token is required.", nameof(member));
			return __LS_ReplayStateMemberCore(source, member);
		}
	}
}

/*
 * Runs a serialized list of entries, each firing its UnityEvent when its TriggerEvent arrives.
 * Bind records which kinds are present as bits in bound. It subscribes reused delegates to an
 * Interactable on this same object for the press, submit, cancel, move and jump kinds, and follows
 * the nearest InteractionStateHost in the parents when state entries exist; Unbind reverses all of
 * this. The interface methods raise entries directly, except for the kinds an Interactable here
 * already delivers. Some pointer events that no entry answers, and that no other handler on this
 * object takes, are forwarded to the parent. Add, Remove, reparenting and host enables rebuild the
 * bindings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace BelraLix
{
	/// <summary>
	/// Runs the actions of its entries when this object receives the matching events,
	/// and forwards pointer events no entry answers to its parent.
	/// </summary>
	[DisallowMultipleComponent]
	[AddComponentMenu(BelraLixCore.Menu.AddComponent.BelraLixEventTrigger)]
	public sealed class BelraLixEventTrigger
		: MonoBehaviour,
			IPointerEnterHandler,
			IPointerExitHandler,
			IPointerMoveHandler,
			IPointerDownHandler,
			IPointerUpHandler,
			IPointerClickHandler,
			IInitializePotentialDragHandler,
			IBeginDragHandler,
			IDragHandler,
			IEndDragHandler,
			IDropHandler,
			IScrollHandler,
			IPressWithinHandler,
			IUpdateSelectedHandler,
			ISelectHandler,
			IDeselectHandler,
			IMoveHandler,
			ISubmitHandler,
			ICancelHandler,
			IStateHostFollower
	{
		/// <summary>
		/// One row: a TriggerEvent kind and its action, plus an InteractionStateSpec for the state
		/// kinds. The compiled matcher and last match result exist only at runtime.
		/// </summary>
		[Serializable]
		public sealed class Entry
		{
			// Only the state kinds read it.
			[Tooltip("States that must start or stop matching, for State Entered and State Exited.")]
			[SerializeField]
			private InteractionStateSpec states;

			// Compiled when the subscriptions bind.
			[NonSerialized]
			internal InteractionStateSpec.Matcher matcher;
			/// <summary>
			/// Last match result against the host's states. Bind seeds it so that Follow runs the
			/// action only on a later change.
			/// </summary>
			[NonSerialized]
			internal bool matched;

			[Tooltip("The event that runs the action.")]
			[SerializeField]
			private TriggerEvent kind = TriggerEvent.PointerClick;

			[Tooltip("What runs when the event arrives; state events pass no event data.")]
			[SerializeField]
			private UnityEvent<BaseEventData> action = new UnityEvent<BaseEventData>();

			public Entry()
			{
			}

			public Entry(TriggerEvent kind, InteractionStateSpec states = default)
			{
				this.kind = kind;
				this.states = states;
			}

			public TriggerEvent Kind => kind;

			public InteractionStateSpec States => states;

			public UnityEvent<BaseEventData> Action => action;
		}

		/// <summary>
		/// Each mask sets bit 1 &lt;&lt; kind, so TriggerEvent values must stay below 32 to get
		/// distinct bits in a uint.
		/// </summary>
		const uint PressEvents =
			1u << (int)TriggerEvent.PointerDown |
			1u << (int)TriggerEvent.PointerUp |
			1u << (int)TriggerEvent.PointerClick;

		const uint DragEvents =
			1u << (int)TriggerEvent.InitializePotentialDrag |
			1u << (int)TriggerEvent.BeginDrag |
			1u << (int)TriggerEvent.Drag |
			1u << (int)TriggerEvent.EndDrag;

		/// <summary>
		/// Bind maps a JumpKey value k to JumpUp + k, so these four kinds must stay consecutive and
		/// in JumpKey order.
		/// </summary>
		const uint JumpEvents =
			1u << (int)TriggerEvent.JumpUp |
			1u << (int)TriggerEvent.JumpDown |
			1u << (int)TriggerEvent.JumpLeft |
			1u << (int)TriggerEvent.JumpRight;

		const uint StateEvents =
			1u << (int)TriggerEvent.StateEntered |
			1u << (int)TriggerEvent.StateExited;

		[Tooltip("What runs when this object hears each event, in order.")]
		[SerializeField]
		List<Entry> entries = new List<Entry>();

		/// <summary>
		/// Bit set of the entry kinds seen by the last Bind. It is zero while unbound, so Raise
		/// does nothing before OnEnable.
		/// </summary>
		[NonSerialized]
		uint bound;
		[NonSerialized]
		Interactable surface;
		[NonSerialized]
		InteractionStateHost host;

		/// <summary>
		/// Each delegate is created once and reused, so Unbind removes the same instance that Bind
		/// added.
		/// </summary>
		[NonSerialized]
		System.Action<PointerEventData> pressed;
		[NonSerialized]
		System.Action<PointerEventData> released;
		[NonSerialized]
		System.Action<PointerEventData> clicked;
		[NonSerialized]
		System.Action<BaseEventData> submitted;
		[NonSerialized]
		System.Action<BaseEventData> cancelled;
		[NonSerialized]
		System.Action<UnityEngine.EventSystems.AxisEventData> moving;
		[NonSerialized]
		System.Action<JumpKey, BaseEventData> jumping;
		[NonSerialized]
		System.Action<InteractionStateSet> statesChanged;

		public IReadOnlyList<Entry> Entries => entries;

		/// <summary>
		/// In play mode, Rebind makes the new entry live at once; otherwise the next OnEnable binds
		/// it.
		/// </summary>
		public Entry Add(TriggerEvent kind, InteractionStateSpec states = default)
		{
			Entry entry = new Entry(kind, states);
			entries.Add(entry);
			Rebind();
			return entry;
		}

		/// <summary>
		/// Returns false and leaves the bindings untouched when the entry is not in the list.
		/// </summary>
		public bool Remove(Entry entry)
		{
			if (!entries.Remove(entry))
			{
				return false;
			}

			Rebind();
			return true;
		}

		void OnEnable()
		{
			Bind();
		}

		void OnDisable()
		{
			Unbind();
		}

		void OnTransformParentChanged()
		{
			// Only state entries depend on the parent chain, so a reparent rebinds only when they
			// exist and the nearest host differs.
			if ((bound & StateEvents) != 0u &&
				GetComponentInParent<InteractionStateHost>() != host)
			{
				Rebind();
			}
		}

		void IStateHostFollower.OnStateHostEnabled(InteractionStateHost enabled)
		{
			// && binds before ||. This rebinds when a different Interactable on this same object
			// enables, or when state entries exist and the nearest host has changed.
			if (enabled is Interactable stated &&
				stated.gameObject == gameObject &&
				stated != surface ||
				(bound & StateEvents) != 0u &&
				GetComponentInParent<InteractionStateHost>() != host)
			{
				Rebind();
			}
		}

		// Entries subscribe to the Interactable on their own object. Press,
		// navigation, and jump channels attach only while some entry answers them.
		void Rebind()
		{
			// Disabled or outside play mode nothing is bound, and OnEnable will call Bind later.
			if (!isActiveAndEnabled || !Application.isPlaying)
			{
				return;
			}

			// Unbinding first keeps any delegate from being subscribed twice.
			Unbind();
			Bind();
		}

		void Bind()
		{
			// Bits and matchers are rebuilt from the list each time, so removed entries leave
			// nothing behind.
			bound = 0u;
			foreach (Entry entry in entries)
			{
				bound |= 1u << (int)entry.Kind;
				entry.matcher = entry.States.Compile();
			}

			// Only an Interactable on this very object serves as the surface; one on a parent is
			// not used.
			surface = TryGetComponent(out Interactable owner) ? owner : null;
			if (surface != null)
			{
				if (Has(TriggerEvent.PointerDown))
				{
					surface.Pressed += pressed ??= data => Raise(TriggerEvent.PointerDown, data);
				}

				if (Has(TriggerEvent.PointerUp))
				{
					surface.Released += released ??= data => Raise(TriggerEvent.PointerUp, data);
				}

				if (Has(TriggerEvent.PointerClick))
				{
					surface.Clicked += clicked ??= data => Raise(TriggerEvent.PointerClick, data);
				}

				if (Has(TriggerEvent.Submit))
				{
					surface.Submitted += submitted ??= data => Raise(TriggerEvent.Submit, data);
				}

				if (Has(TriggerEvent.Cancel))
				{
					surface.Cancelled += cancelled ??= data => Raise(TriggerEvent.Cancel, data);
				}

				if (Has(TriggerEvent.Move))
				{
					surface.Moving += moving ??= data => Raise(TriggerEvent.Move, data);
				}

				if ((bound & JumpEvents) != 0u)
				{
					// For example, a JumpKey whose value is 2 raises JumpUp + 2.
					surface.Jumping += jumping ??= (key, data) => Raise(
						(TriggerEvent)((int)TriggerEvent.JumpUp + (byte)key),
						data);
				}
			}

			if ((bound & StateEvents) == 0u)
			{
				return;
			}

			// GetComponentInParent checks this object first, so a host here wins over one higher
			// up.
			host = GetComponentInParent<InteractionStateHost>();
			if (host == null)
			{
				return;
			}

			host.StatesChanged += statesChanged ??= Follow;
			InteractionStateSet states = host.States;
			// Seeding each entry's match from the current states means Follow fires only on later
			// changes.
			foreach (Entry entry in entries)
			{
				entry.matched = entry.matcher.Matches(states);
			}
		}

		void Unbind()
		{
			// ReferenceEquals bypasses Unity's destroyed-object equality, so handlers are still
			// removed from a surface that has been destroyed.
			if (!ReferenceEquals(surface, null))
			{
				surface.Pressed -= pressed;
				surface.Released -= released;
				surface.Clicked -= clicked;
				surface.Submitted -= submitted;
				surface.Cancelled -= cancelled;
				surface.Moving -= moving;
				surface.Jumping -= jumping;
				surface = null;
			}

			if (!ReferenceEquals(host, null))
			{
				host.StatesChanged -= statesChanged;
			}
			host = null;
			// With bound at zero, the reparent and host-enable checks skip their host comparison
			// until the next Bind.
			bound = 0u;
		}

		bool Has(TriggerEvent kind) =>
			(bound & (1u << (int)kind)) != 0u;

		void Raise(
			TriggerEvent kind,
			BaseEventData eventData)
		{
			// Rejects by bit before scanning the list.
			if (!Has(kind))
			{
				return;
			}

			// Every entry of the kind runs, in list order.
			for (int i = 0; i < entries.Count; i++)
			{
				if (entries[i].Kind == kind)
				{
					entries[i].Action.Invoke(eventData);
				}
			}
		}

		// Runs the state entries whose match changed with the host's states.
		void Follow(InteractionStateSet states)
		{
			for (int i = 0; i < entries.Count; i++)
			{
				Entry entry = entries[i];
				TriggerEvent kind = entry.Kind;

				if (kind != TriggerEvent.StateEntered &&
					kind != TriggerEvent.StateExited)
				{
					continue;
				}

				bool matched = entry.matcher.Matches(states);
				if (matched == entry.matched)
				{
					continue;
				}

				entry.matched = matched;
				// StateEntered runs when the match turns true, and StateExited when it turns
				// false. For example, a change from false to true runs only the StateEntered
				// entries.
				if (matched == (entry.Kind == TriggerEvent.StateEntered))
				{
					// A state has no event data to carry.
					entry.Action.Invoke(null);
				}
			}
		}

		/// <summary>
		/// Uses Unity equality, so a destroyed Interactable no longer counts as present.
		/// </summary>
		bool OnSurface =>
			surface != null;

		/// <summary>
		/// Shared scratch list for GetComponents. It is cleared after each use so it holds no
		/// component references between calls.
		/// </summary>
		static readonly List<Component> handlers = new List<Component>();

		// Forwards to the parent only when no other enabled component on this
		// object handles the event.
		void PassOn<T>(
			PointerEventData eventData,
			ExecuteEvents.EventFunction<T> handler)
			where T : IEventSystemHandler
		{
			if (!AnsweredHere<T>())
			{
				PointerForward.ToParent(this, eventData, handler);
			}
		}

		bool AnsweredHere<T>()
			where T : IEventSystemHandler
		{
			GetComponents(handlers);
			bool answered = false;
			foreach (Component candidate in handlers)
			{
				// A non-Behaviour component counts whenever it implements T; a Behaviour counts
				// only while active and enabled.
				if (candidate != this &&
					candidate is T &&
					(!(candidate is Behaviour active) || active.isActiveAndEnabled))
				{
					answered = true;
					break;
				}
			}

			handlers.Clear();
			return answered;
		}

		public void OnPointerEnter(PointerEventData eventData) =>
			Raise(TriggerEvent.PointerEnter, eventData);

		public void OnPointerExit(PointerEventData eventData) =>
			Raise(TriggerEvent.PointerExit, eventData);

		public void OnPointerMove(PointerEventData eventData) =>
			Raise(TriggerEvent.PointerMove, eventData);

		// Declined when an Interactable sits on this object; its channels raise
		// these entries instead.
		public void OnPointerDown(PointerEventData eventData)
		{
			if (OnSurface)
			{
				return;
			}

			// Any press entry, even one of another press kind, keeps the event here. With only a
			// PointerClick entry, pointer down is neither raised nor forwarded.
			if ((bound & PressEvents) == 0u)
			{
				PassOn<IPointerDownHandler>(eventData, ExecuteEvents.pointerDownHandler);
			}
			else
			{
				Raise(TriggerEvent.PointerDown, eventData);
			}
		}

		public void OnPointerUp(PointerEventData eventData)
		{
			if (OnSurface)
			{
				return;
			}

			if ((bound & PressEvents) == 0u)
			{
				PassOn<IPointerUpHandler>(eventData, ExecuteEvents.pointerUpHandler);
			}
			else
			{
				Raise(TriggerEvent.PointerUp, eventData);
			}
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if (OnSurface)
			{
				return;
			}

			if ((bound & PressEvents) == 0u)
			{
				PassOn<IPointerClickHandler>(eventData, ExecuteEvents.pointerClickHandler);
			}
			else
			{
				Raise(TriggerEvent.PointerClick, eventData);
			}
		}

		// The start of a drag forwards to the parent when no drag entry answers it.
		public void OnInitializePotentialDrag(PointerEventData eventData)
		{
			// Likewise, any drag entry keeps the start of a drag here instead of forwarding it.
			if ((bound & DragEvents) == 0u)
			{
				PassOn<IInitializePotentialDragHandler>(
					eventData,
					ExecuteEvents.initializePotentialDrag);
			}
			else
			{
				Raise(TriggerEvent.InitializePotentialDrag, eventData);
			}
		}

		public void OnBeginDrag(PointerEventData eventData)
		{
			if ((bound & DragEvents) != 0u)
			{
				Raise(TriggerEvent.BeginDrag, eventData);
			}
			else if (!AnsweredHere<IBeginDragHandler>())
			{
				// Begin-drag goes through DragToParent rather than the generic ToParent forward.
				PointerForward.DragToParent(this, eventData);
			}
		}

		/// <summary>
		/// Drag and EndDrag are never forwarded; without a matching entry they do nothing.
		/// </summary>
		public void OnDrag(PointerEventData eventData) =>
			Raise(TriggerEvent.Drag, eventData);

		public void OnEndDrag(PointerEventData eventData) =>
			Raise(TriggerEvent.EndDrag, eventData);

		public void OnDrop(PointerEventData eventData)
		{
			// Drop and scroll test their own kind rather than a group mask.
			if (Has(TriggerEvent.Drop))
			{
				Raise(TriggerEvent.Drop, eventData);
				return;
			}

			PassOn<IDropHandler>(eventData, ExecuteEvents.dropHandler);
		}

		public void OnScroll(PointerEventData eventData)
		{
			if (Has(TriggerEvent.Scroll))
			{
				Raise(TriggerEvent.Scroll, eventData);
				return;
			}

			PassOn<IScrollHandler>(eventData, ExecuteEvents.scrollHandler);
		}

		public void OnPressWithin(PointerEventData eventData) =>
			Raise(TriggerEvent.PressWithin, eventData);

		public void OnUpdateSelected(BaseEventData eventData) =>
			Raise(TriggerEvent.UpdateSelected, eventData);

		public void OnSelect(BaseEventData eventData) =>
			Raise(TriggerEvent.Select, eventData);

		public void OnDeselect(BaseEventData eventData) =>
			Raise(TriggerEvent.Deselect, eventData);

		// With an Interactable on this object, its Moving, Submitted and Cancelled
		// channels raise these entries, so each runs exactly once.
		public void OnMove(UnityEngine.EventSystems.AxisEventData eventData)
		{
			if (!OnSurface)
			{
				Raise(TriggerEvent.Move, eventData);
			}
		}

		public void OnSubmit(BaseEventData eventData)
		{
			if (!OnSurface)
			{
				Raise(TriggerEvent.Submit, eventData);
			}
		}

		public void OnCancel(BaseEventData eventData)
		{
			if (!OnSurface)
			{
				Raise(TriggerEvent.Cancel, eventData);
			}
		}
	}
}

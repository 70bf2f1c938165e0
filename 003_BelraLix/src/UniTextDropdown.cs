/*
 * A uGUI Selectable dropdown whose caption and popup list show OptionData entries. Its serialized
 * fields change only through state setters that call an apply hook, and a hook that throws makes
 * the setter restore the old value. Show copies an inactive list template, clones one item per
 * option, stacks the items from the top down, links them for keyboard navigation, and flips the
 * list on any axis where it leaves the root canvas. It also places a full-screen blocker button
 * one sorting order below the list. Hide fades the list out and then calls DestroyPopup, which is
 * the one teardown path and also runs on disable and on any failed Show.
 */
using System;
using System.Collections;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using BelraLix;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BelraLix
{
	[AddComponentMenu("BelraLix/UniText/UniTextDropdown"), DisallowMultipleComponent, RequireComponent(typeof(RectTransform))]
	public partial class UniTextDropdown : Selectable, IPointerClickHandler, ISubmitHandler, ICancelHandler,
		IStateOwnershipContainer, IStateMemberReplay, IStateAccessSource, IPropertySource
	{
		/// <summary>
		/// A change to either template only destroys an open popup, so the next Show rebuilds from
		/// the new template.
		/// </summary>
		[StateProperty(nameof(ApplyTemplateChange)), SerializeField] private RectTransform template;
		[StateProperty(nameof(ApplyTemplateChange)), SerializeField] private Button blockerTemplate;
		[StateProperty(nameof(RefreshShownValue)), SerializeField] private UniText captionText;
		[StateProperty(nameof(RefreshShownValue)), SerializeField] private Image captionImage;
		[StateProperty(nameof(ApplyOptionsChange)), SerializeField] private Graphic placeholder;
		/// <summary>
		/// The deserialization check in the state partial replaces a null array with an empty one,
		/// so code here reads options.Length without a null check.
		/// </summary>
		[StateList(nameof(ApplyOptionsChange)), SerializeField] private OptionData[] options = Array.Empty<OptionData>();
		/// <summary>
		/// -1 means no selection. ClampValue allows it only when a placeholder is assigned or when
		/// there are no options.
		/// </summary>
		[StateField(nameof(ApplyValueChange)), SerializeField] private int value;
		[StatePassive, SerializeField] private DropdownEvent onValueChanged = new();
		/// <summary>
		/// The setter turns negative values into 0 and rejects NaN and infinity through
		/// ValidateFadeDuration.
		/// </summary>
		[NumberStateProperty(nameof(ApplyFadeDurationChange), Min = 0d, Validator = nameof(ValidateFadeDuration)), SerializeField, Min(0f)] private float fadeDuration = .15f;

		/// <summary>
		/// A non-null dropdown means the popup exists, and IsExpanded relies on exactly that.
		/// </summary>
		[NonSerialized] private GameObject dropdown;
		[NonSerialized] private Button blocker;
		[NonSerialized] private CanvasGroup dropdownGroup;
		[NonSerialized] private Coroutine fadeCoroutine;
		/// <summary>
		/// Stays true while the list fades out, from Hide until DestroyPopup resets it.
		/// </summary>
		[NonSerialized] private bool closing;
		/// <summary>
		/// While true, ApplyValueChange updates the display but does not invoke onValueChanged.
		/// </summary>
		[NonSerialized] private bool suppressNotification;

		private readonly List<UniTextDropdownItem> items = new();
		/// <summary>
		/// A reused buffer for GetWorldCorners, so positioning the list allocates nothing.
		/// </summary>
		private readonly Vector3[] corners = new Vector3[4];

		public int Value
		{
			get => value;
			// The value is clamped before it reaches the state setter, and ApplyValueChange clamps
			// it again.
			set => SetValueState(ClampValue(value));
		}
		public DropdownEvent OnValueChanged => onValueChanged;
		public bool IsExpanded => dropdown != null;

		protected override void Awake()
		{
			base.Awake();
			// Both templates must be inactive, because ValidateTemplates rejects active ones.
			// Deactivating them here also keeps the template objects from rendering.
			if (template != null) template.gameObject.SetActive(false);
			if (blockerTemplate != null) blockerTemplate.gameObject.SetActive(false);
		}
		protected override void OnEnable()
		{
			base.OnEnable();
			// Re-clamps the value in case the options changed while the component was disabled.
			RefreshSelection();
		}
		protected override void OnDisable()
		{
			// Tears the popup down immediately, without a fade, because a disabled component
			// cannot run the fade coroutine.
			DestroyPopup();
			base.OnDisable();
		}

		/// <summary>
		/// With 3 options and no placeholder, 5 becomes 2 and -1 becomes 0. With a placeholder, -1
		/// stays -1. With no options, any input gives -1.
		/// </summary>
		private int ClampValue(int candidate) =>
			options.Length == 0 ? -1 : Mathf.Clamp(candidate, placeholder != null ? -1 : 0, options.Length - 1);
		/// <summary>
		/// Restores the earlier flag instead of clearing it, so nested suppressed calls stay
		/// suppressed.
		/// </summary>
		public void SetValueWithoutNotify(int input)
		{
			bool previous = suppressNotification;
			suppressNotification = true;
			try { SetValueState(ClampValue(input)); }
			finally { suppressNotification = previous; }
		}
		/// <summary>
		/// Called with a reference to the field itself after the setter stores the new value. The
		/// event fires only when the clamped result differs from the previous value.
		/// </summary>
		private void ApplyValueChange(int previous, ref int current)
		{
			current = ClampValue(current);
			RefreshShownValue();
			if (previous != current && !suppressNotification) onValueChanged.Invoke(current);
		}
		/// <summary>
		/// An open list is rebuilt so its items match the new options. A list that is fading out is
		/// left destroyed.
		/// </summary>
		private void ApplyOptionsChange()
		{
			RefreshSelection();
			bool expanded = IsExpanded && !closing;
			DestroyPopup();
			if (expanded) Show();
		}
		/// <summary>
		/// Reassigning an out-of-range value already refreshes the display through
		/// ApplyValueChange, so the explicit refresh is only needed when the value is unchanged.
		/// </summary>
		private void RefreshSelection()
		{
			int clamped = ClampValue(value);
			if (clamped != value) SetValueWithoutNotify(clamped);
			else RefreshShownValue();
		}
		private void ApplyTemplateChange() => DestroyPopup();
		private void ApplyFadeDurationChange()
		{
			// Restarts the running fade toward its current target, using the new duration from the
			// current alpha.
			if (IsExpanded) FadeTo(closing ? 0f : 1f);
		}
		private void ValidateFadeDuration(float candidate)
		{
			if (float.IsNaN(candidate) || float.IsInfinity(candidate))
				throw new ArgumentOutOfRangeException(nameof(candidate), "Fade duration must be finite.");
		}
		public void RefreshShownValue()
		{
			// For -1 or an out-of-range value, the default OptionData gives empty text and a null
			// image, which hides the caption image and shows the placeholder.
			bool valid = value >= 0 && value < options.Length;
			OptionData option = valid ? options[value] : default;
			if (captionText != null) captionText.Text = option.Text;
			if (captionImage != null)
			{
				captionImage.sprite = option.Image;
				captionImage.enabled = option.Image != null;
			}
			if (placeholder != null) placeholder.enabled = !valid;
			// Sets item toggles without triggering their listeners, so refreshing the display
			// cannot feed back into SelectItem.
			for (int i = 0; i < items.Count; i++) items[i].Toggle.SetIsOnWithoutNotify(i == value);
		}
		public void AddOptions(IReadOnlyList<OptionData> additions)
		{
			AddOptions(additions, option => option);
		}
		public void AddOptions(IReadOnlyList<string> additions)
		{
			AddOptions(additions, text => new OptionData(text));
		}
		public void AddOptions(IReadOnlyList<Sprite> additions)
		{
			AddOptions(additions, image => new OptionData(image));
		}
		/// <summary>
		/// Builds a fresh combined array, because the options array is always replaced as a whole
		/// and never grown in place.
		/// </summary>
		private void AddOptions<T>(IReadOnlyList<T> additions, Func<T, OptionData> convert)
		{
			if (additions == null) throw new ArgumentNullException(nameof(additions));
			OptionData[] next = new OptionData[options.Length + additions.Count];
			for (int i = 0; i < options.Length; i++) next[i] = options[i];
			for (int i = 0; i < additions.Count; i++) next[options.Length + i] = convert(additions[i]);
			Options.ReplaceAll(next);
		}
		public void ClearOptions() => Options.Clear();

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			// Only the left button opens the list, and right or middle clicks are ignored.
			if (eventData.button == PointerEventData.InputButton.Left) Show();
		}
		public virtual void OnSubmit(BaseEventData eventData) => Show();
		public virtual void OnCancel(BaseEventData eventData) => Hide();

		public void Show()
		{
			if (!IsActive() || !IsInteractable() || options.Length == 0) return;
			// A list that is still fading out is destroyed at once, so the new list opens from a
			// clean state.
			if (closing) DestroyPopup();
			if (IsExpanded) return;
			Canvas rootCanvas = GetComponentInParent<Canvas>() ?? throw new InvalidOperationException("A dropdown must be inside a Canvas.");
			ValidateTemplates();
			Canvas root = rootCanvas.rootCanvas;

			try
			{
				// The dropdown field is assigned first, so a throw at any later step leaves
				// DestroyPopup something to clean up.
				dropdown = CreateDropdownList(template.gameObject);
				dropdown.name = "Dropdown List";
				RectTransform dropdownRect = (RectTransform)dropdown.transform;
				dropdownRect.SetParent(transform, false);
				Canvas listCanvas = dropdown.GetComponent<Canvas>();
				// Sorting is overridden so the list draws in its own canvas on the root canvas's
				// sorting layer.
				listCanvas.overrideSorting = true;
				listCanvas.sortingLayerID = root.sortingLayerID;
				dropdownGroup = dropdown.GetComponent<CanvasGroup>();
				// The list starts fully transparent and FadeTo brings it to full opacity.
				dropdownGroup.alpha = 0f;
				dropdownGroup.interactable = true;
				dropdownGroup.blocksRaycasts = true;

				UniTextDropdownItem source = dropdown.GetComponentInChildren<UniTextDropdownItem>(true);
				BuildItems(source, dropdownRect, (RectTransform)root.transform);
				blocker = CreateBlocker(root);
				blocker.onClick.AddListener(Hide);
				blocker.gameObject.SetActive(true);
				dropdown.SetActive(true);
				FadeTo(1f);
				// A value of -1 focuses the first item. The Length check at the top guarantees at
				// least one item exists.
				items[Mathf.Max(0, value)].Toggle.Select();
			}
			catch
			{
				DestroyPopup();
				throw;
			}
		}
		private void ValidateTemplates()
		{
			if (template == null || blockerTemplate == null) throw new InvalidOperationException("Assign the dropdown's list and blocker templates.");
			// A template that is or contains this dropdown would copy the dropdown itself into its
			// own list.
			if (template == (RectTransform)transform || transform.IsChildOf(template)) throw new InvalidOperationException("The list template cannot contain its owning dropdown.");
			if (template.gameObject.activeSelf || blockerTemplate.gameObject.activeSelf) throw new InvalidOperationException("Dropdown list and blocker templates must be inactive.");
			if (template.GetComponent<Canvas>() == null || template.GetComponent<CanvasGroup>() == null || template.GetComponent<BaseRaycaster>() == null ||
				blockerTemplate.GetComponent<Canvas>() == null || blockerTemplate.GetComponent<BaseRaycaster>() == null || blockerTemplate.targetGraphic == null)
				throw new InvalidOperationException("The list requires a Canvas, CanvasGroup and raycaster; the blocker requires a Canvas, raycaster and target graphic.");
			UniTextDropdownItem source = template.GetComponentInChildren<UniTextDropdownItem>(true);
			if (source == null || source.transform == template || source.transform.parent is not RectTransform)
				throw new InvalidOperationException("The list template requires a UniTextDropdownItem under a RectTransform content container.");
			source.ValidateTemplate();
		}
		private void BuildItems(UniTextDropdownItem source, RectTransform dropdownRect, RectTransform canvasRect)
		{
			RectTransform itemRect = (RectTransform)source.transform;
			RectTransform content = (RectTransform)itemRect.parent;
			Vector2 itemSize = itemRect.rect.size;
			// These offsets are the gaps between the template item's bottom and top edges and the
			// content container's edges, and they are used to size the content below.
			Vector2 offsetMin = itemRect.rect.min - content.rect.min + (Vector2)itemRect.localPosition;
			Vector2 offsetMax = itemRect.rect.max - content.rect.max + (Vector2)itemRect.localPosition;
			// Hides the copied template item so that only the clones appear.
			source.gameObject.SetActive(false);

			for (int index = 0; index < options.Length; index++)
			{
				UniTextDropdownItem item = CreateItem(source);
				items.Add(item);
				RectTransform rect = (RectTransform)item.transform;
				rect.SetParent(content, false);
				item.name = "Item " + index;
				item.Bind(this, index, options[index], index == value);

				// Anchors each item to the content's bottom, with index 0 placed highest. For
				// example, with 3 items, a height of 20, pivot 0.5 and offsetMin.y 0, index 0 sits
				// at 50 and index 2 at 10.
				rect.anchorMin = new Vector2(rect.anchorMin.x, 0f);
				rect.anchorMax = new Vector2(rect.anchorMax.x, 0f);
				rect.anchoredPosition = new Vector2(rect.anchoredPosition.x,
					offsetMin.y + itemSize.y * (options.Length - 1 - index + rect.pivot.y));
				rect.sizeDelta = new Vector2(rect.sizeDelta.x, itemSize.y);
				item.gameObject.SetActive(true);
			}
			// Navigation is explicit and stops at both ends, with no wrap-around. Left and right
			// move the same way as up and down.
			for (int index = 0; index < items.Count; index++)
			{
				Toggle up = index > 0 ? items[index - 1].Toggle : null;
				Toggle down = index + 1 < items.Count ? items[index + 1].Toggle : null;
				items[index].Toggle.navigation = new Navigation
				{
					mode = Navigation.Mode.Explicit,
					selectOnUp = up, selectOnLeft = up,
					selectOnDown = down, selectOnRight = down
				};
			}
			// The content is sized to fit every item plus the original top and bottom gaps.
			content.sizeDelta = new Vector2(content.sizeDelta.x, itemSize.y * items.Count + offsetMin.y - offsetMax.y);
			float parentInset = dropdownRect.rect.height - content.rect.height;
			// Shrinks the list so it is no taller than its content.
			if (parentInset > 0f) dropdownRect.sizeDelta -= new Vector2(0f, parentInset);

			dropdownRect.GetWorldCorners(corners);
			// Checks each axis separately. The list flips once on an axis if any corner falls
			// clearly outside the root canvas rect, and the break then moves on to the next axis.
			for (int axis = 0; axis < 2; axis++)
				for (int corner = 0; corner < corners.Length; corner++)
				{
					Vector3 point = canvasRect.InverseTransformPoint(corners[corner]);
					if ((point[axis] < canvasRect.rect.min[axis] && !Mathf.Approximately(point[axis], canvasRect.rect.min[axis])) ||
						(point[axis] > canvasRect.rect.max[axis] && !Mathf.Approximately(point[axis], canvasRect.rect.max[axis])))
					{
						RectTransformUtility.FlipLayoutOnAxis(dropdownRect, axis, false, false);
						break;
					}
				}
		}
		internal void SelectItem(int index)
		{
			// The open list is captured before Value is set. A value listener may close or rebuild
			// the popup, or destroy this component, and Hide runs only if none of that happened.
			if (!IsExpanded || closing) return;
			GameObject currentDropdown = dropdown;
			Value = index;
			if (this != null && dropdown == currentDropdown) Hide();
		}
		public void Hide()
		{
			// Blocks input and removes the blocker right away, but the list itself is destroyed
			// only when the fade-out finishes.
			if (!IsExpanded || closing) return;
			closing = true;
			dropdownGroup.interactable = false;
			dropdownGroup.blocksRaycasts = false;
			DestroyOutsideBlocker();
			FadeTo(0f);
			if (IsActive() && IsInteractable()) Select();
		}
		private void FadeTo(float target)
		{
			StopFade();
			// Duration 0, or an alpha already at the target, finishes immediately. When closing,
			// that immediate path also tears the popup down.
			if (fadeDuration <= 0f || Mathf.Approximately(dropdownGroup.alpha, target))
			{
				dropdownGroup.alpha = target;
				if (closing) DestroyPopup();
			}
			else fadeCoroutine = StartCoroutine(Fade(target));
		}
		/// <summary>
		/// Uses unscaled time, so the fade still runs when Time.timeScale is 0. The duration is
		/// read once at the start, and each later change restarts the fade through FadeTo.
		/// </summary>
		private IEnumerator Fade(float target)
		{
			float start = dropdownGroup.alpha;
			float duration = fadeDuration;
			float elapsed = 0f;
			while (elapsed < duration)
			{
				yield return null;
				elapsed += Time.unscaledDeltaTime;
				dropdownGroup.alpha = Mathf.Lerp(start, target, Mathf.Clamp01(elapsed / duration));
			}
			// The handle is cleared first, so the StopFade inside DestroyPopup does not try to
			// stop this finished coroutine.
			fadeCoroutine = null;
			if (closing) DestroyPopup();
		}
		private void StopFade()
		{
			if (fadeCoroutine == null) return;
			StopCoroutine(fadeCoroutine);
			fadeCoroutine = null;
		}
		private void DestroyOutsideBlocker()
		{
			if (blocker == null) return;
			// The field is cleared before the listener is removed and the object destroyed, so a
			// second call finds nothing left to do.
			Button instance = blocker;
			blocker = null;
			instance.onClick.RemoveListener(Hide);
			instance.gameObject.SetActive(false);
			DestroyBlocker(instance.gameObject);
		}
		private void DestroyPopup()
		{
			StopFade();
			DestroyOutsideBlocker();
			foreach (UniTextDropdownItem item in items)
			{
				item.Unbind();
				DestroyItem(item);
			}
			items.Clear();
			GameObject instance = dropdown;
			// Clearing closing here is what allows Show to open a new list after a fade-out.
			dropdown = null; dropdownGroup = null; closing = false;
			if (instance == null) return;
			instance.SetActive(false);
			DestroyDropdownList(instance);
		}

		protected virtual Button CreateBlocker(Canvas rootCanvas)
		{
			// The blocker is parented under the root canvas and sorted just below the list, so
			// clicks outside the list reach the blocker, which calls Hide.
			Button instance = Instantiate(blockerTemplate, rootCanvas.transform, false);
			Canvas listCanvas = dropdown.GetComponent<Canvas>();
			Canvas blockerCanvas = instance.GetComponent<Canvas>();
			blockerCanvas.overrideSorting = true;
			blockerCanvas.sortingLayerID = listCanvas.sortingLayerID;
			blockerCanvas.sortingOrder = listCanvas.sortingOrder - 1;
			return instance;
		}
		protected virtual void DestroyBlocker(GameObject instance) => Destroy(instance);
		protected virtual GameObject CreateDropdownList(GameObject source) => Instantiate(source);
		protected virtual void DestroyDropdownList(GameObject instance) => Destroy(instance);
		protected virtual UniTextDropdownItem CreateItem(UniTextDropdownItem source) => Instantiate(source);
		/// <summary>
		/// Does nothing by default, because the items are children of the list object and are
		/// destroyed along with it.
		/// </summary>
		protected virtual void DestroyItem(UniTextDropdownItem item) { }

		[Serializable]
		public struct OptionData : IEquatable<OptionData>
		{
			[StatePassive, SerializeField] private string text;
			[StatePassive, SerializeField] private Sprite image;
			public string Text => text ?? string.Empty;
			public Sprite Image => image;
			public OptionData(string text, Sprite image = null) { this.text = text; this.image = image; }
			public OptionData(Sprite image) : this(string.Empty, image) { }
			/// <summary>
			/// Text maps null to empty, so OptionData(null) equals OptionData(""). Images compare
			/// by reference only.
			/// </summary>
			public bool Equals(OptionData other) => Text == other.Text && ReferenceEquals(image, other.image);
			public override bool Equals(object obj) => obj is OptionData other && Equals(other);
			public override int GetHashCode() => HashCode.Combine(Text, image);
		}
		[Serializable] public sealed class DropdownEvent : UnityEvent<int> { }
	}
}

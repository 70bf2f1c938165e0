/*
 * A toggle-backed row in a dropdown list. The dropdown binds it to one option, and the item shows
 * that option's text and image and reports clicks back by index. Every handler does nothing until
 * Bind sets an owner. Unbind removes the toggle listener and also runs on destroy.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BelraLix
{
    [AddComponentMenu("BelraLix/UniText/UniTextDropdownItem")]
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform), typeof(Toggle))]
    public sealed class UniTextDropdownItem : MonoBehaviour,
        IPointerEnterHandler, ICancelHandler
    {
        [StateProperty(nameof(Refresh))]
        [SerializeField] UniText text;
        [StateProperty(nameof(Refresh))]
        [SerializeField] Image image;
        [NonSerialized] Toggle toggle;
        [NonSerialized] UniTextDropdown owner;
        [NonSerialized] int index;
        [NonSerialized] UniTextDropdown.OptionData option;

        public Toggle Toggle
        {
            get
            {
                if (toggle == null)
                    toggle = GetComponent<Toggle>();
                return toggle;
            }
        }
        /// <summary>
        /// Throws unless each assigned text and image is this item's transform or one of its
        /// descendants; unassigned ones pass.
        /// </summary>
        internal void ValidateTemplate()
        {
            if ((text != null && !text.transform.IsChildOf(transform))
                || (image != null && !image.transform.IsChildOf(transform)))
                throw new InvalidOperationException(
                    "Dropdown item text and image must belong to the item hierarchy.");
        }

        internal void Bind(UniTextDropdown dropdown, int optionIndex,
            UniTextDropdown.OptionData data, bool selected)
        {
            // Unbinding first keeps a reused item from stacking a second listener.
            Unbind();
            owner = dropdown; index = optionIndex; option = data;
            Toggle.group = null;
            // The state is set silently before the listener is added, so binding never calls
            // SelectItem.
            Toggle.SetIsOnWithoutNotify(selected);
            Toggle.onValueChanged.AddListener(OnValueChanged);
            Refresh();
        }

        internal void Unbind()
        {
            // A null owner means not bound, so calling this twice is harmless; index and option
            // keep their old values.
            if (owner == null) return;
            Toggle.onValueChanged.RemoveListener(OnValueChanged);
            owner = null;
        }
        void OnDestroy() { Unbind(); }
        void Refresh()
        {
            if (owner == null) return;
            if (text != null) text.Text = option.Text;
            if (image != null)
            {
                image.sprite = option.Image;
                // The image is hidden when the option has no sprite.
                image.enabled = option.Image != null;
            }
        }
        void OnValueChanged(bool selected)
        {
            if (owner == null) return;
            // Clicking an already selected item turns its toggle off; this turns it back on
            // silently so the row stays checked, and the index is still reported.
            if (!selected) Toggle.SetIsOnWithoutNotify(true);
            owner.SelectItem(index);
        }
        public void OnPointerEnter(PointerEventData eventData)
        {
            if (owner != null && Toggle.IsInteractable()) Toggle.Select();
        }
        public void OnCancel(BaseEventData eventData)
        { if (owner != null) owner.Hide(); }
    }
}

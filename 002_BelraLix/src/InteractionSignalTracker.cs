using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace BelraLix
{
    /// <summary>Tracks the pointer, press, hold and focus signals of one interactable.</summary>
    internal sealed class InteractionSignalTracker
    {
        private readonly PointerPresence inside = new PointerPresence();
        /// <summary>
        /// Maps pointerId to the presence identity of the press. An id appears at most once, so a
        /// repeated press replaces its entry.
        /// </summary>
        private readonly Dictionary<int, int> heldPointers = new Dictionary<int, int>();
        private readonly HashSet<UnityEngine.Object> holders = new HashSet<UnityEngine.Object>();
        // Pointers the owner reported a press for: a completing release follows that
        // reported press instead of re-deciding primary button and availability. Created
        // on the first reported press.
        private HashSet<int> announcedPointers;
        private bool pointerTouch;
        private bool pressedInside;
        private bool focused;

        public void Attach(UnityEngine.Component owner)
        {
            forwardsPress = SoleHandler<IPointerDownHandler>(owner);
            forwardsRelease = SoleHandler<IPointerUpHandler>(owner);
            forwardsClick = SoleHandler<IPointerClickHandler>(owner);
            inside.Resume(owner.gameObject);
            UpdatePointers();
        }

        public bool Focused => focused;
        public bool PressedInside => pressedInside;

        public bool Hold(UnityEngine.Object holder, bool held)
        {
            // Adding a present holder or removing an absent one changes nothing and returns false.
            // Any one holder keeps the object pressed.
            if (held ? !holders.Add(holder) : !holders.Remove(holder)) return false;
            UpdatePointers();
            return true;
        }

        public void PointerEntered(PointerEventData eventData) { inside.Enter(eventData); UpdatePointers(); }
        public void PointerExited(PointerEventData eventData) { inside.Exit(eventData); UpdatePointers(); }

        public void PointerPressed(PointerEventData eventData, bool announced)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            // The press is stored even when not announced, so it still counts as held and pressed
            // inside.
            heldPointers[eventData.pointerId] = PointerPresence.Identity(eventData);
            if (announced) (announcedPointers ?? (announcedPointers = new HashSet<int>())).Add(eventData.pointerId);
            // A pointer press makes any current focus pointer-driven.
            focusFromKey = false;
            UpdatePointers();
        }

        /// <summary>Key input on a focused object makes its focus key-driven; true when that changed.</summary>
        public bool KeysUsed()
        {
            if (!focused || focusFromKey) return false;
            focusFromKey = true;
            return true;
        }

        /// <summary>Ends a primary press. True only when the owner reported that press.</summary>
        public bool PointerReleased(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return false;
            heldPointers.Remove(eventData.pointerId);
            // Removing the id makes a second release of the same pointer return false.
            var complete = announcedPointers != null && announcedPointers.Remove(eventData.pointerId);
            UpdatePointers();
            return complete;
        }

        /// <summary>Focus arrives. It counts as key-driven when it came from navigation, or from
        /// anything but a pointer while keys are the active modality.</summary>
        public void Selected(BaseEventData eventData)
        {
            focused = true;
            // Axis data counts as key-driven even while the pointer is the active modality;
            // pointer data never does.
            focusFromKey = eventData is AxisEventData ||
                           (!(eventData is PointerEventData) && FocusNavigation.KeyModality);
        }

        public void Deselected() { focused = false; focusFromKey = false; }

        public void Clear()
        {
            inside.Suspend();
            heldPointers.Clear();
            announcedPointers?.Clear();
            holders.Clear();
            Deselected();
            UpdatePointers();
        }

        public InteractionSignals Signals(bool chosen, bool interactable)
            => new InteractionSignals(inside.Any, heldPointers.Count != 0, chosen, focused, focusFromKey,
                interactable, pointerTouch, pressedInside);

        private void UpdatePointers()
        {
            // Touch only when every pointer inside is a touch; pressed inside while held, or while a
            // held pointer is still over the object.
            pointerTouch = inside.Any;
            pressedInside = holders.Count != 0;
            foreach (var eventData in inside.Pointers)
                if (BelraLixCore.GetPointerKind(eventData) != PointerKind.Touch) { pointerTouch = false; break; }
            foreach (var pointerId in heldPointers.Values)
                if (inside.Holds(pointerId)) { pressedInside = true; break; }
        }

        /// <summary>Whether the owner is the only handler of each pointer interface, decided at attach.</summary>
        private bool forwardsPress;
        private bool forwardsRelease;
        private bool forwardsClick;
        private bool focusFromKey;

        private static bool SoleHandler<T>(UnityEngine.Component owner) where T : IEventSystemHandler
        {
            // References are compared, so any other component on the object implementing T turns
            // forwarding off. This is checked only at Attach, so components added later are not
            // seen.
            foreach (var handler in owner.GetComponents<T>())
                if ((object)handler != owner) return false;
            return true;
        }

        public void ForwardPress(UnityEngine.Component owner, PointerEventData eventData)
        {
            if (forwardsPress) PointerForward.ToParent(owner, eventData, ExecuteEvents.pointerDownHandler);
        }

        public void ForwardRelease(UnityEngine.Component owner, PointerEventData eventData)
        {
            if (forwardsRelease) PointerForward.ToParent(owner, eventData, ExecuteEvents.pointerUpHandler);
        }

        public void ForwardClick(UnityEngine.Component owner, PointerEventData eventData)
        {
            if (forwardsClick) PointerForward.ToParent(owner, eventData, ExecuteEvents.pointerClickHandler);
        }
    }
}

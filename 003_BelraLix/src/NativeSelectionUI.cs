using System;
using System.Collections.Generic;
using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// Engine for the palettes' native overlays: the compact system menu, the drag magnifier, the
    /// share sheet and the text-processing handoff.
    /// </summary>
    static class NativeSelectionUI
    {
        /// <summary>Payload index to menu entry index, for the palette being shown.</summary>
        static readonly List<int> menuEntryIndices = new List<int>();
        /// <summary>Scratch for the enabled entries to encode.</summary>
        static readonly List<int> encodedIndices = new List<int>();
        /// <summary>Native activity to the dispatch waiting for the edited text.</summary>
        static readonly Dictionary<int, Action<string>> processTextRequests = new Dictionary<int, Action<string>>();

        /// <summary>
        /// These flags make ShareSupported, TextProcessingSupported and SystemActionsSupported
        /// report false here.
        /// </summary>
        const bool PlatformShares = false;
        const bool PlatformProcessesText = false;
        const bool PlatformOffersSystemActions = false;

        /// <summary>
        /// Set once, so the bridge is bound at most once per process.
        /// </summary>
        static bool availabilityResolved;
        static bool menuAvailable, magnifierAvailable;
        static object menuOwner;
        static Action<int> menuInvoke;
        static string menuPayload;
        static int menuToken;
        static bool menuVisible;
        static object magnifierOwner;
        static int processTextRequest;

        /// <summary>Editor and desktop bind no bridge, so the menu and magnifier stay off there.</summary>
        internal static bool MenuSupported
        {
            get { ResolveAvailability(); return menuAvailable; }
        }

        /// <summary>Resolved together with the menu's availability.</summary>
        internal static bool MagnifierSupported
        {
            get { ResolveAvailability(); return magnifierAvailable; }
        }

        /// <summary>Never on this platform: it presents no share sheet.</summary>
        internal static bool ShareSupported { get { return PlatformShares; } }

        /// <summary>Never on this platform: it lists no processing handlers.</summary>
        internal static bool TextProcessingSupported { get { return PlatformProcessesText; } }

        /// <summary>Rides the bridged menu and never shows without it.</summary>
        internal static bool SystemActionsSupported
        {
            get { return PlatformOffersSystemActions && MenuSupported; }
        }

        static void ResolveAvailability()
        {
            if (availabilityResolved)
                return;

            // Flagged before binding, so a throwing BindBridge is not retried and availability
            // stays at whatever it had reached.
            availabilityResolved = true;
            BindBridge(out menuAvailable, out magnifierAvailable);
        }

        /// <summary>
        /// Shows the caller's already-localised menu at the selection, hiding it when nothing is left
        /// (everything is disabled, or the system actions have vanished). <paramref name="invoke"/>
        /// runs with the chosen entry's index.
        /// </summary>
        internal static void ShowMenu(object owner, Rect selectionScreenRect,
            IReadOnlyList<TextMenuEntry> entries, int systemActionsAt, string selectedText, Action<int> invoke)
        {
            if (owner == null)
                throw new ArgumentNullException(nameof(owner));
            if (entries == null)
                throw new ArgumentNullException(nameof(entries));
            if (invoke == null)
                throw new ArgumentNullException(nameof(invoke));
            if (!MenuSupported)
                return;

            // A negative position makes EncodeMenu place no submenu and send no selected text.
            int actionsAt = SystemActionsSupported ? systemActionsAt : -1;
            string payload = EncodeMenu(entries, actionsAt, selectedText);
            // A submenu position past the last entry still counts as a submenu, so only a menu
            // with no enabled entries and no submenu is hidden.
            if (encodedIndices.Count == 0 && actionsAt < 0)
            {
                HideMenu(owner);
                return;
            }

            // Re-showing an identical menu keeps its token, so the native resend is a sheet no-op,
            // while changed content starts a new token the old dismissal cannot land on.
            if (!menuVisible || menuOwner != owner || payload != menuPayload)
                menuToken = menuToken == int.MaxValue ? 1 : menuToken + 1;

            // Copied out because encodedIndices is scratch that the next EncodeMenu clears.
            // ReportAction maps the native index through this copy: with entry 1 of 0..3 disabled
            // it holds [0, 2, 3], so native index 1 runs palette entry 2.
            menuEntryIndices.Clear();
            menuEntryIndices.AddRange(encodedIndices);
            menuOwner = owner;
            menuInvoke = invoke;
            menuPayload = payload;
            menuVisible = true;
            // Sent even when the token is unchanged; the native side treats a repeat as a no-op.
            PlatformShowMenu(menuToken, selectionScreenRect, payload);
        }

        /// <summary>The latest owner's hide is the only one that closes, and dismisses the native
        /// sheet only when it was showing one.</summary>
        internal static void HideMenu(object owner)
        {
            // Owners compare by reference, so a hide from a superseded owner leaves the current
            // menu up.
            if (menuOwner != owner)
                return;

            // Read before clearing, so a sheet the native side already dismissed gets no second
            // hide.
            bool wasVisible = menuVisible;
            menuOwner = null;
            menuInvoke = null;
            menuPayload = null;
            menuVisible = false;
            // The token is kept, but menuInvoke is now null, so a late choice for it is dropped.
            if (wasVisible)
                PlatformHideMenu(menuToken);
        }

        /// <summary>True while this owner's menu is on screen.</summary>
        internal static bool IsMenuVisible(object owner)
        {
            return menuVisible && menuOwner == owner;
        }

        /// <summary>
        /// Shows the magnifier at the drag's focus for this owner.
        /// </summary>
        internal static void ShowMagnifier(object owner, Vector2 focusScreenPosition, Rect caretScreenRect)
        {
            if (owner == null)
                throw new ArgumentNullException(nameof(owner));
            if (!MagnifierSupported)
                return;

            // The latest owner takes over, and an earlier owner's hide is then ignored.
            magnifierOwner = owner;
            PlatformShowMagnifier(focusScreenPosition, caretScreenRect);
        }

        /// <summary>The latest owner's hide is the only one that takes the loupe down.</summary>
        internal static void HideMagnifier(object owner)
        {
            if (magnifierOwner != owner)
                return;

            magnifierOwner = null;
            PlatformHideMagnifier();
        }

        /// <summary>
        /// Hands <paramref name="text"/> to the system share sheet, anchored to the invoking control.
        /// Refusing where nothing shares is the caller's mistake, so the contract stays loud.
        /// </summary>
        internal static void ShareText(string text, Rect anchorScreenRect)
        {
            if (text == null)
                throw new ArgumentNullException(nameof(text));
            // Checked before the bridge is resolved, so an unsupported call never binds it.
            if (!ShareSupported)
                throw new PlatformNotSupportedException("[UniText] This platform presents no system share sheet.");

            ResolveAvailability();
            PlatformShareText(text, anchorScreenRect);
        }

        /// <summary>
        /// Every app that could process text right now, queried fresh on each call. Throws a
        /// <see cref="PlatformNotSupportedException"/> where the platform lists none, so the caller
        /// checks first.
        /// </summary>
        internal static TextProcessor[] QueryTextProcessors()
        {
            if (!TextProcessingSupported)
                throw new PlatformNotSupportedException("[UniText] This platform lists no apps that process text.");

            ResolveAvailability();
            string json = PlatformQueryTextProcessors();
            TextProcessorList list = UnityEngine.JsonUtility.FromJson<TextProcessorList>(json);
            // Falls back to an empty array when the parsed list carries no Items.
            return list.Items ?? Array.Empty<TextProcessor>();
        }

        /// <summary>
        /// Hands <paramref name="text"/> to the processing component and calls back with what it
        /// returned once the native side reports the request done.
        /// </summary>
        internal static void ProcessText(string component, string text, bool readOnly,
            Action<string> returned)
        {
            if (component == null)
                throw new ArgumentNullException(nameof(component));
            if (text == null)
                throw new ArgumentNullException(nameof(text));
            if (returned == null)
                throw new ArgumentNullException(nameof(returned));
            if (!TextProcessingSupported)
                throw new PlatformNotSupportedException(
                    "[UniText] This platform has no apps that process text.");

            ResolveAvailability();
            // Wraps from int.MaxValue to 1, so request numbers stay positive.
            int request = processTextRequest == int.MaxValue ? 1 : processTextRequest + 1;
            processTextRequest = request;
            // Assigning by key replaces any callback still waiting under the same number.
            processTextRequests[request] = returned;
            PlatformProcessText(request, component, text, readOnly);
        }

        /// <summary>Serializes the enabled entries, and the system submenu at its surviving position.
        /// Entries move in an encoded copy, so the palette indices stay where the caller put them.</summary>
        static string EncodeMenu(IReadOnlyList<TextMenuEntry> entries, int systemActionsAt, string selectedText)
        {
            encodedIndices.Clear();
            int systemIndex = -1;
            for (int index = 0; index < entries.Count; index++)
            {
                // Recorded before the enabled check, so a disabled entry at that position still
                // fixes where the submenu goes. With entries 0..4, entry 1 disabled and the
                // submenu at 3, the entries encoded before it are [0, 2], so it sits at 2.
                if (index == systemActionsAt)
                    systemIndex = encodedIndices.Count;

                TextMenuEntry entry = entries[index];
                if (!entry.IsEnabled)
                    continue;

                encodedIndices.Add(index);
            }

            // A position past the end puts the submenu after every enabled entry, and a negative
            // one leaves it at -1.
            if (systemActionsAt >= entries.Count)
                systemIndex = encodedIndices.Count;

            var payload = new MenuPayloadEntry[encodedIndices.Count];
            for (int index = 0; index < payload.Length; index++)
            {
                TextMenuEntry entry = entries[encodedIndices[index]];
                // A source that is not a TextCommand, or has no standard action, sends Standard as
                // -1. Own is true when the command carries a standard action that the entry itself
                // does not set.
                TextCommand source = entry.Source as TextCommand;
                StandardEditCommand? standard = source?.Standard;
                payload[index] = new MenuPayloadEntry
                {
                    Standard = standard.HasValue ? (int)standard.Value : -1,
                    Own = standard.HasValue && !entry.Standard.HasValue,
                    Keep = entry.KeepsMenu,
                    Title = entry.Title,
                };
            }

            // The selected text travels only with a submenu, and null becomes an empty string.
            return UnityEngine.JsonUtility.ToJson(new MenuPayload
            {
                Entries = payload,
                System = systemIndex,
                Text = systemIndex < 0 ? string.Empty : selectedText ?? string.Empty,
            });
        }

        /// <summary>Receives a menu entry chosen through the bridge, valid only while it is showing and
        /// only for the matching token.</summary>
        static void ReportAction(int token, int index)
        {
            if (token != menuToken || menuInvoke == null)
                return;

            menuInvoke(menuEntryIndices[index]);
        }

        /// <summary>Receives the native sheet dismissing itself, for the current token alone.</summary>
        static void ReportDismissed(int token)
        {
            // Owner and callback stay set, and a choice that arrives after this still runs. A
            // false menuVisible makes the next ShowMenu take a new token even for an identical
            // payload.
            if (token != menuToken)
                return;

            menuVisible = false;
        }

        /// <summary>Receives a processing activity's outcome, once and only for a request still
        /// waiting, so an activity that finishes twice cannot call back twice.</summary>
        static void ReportProcessedText(int request, string result)
        {
            if (!processTextRequests.TryGetValue(request, out Action<string> returned))
                return;

            // Removed before the callback runs, so a callback that throws or re-enters still
            // consumes the request.
            processTextRequests.Remove(request);
            returned(result);
        }

        // Bound by the platform's native bridge; until then nothing is available here.

        static void BindBridge(out bool menu, out bool magnifier)
        {
            // No bridge is bound, so both stay false.
            menu = false;
            magnifier = false;
        }

        static void PlatformShowMenu(int token, Rect rect, string payload) { }
        static void PlatformHideMenu(int token) { }
        static void PlatformShowMagnifier(Vector2 focus, Rect caret) { }
        static void PlatformHideMagnifier() { }
        static void PlatformShareText(string text, Rect anchor) { throw new PlatformNotSupportedException(); }
        static string PlatformQueryTextProcessors() { throw new PlatformNotSupportedException(); }
        static void PlatformProcessText(int request, string component, string text, bool readOnly) { throw new PlatformNotSupportedException(); }

        /// <summary>Shape of the menu on the bridge's side.</summary>
        [Serializable]
        struct MenuPayload
        {
            public MenuPayloadEntry[] Entries;
            public int System;
            public string Text;
        }

        [Serializable]
        struct MenuPayloadEntry
        {
            /// <summary>
            /// -1 when the entry maps to no standard edit action.
            /// </summary>
            public int Standard;
            public bool Own;
            public bool Keep;
            public string Title;
        }

        /// <summary>One entry of the system text-processing submenu: its label and the identity the
        /// service is invoked with.</summary>
        [Serializable]
        internal struct TextProcessor
        {
            public string Label;
            public string Component;
        }

        /// <summary>JsonUtility's root is an object, not an array.</summary>
        [Serializable]
        struct TextProcessorList
        {
            public TextProcessor[] Items;
        }
    }
}

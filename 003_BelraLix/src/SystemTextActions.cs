using System;
using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// The platform's own actions on the selected text — apps such as Translate (Android); Look
    /// Up, Translate and Share on a native selection menu (iOS 16+). On an editable field the
    /// app's result replaces the selection; where the app hands back no result, or the field is
    /// read-only, the selection is let go if it has not changed meanwhile.
    /// </summary>
    [Serializable]
    [TypeDescription("The platform's own actions on the selected text: apps such as Translate (Android); Look Up, Translate and Share (iOS 16+ system menu)")]
    public sealed class SystemTextActions : TextCommandSource
    {
        /// <summary>
        /// Filled by AddEntries; RunEntry indexes it with the entry's variant, so it must stem from
        /// the AddEntries that built the shown menu.
        /// </summary>
        [NonSerialized] NativeSelectionUI.TextProcessor[] processors;

        internal override bool HandsOffSelection => true;

        internal override void AddEntries(in TextCommandContext context, TextMenuEntries entries)
        {
            // Every action works on the selected text, so nothing is offered without a copyable
            // selection.
            if (!context.CanCopy) return;

            if (NativeSelectionUI.SystemActionsSupported)
            {
                // One row that opens the platform's native selection menu, placed where it is first added.
                if (entries.SystemActionsAt < 0) entries.SystemActionsAt = entries.Items.Count;
                return;
            }

            if (!NativeSelectionUI.TextProcessingSupported) return;

            // Queried anew each time the menu is built; each entry's variant is its index in this
            // array.
            processors = NativeSelectionUI.QueryTextProcessors();
            for (int i = 0; i < processors.Length; i++)
                entries.Items.Add(new TextMenuEntry(this, i, processors[i].Label));
        }

        internal override void RunEntry(in TextCommandContext context, int variant)
        {
            // Checked again because the selection may have gone since the menu was built.
            if (!context.CanCopy) return;

            string component = processors[variant].Component;
            UniTextSelectable selectable = context.Selectable;

            // The range handed to the app; it is let go only while the field still holds it.
            TextSelection handedOff = selectable.Selection;
            string text = selectable.GetSelectedText();
            if (!context.CanEdit)
            {
                // A read-only field ignores the app's result and only lets the selection go.
                NativeSelectionUI.ProcessText(component, text, readOnly: true, _ => EndHandedOff(selectable, handedOff));
                return;
            }

            // Captured before the app opens, so Replace can tell whether the field changed
            // meanwhile.
            CapturedSelection captured = context.CaptureSelection();
            NativeSelectionUI.ProcessText(component, text, readOnly: false, result =>
            {
                if (result == null)
                {
                    EndHandedOff(selectable, handedOff);
                    return;
                }
                // When Replace fails, the result is dropped and the selection is kept as it is.
                if (!captured.Replace(result))
                    Debug.LogWarning("[UniText] SystemTextActions: the field changed while the app was open, so the app's result was not applied.");
            });
        }

        static void EndHandedOff(UniTextSelectable selectable, TextSelection handedOff)
        {
            // Cleared only while the field still holds the handed-off range; a newer selection is
            // left alone.
            if (selectable != null && selectable.Selection == handedOff)
                selectable.ClearSelection("select.command");
        }
    }
}

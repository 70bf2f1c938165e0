/*
 * Offers the selected text to the platform's share sheet through NativeSelectionUI, but only when
 * sharing is supported and copying is allowed.
 */
using System;
using UnityEngine;

namespace BelraLix
{
    /// <summary>Share the selected text through the system share sheet (Android, iOS).</summary>
    [Serializable]
    [TypeDescription("Share the selected text through the system share sheet (Android, iOS)")]
    public class ShareCommand : TextCommand
    {
        internal override StandardEditCommand? Standard => StandardEditCommand.Share;

        public override bool IsApplicable(in TextCommandContext context)
            => NativeSelectionUI.ShareSupported && context.CanCopy;

        public override void Execute(in TextCommandContext context)
        {
            UniTextSelectable selectable = context.Selectable;
            // When the field yields no context-menu rect, a zero-size rect at the screen centre
            // anchors the sheet instead; at 1080×1920 that is (540, 960).
            if (!selectable.TryGetContextMenuScreenRect(out Rect anchor))
                anchor = new Rect(Screen.width * 0.5f, Screen.height * 0.5f, 0, 0);
            NativeSelectionUI.ShareText(selectable.GetSelectedText(), anchor);
        }

        protected override TextCommand __LS_CreateStateCopyCore() => new ShareCommand();
    }
}

using BelraLix;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Tests
{
    /// <summary>UniText's clipboard, edit commands, context menu and command buttons on the stand-in host.</summary>
    public class UniTextCommandTests
    {
        [Fact]
        public async System.Threading.Tasks.Task Clipboard_KeepsEveryRenderingWhileTheSystemBufferHoldsItsPlainText()
        {
            Host.Start();
            UniTextClipboard.SetText("copied");
            Assert.Equal("copied", GUIUtility.systemCopyBuffer);
            Assert.True(UniTextClipboard.HasText());
            Assert.Equal("copied", await UniTextClipboard.GetTextAsync());

            // Without a plain rendering the markdown stands in for it; the html is offered beside it.
            UniTextClipboard.Write(new[]
            {
                new ClipboardItem(ClipboardFormat.Html, "<b>bold</b>"), new ClipboardItem(ClipboardFormat.Markdown, "**bold**"),
            });
            Assert.Equal("**bold**", UniTextClipboard.GetText());
            Assert.Equal("<b>bold</b>", UniTextClipboard.Provider.GetText(ClipboardFormat.Html));

            // Another application's copy replaces them all.
            GUIUtility.systemCopyBuffer = "elsewhere";
            Assert.Null(UniTextClipboard.Provider.GetText(ClipboardFormat.Html));
            Assert.Equal("elsewhere", UniTextClipboard.GetText());

            // An image with no text: content, but no text.
            UniTextClipboard.Write(new[] { new ClipboardItem(new ClipboardFormat("image/png"), new byte[] { 1, 2 }) });
            Assert.False(UniTextClipboard.HasText());
            Assert.True(UniTextClipboard.HasContent());
        }
    }
}

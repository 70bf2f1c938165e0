/*
 * Routes clipboard reads and writes through a replaceable provider, falling back to a platform
 * default whenever no custom one is set, and raises an internal event after each write. Async
 * reads use the provider's own async path when it offers one, else wrap a synchronous read.
 * ClipboardWrite.Partition splits a write into textual renderings and at most one image. It
 * records where the first plain and HTML renderings sit and promotes markdown to plain when no
 * plain text is given.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelraLix
{
    /// <summary>
    /// Process-wide clipboard access. The provider is replaceable, so hosts can redirect
    /// clipboard traffic without touching every control.
    /// </summary>
    public static class UniTextClipboard
    {
        private static IClipboardProvider customProvider;

        public static IClipboardProvider Provider
        {
            // Assigning null restores the default provider, because the getter falls back whenever
            // customProvider is null.
            get => customProvider ?? DefaultProvider;
            set => customProvider = value;
        }

        public static string GetText() => Provider.GetText(ClipboardFormat.PlainText);
        /// <summary>
        /// A null string is written as empty plain text, and going through Write makes Written fire
        /// for this call too.
        /// </summary>
        public static void SetText(string text) => Write(new ClipboardItem[] { new ClipboardItem(ClipboardFormat.PlainText, text ?? string.Empty) });

        internal static event Action Written;

        internal static void Write(IReadOnlyList<ClipboardItem> items)
        {
            // Written is raised only after SetItems returns, so listeners are not notified if the
            // provider throws.
            Provider.SetItems(items);
            Written?.Invoke();
        }

        public static bool HasText() => Provider.HasFormat(ClipboardFormat.PlainText);
        public static bool HasContent() => Provider.HasContent();

        public static Task<string> GetTextAsync() => GetTextAsync(ClipboardFormat.PlainText);

        public static Task<string> GetTextAsync(ClipboardFormat format)
        {
            IClipboardProvider provider = Provider;
            // A provider without async support is read synchronously, and its result is returned
            // as an already-completed task.
            return provider is IAsyncClipboardProvider asyncProvider
                ? asyncProvider.GetTextAsync(format)
                : Task.FromResult(provider.GetText(format));
        }

        private static readonly IClipboardProvider DefaultProvider = new PlatformClipboardProvider();

    }

    /// <summary>
    /// A clipboard write split into its two kinds: the textual renderings and at most one image.
    /// </summary>
    internal readonly struct ClipboardWrite
    {
        /// <summary>The textual renderings, in the order given.</summary>
        public readonly ClipboardItem[] Texts;

        /// <summary>First non-empty image, else none.</summary>
        public readonly ClipboardItem Image;

        public readonly bool HasImage;
        private readonly int plainIndex;
        private readonly int htmlIndex;

        public bool HasPlain => plainIndex >= 0;
        /// <summary>
        /// Check HasPlain first: with no plain rendering the index is -1, and reading Plain throws.
        /// </summary>
        public ClipboardItem Plain => Texts[plainIndex];
        public bool HasHtml => htmlIndex >= 0;
        public ClipboardItem Html => Texts[htmlIndex];

        /// <summary>Neither kind.</summary>
        public bool IsEmpty => Texts.Length == 0 && !HasImage;

        ClipboardWrite(ClipboardItem[] texts, ClipboardItem image, bool hasImage, int plainIndex, int htmlIndex)
        {
            Texts = texts;
            this.Image = image;
            HasImage = hasImage;
            this.plainIndex = plainIndex;
            this.htmlIndex = htmlIndex;
        }

        public static ClipboardWrite Partition(IReadOnlyList<ClipboardItem> items)
        {
            var kept = new PooledBuffer<ClipboardItem>();
            ClipboardItem image = default;
            bool hasImage = false;
            int plainIndex = -1, htmlIndex = -1, markdownIndex = -1;
            for (int index = 0; index < items.Count; index++)
            {
                ClipboardItem item = items[index];
                if (item.Format.IsImage)
                {
                    // Images with empty data are dropped, and any image after the first one kept
                    // is skipped.
                    if (!hasImage && item.Data.Length != 0)
                    {
                        image = item;
                        hasImage = true;
                    }
                    continue;
                }

                // Only the first item of each text format gets an index; later duplicates are
                // still kept in Texts.
                if (plainIndex < 0 && item.Format == ClipboardFormat.PlainText)
                    plainIndex = kept.count;
                else if (htmlIndex < 0 && item.Format == ClipboardFormat.Html)
                    htmlIndex = kept.count;
                else if (markdownIndex < 0 && item.Format == ClipboardFormat.Markdown)
                    markdownIndex = kept.count;

                kept.Add(item);
            }

            // Without a plain rendering, the markdown bytes stand in as plain at the front.
            if (plainIndex < 0 && markdownIndex >= 0)
            {
                // Example: [Html, Markdown] becomes [Plain, Html, Markdown], so htmlIndex moves
                // from 0 to 1, and the plain copy reuses the markdown bytes.
                kept.Insert(0, new ClipboardItem(ClipboardFormat.PlainText, kept[markdownIndex].Data));
                plainIndex = 0;
                if (htmlIndex >= 0)
                    htmlIndex++;
            }

            // The items are copied into a new array before the buffer is returned, so the result
            // does not depend on the pooled storage.
            ClipboardItem[] texts = kept.AsSpan().ToArray();
            kept.Return();
            return new ClipboardWrite(texts, image, hasImage, plainIndex, htmlIndex);
        }
    }
}

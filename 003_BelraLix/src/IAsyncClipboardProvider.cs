using System.Threading.Tasks;

namespace BelraLix
{
    /// <summary>
    /// A provider whose platform reads the clipboard asynchronously.
    /// </summary>
    public interface IAsyncClipboardProvider : IClipboardProvider
    {
        Task<string> GetTextAsync(ClipboardFormat format);
    }
}

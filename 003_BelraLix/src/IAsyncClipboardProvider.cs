using System.Threading.Tasks;

namespace BelraLix
{
    /// <summary>A clipboard provider whose platform reads asynchronously (browsers).</summary>
    public interface IAsyncClipboardProvider : IClipboardProvider
    {
        Task<string> GetTextAsync(ClipboardFormat format);
    }
}

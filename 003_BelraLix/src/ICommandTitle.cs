using System;

namespace BelraLix
{
    /// <summary>A command's menu label: a fixed text or a localized one; Changed tells when the text changes.</summary>
    [StateHierarchy]
    public interface ICommandTitle
    {
        string Text { get; }
        event Action Changed;
    }
}

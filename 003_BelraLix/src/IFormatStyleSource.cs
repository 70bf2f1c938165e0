using System;

namespace BelraLix
{
    /// <summary>
    /// A formatting command presented by a behavior in the active editing surface.
    /// The source owns visibility and applies only through <see cref="UniTextEditable"/>.
    /// </summary>
    [StateHierarchy]
    public interface IFormatStyleSource
    {
        /// <summary>
        /// Labels default to null, so Matches treats any two label-less sources of the same type as
        /// the same command.
        /// </summary>
        string Label => null;
        event Action Changed;
        bool CanToggle(UniTextEditable editable) => true;
        bool IsActive(UniTextEditable editable) => false;
        bool Toggle(UniTextEditable editable);

        /// <summary>
        /// True when the two sources describe the same command, so replacing
        /// <paramref name="other"/> with this one leaves the surface unchanged.
        /// </summary>
        bool Matches(IFormatStyleSource other)
            => other != null && other.GetType() == GetType() && other.Label == Label;
    }
}

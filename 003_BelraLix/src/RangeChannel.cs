using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// A stable channel ranges are grouped by across texts (links, mentions, ...): the asset itself is
    /// the identity.
    /// </summary>
    [CreateAssetMenu(menuName = "UniText/Range Channel")]
    public sealed class RangeChannel : ScriptableObject
    {
    }
}

/*
 * Declares the serialized key string; writes through Key raise Changed only when the ordinal value
 * differs.
 */
using System;
using UnityEngine;
using BelraLix;

namespace BelraLix
{
    [Serializable]
    public abstract partial class InlineMediaOverride
    {
        /// <summary>
        /// Only state member left out of StateAccess.Marked.
        /// </summary>
        [Tooltip("Name of the provider entry this row overrides; the same name is used in tags.")]
        [SerializeField] [StateProperty] private string key;
    }
}

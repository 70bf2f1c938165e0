/*
 * A serializable command title that holds one string shown in every language and exposes a Changed
 * event that NotifyChanged raises.
 */
using System;

namespace BelraLix
{
    [Serializable]
    [TypeDescription("Text, the same in every language")]
    public sealed partial class FixedCommandTitle : ICommandTitle, IStateOwnershipContainer
    {
        [StateProperty("NotifyChanged")]
        [UnityEngine.Tooltip("The title, the same in every language. Empty shows the command's default title.")]
        [UnityEngine.SerializeField] private string text;

        /// <summary>
        /// Leaves text null until set.
        /// </summary>
        public FixedCommandTitle() { }
        public FixedCommandTitle(string text)
        {
            this.text = text;
        }

        public event Action Changed;
        /// <summary>
        /// The null-conditional call does nothing when no handler is subscribed.
        /// </summary>
        void NotifyChanged() => Changed?.Invoke();

    }
}

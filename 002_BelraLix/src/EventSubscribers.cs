using System;
using System.Runtime.CompilerServices;

namespace BelraLix
{
    internal struct EventSubscribers<TDelegate> where TDelegate : Delegate
    {
        private TDelegate[] items;
        private int count;
        private int invoking;

        public bool HasSubscribers => count != 0;

        /// <summary>
        /// Every call must be paired with EndInvoke, which the Invoke helpers do in a finally block
        /// so the depth is restored even when a subscriber throws.
        /// </summary>
        public ReadOnlySpan<TDelegate> BeginInvoke()
        {
            invoking++;
            return new ReadOnlySpan<TDelegate>(items, 0, count);
        }

        public void EndInvoke() => invoking--;
    }

    internal static class EventSubscribersInvocation
    {
        public static void Invoke(ref this EventSubscribers<Action> subscribers)
        {
            // Returns before BeginInvoke, so an empty list never changes the invoking depth.
            if (!subscribers.HasSubscribers) return;
            ReadOnlySpan<Action> items = subscribers.BeginInvoke();
            // A throwing subscriber stops the remaining ones, and the exception reaches the
            // caller.
            try { for (int i = 0; i < items.Length; i++) items[i].Invoke(); }
            finally { subscribers.EndInvoke(); }
        }

        public static void Invoke<T>(ref this EventSubscribers<Action<T>> subscribers, T argument)
        {
            if (!subscribers.HasSubscribers) return;
            ReadOnlySpan<Action<T>> items = subscribers.BeginInvoke();
            try { for (int i = 0; i < items.Length; i++) items[i].Invoke(argument); }
            finally { subscribers.EndInvoke(); }
        }

        public static void Invoke<T1, T2>(ref this EventSubscribers<Action<T1, T2>> subscribers, T1 first, T2 second)
        {
            if (!subscribers.HasSubscribers) return;
            ReadOnlySpan<Action<T1, T2>> items = subscribers.BeginInvoke();
            try { for (int i = 0; i < items.Length; i++) items[i].Invoke(first, second); }
            finally { subscribers.EndInvoke(); }
        }
    }
}

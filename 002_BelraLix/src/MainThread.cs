using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;
using UnityEngine.PlayerLoop;

namespace BelraLix
{
    /// <summary>
    /// The thread that runs the player loop, and work posted to it from other threads. Posted
    /// work runs at the start of the next frame, in posting order.
    /// </summary>
    public static class MainThread
    {
        static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
        static Thread thread;

        public static bool IsCurrent => Thread.CurrentThread == thread;

        static MainThread() => CoreLoop.Insert(typeof(Initialization), null, RunPosted);

        public static void Post(Action action) => posted.Enqueue(action);

        /// <summary>The thread starting the session is the main thread before its first frame.</summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void Capture() => thread = Thread.CurrentThread;

        static void RunPosted()
        {
            thread = Thread.CurrentThread;
            while (posted.TryDequeue(out Action action))
            {
                try { action(); }
                catch (Exception exception) { Debug.LogException(exception); }
            }
        }
    }
}

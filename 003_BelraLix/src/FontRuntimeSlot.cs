/*
 * Holds one font runtime that is either supplied up front or built once by a factory on the first
 * read of Runtime. Concurrent readers share that one instance because creation happens under a
 * private lock with a second check inside it. Lock-free reads use Volatile, and the runtime is
 * written before the initialized flag, so a reader that sees the flag also sees the runtime.
 * Dispose marks the slot disposed, drops the factory, and disposes any created runtime outside the
 * lock.
 */
using System;

namespace BelraLix
{
    /// <summary>
    /// Delays creation of one font runtime until it is first requested.
    /// Disposal releases a created runtime and permanently rejects later
    /// initialization.
    /// </summary>
    internal sealed class FontRuntimeSlot : IDisposable
    {
        /// <summary>
        /// Shared by every slot; NextIdentity increments it atomically, so the first call returns
        /// 1.
        /// </summary>
        static long lastIdentity;
        Func<UniTextFont.Core> factory;
        UniTextFont.Core runtime;
        bool initialized;
        bool disposed;
        readonly object gate = new();
        internal readonly long identity;

        internal FontRuntimeSlot(Func<UniTextFont.Core> factory)
        {
            this.factory = factory ?? throw new ArgumentNullException(nameof(factory));
            identity = NextIdentity();
        }

        internal FontRuntimeSlot(UniTextFont.Core runtime)
        {
            this.runtime = runtime;
            initialized = true;
            // A null runtime gets identity 0, and Runtime then returns null without ever needing a
            // factory.
            identity = runtime != null ? runtime.identity : 0;
        }

        internal static long NextIdentity()
        {
            return System.Threading.Interlocked.Increment(ref lastIdentity);
        }

        /// <summary>
        /// Never runs the factory; yields null before creation and after disposal.
        /// </summary>
        internal UniTextFont.Core ExistingRuntime =>
            System.Threading.Volatile.Read(ref runtime);

        internal bool IsMaterialized =>
            System.Threading.Volatile.Read(ref initialized);

        internal UniTextFont.Core Runtime
        {
            get
            {
                if (System.Threading.Volatile.Read(ref disposed))
                    throw new ObjectDisposedException(nameof(FontRuntimeSlot));
                if (System.Threading.Volatile.Read(ref initialized))
                    return System.Threading.Volatile.Read(ref runtime);

                lock (gate)
                {
                    if (disposed)
                        throw new ObjectDisposedException(nameof(FontRuntimeSlot));
                    if (initialized)
                        return runtime;

                    // If the factory throws, initialized stays false and the factory is kept, so
                    // the next read retries.
                    var created = factory();
                    factory = null;
                    // The runtime is written before the flag, matching the fast-path read order
                    // above.
                    System.Threading.Volatile.Write(ref runtime, created);
                    System.Threading.Volatile.Write(ref initialized, true);
                    return created;
                }
            }
        }

        /// <summary>
        /// Replaces a pending factory before first materialization. Once the
        /// runtime exists the factory is left unchanged.
        /// </summary>
        internal void ReplaceFactory(Func<UniTextFont.Core> value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));
            lock (gate)
            {
                if (disposed)
                    throw new ObjectDisposedException(nameof(FontRuntimeSlot));
                // After materialization the new factory is ignored without error.
                if (!initialized)
                    factory = value;
            }
        }

        public void Dispose()
        {
            UniTextFont.Core existing;
            lock (gate)
            {
                if (disposed)
                    return;
                disposed = true;
                existing = runtime;
                runtime = null;
                factory = null;
                // IsMaterialized reports true after disposal even if nothing was ever created.
                System.Threading.Volatile.Write(ref initialized, true);
            }
            // Runs outside the lock, so a slow runtime Dispose does not hold up other callers
            // waiting on gate.
            if (existing != null)
                existing.Dispose();
        }
    }
}

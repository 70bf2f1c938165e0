// Stand-in for Unity's coroutines (UnityEngine.Coroutine, WaitForSeconds and AsyncOperation; Unity engine core
// module); written from Unity's documentation and this project's callers, not Unity's code. A coroutine runs to
// its first yield at once; it resumes after the Update phase of a later frame (null), once its seconds of scaled
// time have passed (WaitForSeconds), its operation is done (AsyncOperation) or its nested coroutine has ended.
// Deactivating or destroying its behaviour stops it.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object waiting;
        internal int waitFrame;
        internal float waitUntil;
        internal bool done;
        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    /// <summary>
    /// An operation that finishes on a later frame (scene loads and unloads, web requests). A handler
    /// added to completed after it finished runs at once; one that throws is logged, as Unity does.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        Action<AsyncOperation> m_Completed;

        public bool isDone { get; private set; }

        public event Action<AsyncOperation> completed
        {
            add
            {
                if (isDone) Invoke(value);
                else m_Completed += value;
            }
            remove => m_Completed -= value;
        }

        internal void Complete()
        {
            if (isDone) return;
            isDone = true;
            var handlers = m_Completed;
            m_Completed = null;
            if (handlers != null) Invoke(handlers);
        }

        void Invoke(Action<AsyncOperation> handlers)
        {
            try { handlers(this); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }

    internal static class Coroutines
    {
        static readonly List<Coroutine> s_Running = new List<Coroutine>();

        internal static void Reset() => s_Running.Clear();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            var co = new Coroutine { owner = owner, routine = routine };
            s_Running.Add(co);
            Step(co);
            return co;
        }

        internal static void Stop(MonoBehaviour owner, Coroutine co)
        {
            if (co == null || co.owner != owner) return;
            Finish(co);
        }

        internal static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var co in s_Running.ToArray())
                if (co.owner == owner && co.routine == routine) Finish(co);
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (var co in s_Running.ToArray())
                if (ReferenceEquals(co.owner, owner)) Finish(co);
        }

        static void Finish(Coroutine co)
        {
            co.done = true;
            s_Running.Remove(co);
        }

        static void Step(Coroutine co)
        {
            bool more;
            try { more = co.routine.MoveNext(); }
            catch (Exception e)
            {
                Debug.LogException(e, co.owner);
                more = false;
            }
            if (!more || co.done)
            {
                Finish(co);
                return;
            }
            var current = co.routine.Current;
            if (current is IEnumerator nested)
                current = Start(co.owner, nested);
            co.waiting = current;
            co.waitFrame = Time.frameCount;
            co.waitUntil = current is WaitForSeconds w ? Time.time + w.seconds : 0f;
        }

        /// <summary>Resumes the coroutines whose wait has ended: after the behaviours' Update.</summary>
        internal static void Resume()
        {
            foreach (var co in s_Running.ToArray())
            {
                if (co.done) continue;
                if (!co.owner || !co.owner.gameObject.activeInHierarchy) { Finish(co); continue; }
                if (Ready(co)) Step(co);
            }
        }

        static bool Ready(Coroutine co)
        {
            switch (co.waiting)
            {
                case WaitForSeconds _: return Time.time >= co.waitUntil;
                case AsyncOperation op: return op.isDone;
                case Coroutine inner: return inner.done;
                default: return Time.frameCount > co.waitFrame;
            }
        }
    }
}

// Stand-in for Unity's coroutine scheduler and Invoke: Coroutine, the yield instructions, AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string method;
        internal bool done;
        internal int wakeFrame;
        internal double wakeTime = double.MinValue;
        internal bool endOfFrame;
        internal object waitOn;
        internal readonly List<Coroutine> waiters = new List<Coroutine>();
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private double m_Until = -1;

        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public float waitTime { get; set; }
        public override void Reset() { m_Until = -1; }

        public override bool keepWaiting
        {
            get
            {
                if (m_Until < 0) m_Until = Time.s_Unscaled + waitTime;
                if (Time.s_Unscaled < m_Until - 1e-6) return true;
                m_Until = -1;
                return false;
            }
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Unity exposes this through a public completed event; this stub has none, so nothing adds
        /// to m_Completed and Complete runs no callback.
        /// </summary>
        private Action<AsyncOperation> m_Completed;
        internal int m_Frame = Time.s_Frame;
        internal Action m_Run;

        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;

        internal void Complete()
        {
            if (isDone) return;
            progress = 1f;
            isDone = true;
            Action<AsyncOperation> c = m_Completed;
            m_Completed = null;
            if (c != null) Engine.Guard(() => c(this));
        }
    }

    public class ResourceRequest : AsyncOperation
    {
    }

    internal static class Coroutines
    {
        private static readonly List<Coroutine> s_All = new List<Coroutine>();
        internal static bool inEndOfFrame;
        internal static bool inStep;

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string method)
        {
            if (owner.m_Destroyed || !owner.gameObject.IsLive || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine { owner = owner, routine = routine, method = method };
            s_All.Add(co);
            Advance(co);
            return co;
        }

        internal static void Advance(Coroutine co)
        {
            if (co.done) return;
            bool more;
            try
            {
                more = co.routine.MoveNext();
            }
            catch (Exception e)
            {
                Engine.Report(e);
                more = false;
            }
            if (co.done) return;
            if (!more)
            {
                co.done = true;
                foreach (Coroutine w in co.waiters.ToArray())
                    if (!w.done && ReferenceEquals(w.waitOn, co) && Alive(w)) { w.waitOn = null; Advance(w); }
                return;
            }
            Wait(co, co.routine.Current);
        }

        private static void Wait(Coroutine co, object y)
        {
            co.wakeFrame = Time.s_Frame + 1;
            co.wakeTime = double.MinValue;
            co.endOfFrame = false;
            co.waitOn = null;
            if (y is WaitForSeconds ws) co.wakeTime = Time.s_Time + ws.m_Seconds;
            else if (y is WaitForEndOfFrame)
            {
                co.endOfFrame = true;
                co.wakeFrame = inStep && !inEndOfFrame ? Time.s_Frame : Time.s_Frame + 1;
            }
            else if (y is Coroutine c)
            {
                if (!c.done) { co.waitOn = c; c.waiters.Add(co); }
            }
            else if (y is AsyncOperation || y is CustomYieldInstruction) co.waitOn = y;
            else if (y is IEnumerator e)
            {
                Coroutine nested = Start(co.owner, e, null);
                if (nested != null && !nested.done) { co.waitOn = nested; nested.waiters.Add(co); }
            }
        }

        private static bool Ready(Coroutine co)
        {
            if (co.wakeFrame > Time.s_Frame || Time.s_Time < co.wakeTime - 1e-6) return false;
            if (co.waitOn is Coroutine) return false;
            if (co.waitOn is AsyncOperation op) return op.isDone;
            if (co.waitOn is CustomYieldInstruction cy)
            {
                try
                {
                    return !cy.keepWaiting;
                }
                catch (Exception e)
                {
                    Engine.Report(e);
                    co.done = true;
                    return false;
                }
            }
            return true;
        }

        internal static void Run(bool endOfFrame)
        {
            inEndOfFrame = endOfFrame;
            foreach (Coroutine co in s_All.ToArray())
            {
                if (co.done || co.endOfFrame != endOfFrame) continue;
                if (!Alive(co)) { co.done = true; continue; }
                if (Ready(co)) Advance(co);
            }
            s_All.RemoveAll(c => c.done);
            inEndOfFrame = false;
        }

        private static bool Alive(Coroutine co)
        {
            return !co.owner.m_Destroyed && co.owner.gameObject.activeInHierarchy;
        }

        internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (Coroutine co in s_All)
                if (ReferenceEquals(co.owner, owner) && match(co)) co.done = true;
        }

        internal static void Clear() { s_All.Clear(); }
    }

    internal static class Invokes
    {
        private sealed class Entry
        {
            internal MonoBehaviour owner;
            internal string method;
            internal double due;
            internal float repeat;
            internal bool cancelled;
        }

        private static readonly List<Entry> s_All = new List<Entry>();

        internal static void Add(MonoBehaviour owner, string method, float delay, float repeat)
        {
            if (repeat == 0f)
            {
                Debug.LogError("Invoke repeat rate has to be larger than 0.00001F");
                return;
            }
            s_All.Add(new Entry { owner = owner, method = method, due = Time.s_Time + delay, repeat = repeat });
        }

        internal static void Cancel(MonoBehaviour owner, string method)
        {
            foreach (Entry e in s_All)
                if (ReferenceEquals(e.owner, owner) && (method == null || e.method == method)) e.cancelled = true;
        }

        internal static void Run()
        {
            foreach (Entry e in s_All.ToArray())
            {
                if (e.cancelled || e.owner.m_Destroyed) { e.cancelled = true; continue; }
                if (Time.s_Time < e.due - 1e-6) continue;
                if (e.repeat > 0f) e.due += e.repeat;
                else e.cancelled = true;
                if (Messages.Find(e.owner.GetType(), e.method, null, false) == null)
                    Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.method + " couldn't be called.");
                else Messages.Call(e.owner, e.method, null, false);
            }
            s_All.RemoveAll(x => x.cancelled);
        }

        internal static void Clear() { s_All.Clear(); }
    }
}

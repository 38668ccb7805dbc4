// Stand-in for UnityEngine.Events: UnityEvent and UnityAction with runtime listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized]
        private List<Delegate> m_Listeners = new List<Delegate>();

        protected void Add(Delegate d)
        {
            if (d != null) m_Listeners.Add(d);
        }

        protected void Remove(Delegate d)
        {
            // Only the last matching listener is removed in this stub, while Unity's
            // RemoveListener removes every runtime listener with the same target and method.
            int i = m_Listeners.FindLastIndex(x => x.Equals(d));
            if (i >= 0) m_Listeners.RemoveAt(i);
        }

        // Listeners added while invoking wait for the next Invoke, as Unity's do.
        protected void Call(Action<Delegate> call)
        {
            foreach (Delegate d in m_Listeners.ToArray()) call(d);
        }

        // Instantiate copies the persistent (serialized) listeners only.
        internal void DropRuntimeListeners()
        {
            m_Listeners = new List<Delegate>();
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Add(call); }
        public void RemoveListener(UnityAction call) { Remove(call); }
        public void Invoke() { Call(d => ((UnityAction)d)()); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { Add(call); }
        public void RemoveListener(UnityAction<T0> call) { Remove(call); }
        public void Invoke(T0 arg0) { Call(d => ((UnityAction<T0>)d)(arg0)); }
    }
}

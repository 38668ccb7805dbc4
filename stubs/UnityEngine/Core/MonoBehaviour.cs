// Stand-in for UnityEngine.MonoBehaviour and UnityEngine.ScriptableObject: coroutines, Invoke, CreateInstance.
using System;
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            return Coroutines.Start(this, routine, null);
        }

        public void StopCoroutine(IEnumerator routine) { Coroutines.Stop(this, c => c.routine == routine); }
        public void StopCoroutine(Coroutine routine) { Coroutines.Stop(this, c => c == routine); }
        public void StopAllCoroutines() { Coroutines.Stop(this, c => true); }
        public void Invoke(string methodName, float time) { Invokes.Add(this, methodName, time, -1f); }
    }

    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject so = Create(type);
            if (so != null) Messages.SendLifecycleToAsset(so);
            return so;
        }

        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

        // A new instance with its serialized plain values (strings, arrays, lists, nested classes) set up, no messages yet.
        internal static ScriptableObject Create(Type type)
        {
            if (type == null || type.IsAbstract || !typeof(ScriptableObject).IsAssignableFrom(type)) return null;
            ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
            SceneFill.Fill(so, null, 0, false);
            return so;
        }
    }
}
